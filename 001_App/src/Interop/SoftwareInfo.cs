using System.Runtime.InteropServices;

namespace Interop
{
    /// <summary>
    /// living1.dll的软件信息，由LIV_get_software_info填写.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SoftwareInfo
    {
    }
}
