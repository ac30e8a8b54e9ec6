/*
 * Collects details about the local machine once, in the static constructor, and exposes them as
 * internal static fields: a random instance number, the first MAC address, a local IP and the
 * executable's full path. Each field is given an empty or zero default before the try block, so an
 * exception leaves whatever had not been set yet at that default.
 */
using System;
using System.Collections.Generic;
using ESBasic.Helpers;
using ESFramework;

namespace App.Network.Identity
{
     static class MachineInfo
    {

          static MachineInfo()
          {
              localIp = "";
              macAddress = "";
			  appPath = "";
              randomId = 0;
              try
              {
                  Random random = new Random();
                  // Next has an exclusive upper bound, so the value falls in 1000000 to 4999999.
                  randomId = random.Next(1000000, 5000000);

                  System.Collections.Generic.IList<string> macList = MachineHelper.GetMacAddress();
                  if (macList != null && macList.Count > 0)
                  {
                      macAddress = macList[0];
                  }

                  localIp = NetworkHelper.GetFirstIP();
                  // The lookup is retried once if it returns null. localIp can still end up null
                  // after the retry, not empty.
                  if (localIp == null)
                  {
                      localIp = NetworkHelper.GetFirstIP();
                  }

                  // BaseDirectory and FriendlyName are joined directly, with no separator added.
                  appPath = AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName;
              }
              catch (Exception)
              {
              }
          }

          internal static string localIp; //本机内网IP;
          internal static string macAddress; //本机MAC地址；
          internal static string appPath;//执行程序的全路径；
          internal static int randomId; //用于区分重复实例的本地随机数；

    }
}
