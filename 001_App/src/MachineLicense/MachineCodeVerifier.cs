/*
 * Builds a short code from characters of the processor ID and of the network adapter address
 * string read through WMI, then compares it with the given serial. Either reader returns an empty
 * string when its query throws.
 */
using System;
using System.Management;
using System.Net.NetworkInformation;

namespace MachineLicense
{
    /// <summary>
    /// 简单的机器码授权验证
    /// </summary>
    internal static class MachineCodeVerifier
    {
        public static bool VerifyMachineCode(string serial)
        {
            try
            {
                string cpuId = GetCpuId();
                string macAddress = GetMacAddress();
                
                // 生成机器码
                string machineCode = "";
                // Picks the characters at one third, two thirds and second-to-last of the CPU ID.
                // For a 16-character ID these are indexes 5, 10 and 14.
                machineCode += cpuId[cpuId.Length / 3];
                machineCode += cpuId[cpuId.Length * 2 / 3];
                machineCode += cpuId[cpuId.Length - 2];
                machineCode += TextCodec.DecodeBase64Unicode("LQA=");
                // The MAC string must be at least 7 characters long. A shorter string, or a null
                // or empty CPU ID, throws here or above, and the catch returns false.
                machineCode += macAddress[6];
                machineCode += macAddress[macAddress.Length - 2];
                machineCode += macAddress[3];

                // The comparison is an exact, case-sensitive string match.
                return machineCode == serial;
            }
            catch
            {
                return false;
            }
        }

        private static string GetCpuId()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(TextCodec.DecodeBase64Unicode("UwBFAEwARQBDAFQAIAAqACAARgBSAE8ATQAgAFcAaQBuADMAMgBfAFAAaAB5AHMAaQBjAGEAbABNAGUAZABpAGEA"));
                string cpuId = null;
                // Only the first result is used. If the query returns nothing, null is returned.
                foreach (ManagementObject mo in searcher.Get())
                {
                    cpuId = mo.Properties["ProcessorId"].Value.ToString().Trim();
                    break;
                }
                return cpuId;
            }
            catch
            {
                return "";
            }
        }

        private static string GetMacAddress()
        {
            try
            {
                string macAddress = "";
                ManagementClass mc = new ManagementClass(TextCodec.DecodeBase64Unicode("VwBpAG4AMwAyAF8ATgBlAHQAdwBvAHIAawBBAGQAYQBwAHQAZQByAEMAbwBuAGYAaQBnAHUAcgBhAHQAaQBvAG4A"));
                ManagementObjectCollection moc = mc.GetInstances();
                // Addresses of all adapters whose flag property is true are joined in enumeration
                // order, so with several adapters the second-to-last index falls in the last one.
                foreach (ManagementObject mo in moc)
                {
                    if ((bool)mo[TextCodec.DecodeBase64Unicode("SQBQAEUAbgBhAGIAbABlAGQA")])
                    {
                        macAddress += mo[TextCodec.DecodeBase64Unicode("TQBBAEMAQQBkAGQAcgBlAHMAcwA=")].ToString();
                    }
                }
                return macAddress;
            }
            catch
            {
                return "";
            }
        }
    }
}
