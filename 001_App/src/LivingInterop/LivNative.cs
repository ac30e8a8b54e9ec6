/*
 * Declares P/Invoke entry points into living1.dll: opening and closing a device by COM port and
 * baud rate, reading and writing numbered areas, encrypting and decrypting, password and key
 * changes, HMAC, update and info queries. Every function returns an int from the native side, and
 * most take the cardID as their first argument.
 */
namespace LivingInterop;

using System.Runtime.InteropServices;
using Interop;

internal class LivNative
{
    /// <summary>
    /// cardID is passed by reference so the native function can write into the caller's variable.
    /// </summary>
    [DllImport("living1.dll", EntryPoint = "LIV_open")]
    internal static extern int Open(int com, int baud, ref int cardID);

    [DllImport("living1.dll", EntryPoint = "LIV_close")]
    internal static extern int Close(int cardID);

    /// <summary>
    /// Unlike the card calls, this takes the COM port and baud rate rather than a cardID.
    /// </summary>
    [DllImport("living1.dll", EntryPoint = "LIV_passwd")]
    internal static extern int Passwd(int com, int baud, byte[] passwd);

    [DllImport("living1.dll", EntryPoint = "LIV_read")]
    internal static extern int Read(int cardID, int area, byte[] buffer);

    [DllImport("living1.dll", EntryPoint = "LIV_write")]
    internal static extern int Write(int cardID, int area, byte[] buffer);

    [DllImport("living1.dll", EntryPoint = "LIV_encrypt")]
    internal static extern int Encrypt(int cardID, byte[] plain, byte[] ciphertext);

    [DllImport("living1.dll", EntryPoint = "LIV_decrypt")]
    internal static extern int Decrypt(int cardID, byte[] ciphertext, byte[] plain);

    [DllImport("living1.dll", EntryPoint = "LIV_set_passwd")]
    internal static extern int SetPasswd(int cardID, int area, byte[] passwd, int checkAuth);

    [DllImport("living1.dll", EntryPoint = "LIV_change_passwd")]
    internal static extern int ChangePasswd(int cardID, int area, byte[] oldPasswd, byte[] newPasswd);

    /// <summary>
    /// The struct is passed by reference so the native side can fill the caller's HardwareInfo.
    /// </summary>
    [DllImport("living1.dll", EntryPoint = "LIV_get_hardware_info")]
    internal static extern int GetHardwareInfo(int cardID, ref HardwareInfo info);

    /// <summary>
    /// This takes no cardID, so it can be called without an open device.
    /// </summary>
    [DllImport("living1.dll", EntryPoint = "LIV_get_software_info")]
    internal static extern int GetSoftwareInfo(ref SoftwareInfo info);

    [DllImport("living1.dll", EntryPoint = "LIV_hmac")]
    internal static extern int Hmac(int cardID, byte[] pad1, int pad2Len, byte[] infoToMac);

    /// <summary>
    /// This variant takes no cardID and has an extra pad2 buffer that the device version lacks.
    /// </summary>
    [DllImport("living1.dll", EntryPoint = "LIV_hmac_software")]
    internal static extern int HmacSoftware(byte[] pad1, int pad2Len, byte[] pad2, byte[] infoToMac);

    [DllImport("living1.dll", EntryPoint = "LIV_update")]
    internal static extern int Update(int cardID, byte[] buffer);

    /// <summary>
    /// Like Read, Write, SetPasswd and ChangePasswd, this selects a numbered area on the device.
    /// </summary>
    [DllImport("living1.dll", EntryPoint = "LIV_set_key")]
    internal static extern int SetKey(int cardID, int area, byte[] buffer);
}
