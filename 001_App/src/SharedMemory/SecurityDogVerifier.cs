/*
 * Checks an attached hardware key through native calls and compares the text stored on it with an
 * expected value. It returns true on a match, or false along with the failure text. The steps run
 * in a fixed order: read software info, open the device, read hardware info, present the password
 * bytes, then read 512 bytes. Any status other than Initial ends the check. The device handle is
 * closed in every case, and errors from closing are ignored.
 */
using System;
using System.Text;
using Interop;
using LivingInterop;
using Statuses;

namespace SharedMemory
{
    internal static class SecurityDogVerifier
    {
        internal static bool TryVerifyChannel(string expected, out string exceptionMsg)
        {
            // Starts empty so that a successful check returns no message.
            exceptionMsg = "";
            // Stays 0 if Open fails; Close in finally is still called with it.
            int fid = 0;
            try
            {
                string str = TextCodec.DecodeBase64Unicode("MgAwADEAMQAwADQAMAAxAA==");
                ConnectionStatus status;

                SoftwareInfo softwareInfo = default(SoftwareInfo);
                LivNative.GetSoftwareInfo(ref softwareInfo);

                // Each native call returns a status code, and Initial is the only value treated as
                // success.
                status = (ConnectionStatus)LivNative.Open(0, 0, ref fid);
                if (status != ConnectionStatus.Initial)
                {
                    throw new Exception("" + status.ToString());
                }

                HardwareInfo hardwareInfo = default(HardwareInfo);
                status = (ConnectionStatus)LivNative.GetHardwareInfo(fid, ref hardwareInfo);
                if (status != ConnectionStatus.Initial)
                {
                    throw new Exception("" + status.ToString());
                }

                status = (ConnectionStatus)LivNative.Passwd(fid, 1, System.Text.Encoding.UTF8.GetBytes(str));
                if (status != ConnectionStatus.Initial)
                {
                    throw new Exception(TextCodec.DecodeBase64Unicode("oFLGW9dy4U9vYOBl1WyMmsGLAf8gAA=="));
                }

                byte[] buffer1 = new byte[512];
                status = (ConnectionStatus)LivNative.Read(fid, 0, buffer1);
                if (status != ConnectionStatus.Initial)
                {
                    throw new Exception("");
                }

                string newStr = System.Text.Encoding.UTF8.GetString(buffer1);
                // The stored text ends at the first NUL byte; for example, the bytes of abc
                // followed by zeros give abc. If none of the 512 bytes is NUL, IndexOf gives -1,
                // Substring throws, and the catch reports a failure.
                int index = newStr.IndexOf('\0');
                newStr = newStr.Substring(0, index);

                // Only the trimmed stored text is compared with expected, using exact
                // case-sensitive string equality.
                if (expected != newStr.Trim())
                {
                    throw new Exception(TextCodec.DecodeBase64Unicode("oFLGW9dyiGNDZ4yawYsxWSWNAf8gAA=="));
                }
                return true;
            }
            catch (Exception e1)
            {
                // Every exception, including the status failures thrown above, becomes the
                // returned message.
                exceptionMsg = e1.Message;
                return false;
            }
            finally
            {
                try
                {
                    // Close runs whether the check passed or failed; any exception it throws is
                    // swallowed so it cannot replace the result.
                    LivNative.Close(fid);
                }
                catch
                { 
                }
            }
        }
    }
}
