using System.Runtime.InteropServices;

namespace BrimeLor
{
    /// <summary>
    /// Called by the native library when a sensor's data buffer overflows.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DataCallback(int sensorid);
}
