/*
 * Native layout for hardware details filled by the GetHardwareInfo call; Signature is marshalled
 * as an inline array of exactly 8 bytes.
 */
using System.Runtime.InteropServices;

namespace Interop
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct HardwareInfo
    {
        internal int Version;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        internal byte[] Signature;

        internal int DataLength;

        internal int Flags;
    }
}
