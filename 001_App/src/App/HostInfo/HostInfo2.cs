/*
 * Collects host identity values once, in the static constructor that runs on first use of the
 * class: a random number, the first MAC address, the first IP address and the executable's path.
 * Any exception during collection is swallowed. Each field keeps the value it held when the
 * failure happened, which starts as an empty string or zero.
 */
using System;
using System.Collections.Generic;
using ESBasic.Helpers;
using ESFramework;

namespace App.HostInfo
{
    /// <summary>
    /// 1.0.5.3版起用于防止注册未经授权Server到Center端。
    /// </summary>
    internal static class HostInfo2 //a helper class.
    {
        internal static string firstIp;
        internal static string macAddress;
        internal static string basePath;

        internal static int randomId = 0;

        static HostInfo2()
        {
            firstIp = "";
            macAddress = "";
            basePath = "";
            randomId = 0;
            try
            {
                Random random = new Random();
                // Random.Next excludes its upper bound, so randomId falls between 1000000 and
                // 4999999.
                randomId = random.Next(1000000, 5000000);
                IList<string> macList = MachineHelper.GetMacAddress();
                if (macList != null && macList.Count > 0)
                {
                    macAddress = macList[0];
                }

                firstIp = NetworkHelper.GetFirstIP();
                // If the second call also returns null, firstIp stays null rather than empty.
                if (firstIp == null)
                {
                    firstIp = NetworkHelper.GetFirstIP();
                }
                basePath = AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName;
            }
            catch (Exception)
            {
            }
        }

    }
}
