/*
 * Declares the native entry points as P/Invoke methods resolved by one library name, with strings
 * marshalled as ANSI, the DllImport default. Every open call has an Unsafe twin taking the same
 * arguments. Callers pass the printer error by reference, and the read and version calls fill a
 * StringBuilder that the caller sizes beforehand.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Custom.CeFdll.CeFdllWrap
{
    /// <summary>
    /// The native library's calls (CeFdll.dll on Windows, libCeFdll.so elsewhere). Each returns the
    /// system error code and writes the printer error code into its last argument.
    /// </summary>
    static class IntercomModule
    {
        /// <summary>
        /// With no extension, the runtime adds the platform's own prefix and suffix when it probes
        /// for the library.
        /// </summary>
        const string dllName = "CeFdll";

        [DllImport(dllName)]
        internal static extern int CEFOpen(int intCom, uint dwBaudRate, byte byParity, byte byDataBit, byte byStopBit, byte byFlowControl, ref int iPtrErr);

        [DllImport(dllName)]
        internal static extern int CEFUnsafeOpen(int intCom, uint dwBaudRate, byte byParity, byte byDataBit, byte byStopBit, byte byFlowControl, ref int iPtrErr);

        [DllImport(dllName)]
        internal static extern int CEFOpenEth(string strIp, int dwPort, ref int iPtrErr);

        [DllImport(dllName)]
        internal static extern int CEFUnsafeOpenEth(string strIp, int dwPort, ref int iPtrErr);

        [DllImport(dllName)]
        internal static extern int CEFOpenUSB(string strPrinterName, ref int iPtrErr);

        [DllImport(dllName)]
        internal static extern int CEFUnsafeOpenUSB(string strPrinterName, ref int iPtrErr);

        [DllImport(dllName)]
        internal static extern int CEFClose(ref int iPtrErr);

        [DllImport(dllName)]
        internal static extern int CEFWrite(string textcmd, ref int iPtrErr);

        /// <summary>
        /// The library writes into sb's existing buffer, so the caller must set a capacity large
        /// enough for the reply; iBRead receives the byte count.
        /// </summary>
        [DllImport(dllName)]
        internal static extern int CEFRead(StringBuilder sb, ref int iBRead, ref int iPtrErr);

        [DllImport(dllName)]
        internal static extern int CEFGetVersion(StringBuilder sb, ref int iPtrErr);
    }
}
