using System;
using System.Collections.Generic;
using ESBasic.Helpers;
using ESFramework;

namespace App.Network.Identity
{
     /// <summary>
     /// Filled once in the static constructor. An exception leaves later fields at "" or 0.
     /// </summary>
     static class MachineInfo
    {

          static MachineInfo()
          {
              localIp = "";
              macAddress = "";
			  appPath = "";
              randomPort = 0;
              try
              {
                  Random tmpRandom = new Random();
                  // The range is 1000000 to 4999999, since the upper bound of Random.Next is
                  // exclusive.
                  randomPort = tmpRandom.Next(1000000, 5000000);

                  System.Collections.Generic.IList<string> nacList = MachineHelper.GetMacAddress();
                  if (nacList != null && nacList.Count > 0)
                  {
                      macAddress = nacList[0];
                  }

                  localIp = NetworkHelper.GetFirstIP();
                  if (localIp == null)
                  {
                      // The call is retried once. If it is still null, localIp stays null rather
                      // than "".
                      localIp = NetworkHelper.GetFirstIP();
                  }

                  appPath = AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName;
              }
              catch (Exception)
              {
              }
          }

          internal static string localIp; //本机内网IP;
          internal static string macAddress; //本机MAC地址；
          internal static string appPath;//执行程序的全路径；
          internal static int randomPort; //用于区分重复实例的本地随机数；

    }
}
