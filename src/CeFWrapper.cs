/*
 * Exposes one shared object whose methods pass port opening, closing, writing, reading and version
 * queries to IntercomModule, with a Start and an End log line around each call. Each method starts
 * both codes at int.MinValue. It passes the printer code by ref and takes the native return value
 * as the system code. It then wraps the pair, and any read data, in a response object. The six
 * open methods also begin a new log session, so a session runs from one open call through the
 * later commands to the next open. Nothing here catches exceptions, so a failure in the call or in
 * the log reaches the caller and the End line is not written.
 */
using System;
using System.Text;
using System.Reflection;
using Custom.CeFdll.CeFdllWrap.DataReturn;
using Custom.CeFdll.CeFdllWrap.Log;

namespace Custom.CeFdll.CeFdllWrap
{
    public sealed class CeFWrapper
    {
        #region Singleton

        /// <summary>
        /// Private, so Instance is the only way to reach the object.
        /// </summary>
        private CeFWrapper() { }

        public static CeFWrapper Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        /// <summary>
        /// The explicit static constructor on this nested holder keeps the CLR from initializing it
        /// early, so the single instance is created on the first read of Instance and the runtime
        /// runs that initializer once.
        /// </summary>
        private class Nested
        {
            static Nested()
            {
            }

            internal static readonly CeFWrapper instance = new CeFWrapper();
        }

        #endregion

        #region Public

        public BaseResponse OpenPort(int intCom, uint dwBaudRate, byte byParity, byte byDataBit, byte byStopBit, byte byFlowControl)
        {
            int sysErr = int.MinValue;
            // iPtrErr is passed by ref; if the call never writes it, the response carries
            // int.MinValue as its printer error.
            int iPtrErr = int.MinValue;

            // Opening starts a new log session: StartSessionLog appends a row of asterisks before
            // the Start line, which sets each connection's entries apart.
            CeFdllWrapLog.StartSessionLog();
            CeFdllWrapLog.WriteLog("OpenPort Start");

            sysErr = IntercomModule.CEFOpen(intCom, dwBaudRate, byParity, byDataBit, byStopBit, byFlowControl, ref iPtrErr);

            CeFdllWrapLog.WriteLog("OpenPort End");

            return new BaseResponse(sysErr, iPtrErr);
        }

        public BaseResponse UnsafeOpenPort(int intCom, uint dwBaudRate, byte byParity, byte byDataBit, byte byStopBit, byte byFlowControl)
        {
            int sysErr = int.MinValue;
            int iPtrErr = int.MinValue;

            CeFdllWrapLog.StartSessionLog();
            CeFdllWrapLog.WriteLog("UnsafeOpenPort Start");

            // Same flow as OpenPort; only the IntercomModule entry point differs.
            sysErr = IntercomModule.CEFUnsafeOpen(intCom, dwBaudRate, byParity, byDataBit, byStopBit, byFlowControl, ref iPtrErr);

            CeFdllWrapLog.WriteLog("UnsafeOpenPort End");

            return new BaseResponse(sysErr, iPtrErr);
        }

        public BaseResponse OpenEthernetPort(string strIp, int dwPort)
        {
            int sysErr = int.MinValue;
            int iPtrErr = int.MinValue;

            CeFdllWrapLog.StartSessionLog();
            CeFdllWrapLog.WriteLog("OpenEthernetPort Start");

            sysErr = IntercomModule.CEFOpenEth(strIp, dwPort, ref iPtrErr);

            CeFdllWrapLog.WriteLog("OpenEthernetPort End");

            return new BaseResponse(sysErr, iPtrErr);
        }

        public BaseResponse UnsafeOpenEthernetPort(string strIp, int dwPort)
        {
            int sysErr = int.MinValue;
            int iPtrErr = int.MinValue;

            CeFdllWrapLog.StartSessionLog();
            CeFdllWrapLog.WriteLog("UnsafeOpenEthernetPort Start");

            sysErr = IntercomModule.CEFUnsafeOpenEth(strIp, dwPort, ref iPtrErr);

            CeFdllWrapLog.WriteLog("UnsafeOpenEthernetPort End");

            return new BaseResponse(sysErr, iPtrErr);
        }

        public BaseResponse OpenUSBPort(string strPrinterName)
        {
            int sysErr = int.MinValue;
            int iPtrErr = int.MinValue;

            CeFdllWrapLog.StartSessionLog();
            CeFdllWrapLog.WriteLog("OpenUSBPort Start");

            sysErr = IntercomModule.CEFOpenUSB(strPrinterName, ref iPtrErr);

            CeFdllWrapLog.WriteLog("OpenUSBPort End");

            return new BaseResponse(sysErr, iPtrErr);
        }

        public BaseResponse UnsafeOpenUSBPort(string strPrinterName)
        {
            int sysErr = int.MinValue;
            int iPtrErr = int.MinValue;

            CeFdllWrapLog.StartSessionLog();
            CeFdllWrapLog.WriteLog("UnsafeOpenUSBPort Start");

            sysErr = IntercomModule.CEFUnsafeOpenUSB(strPrinterName, ref iPtrErr);

            CeFdllWrapLog.WriteLog("UnsafeOpenUSBPort End");

            return new BaseResponse(sysErr, iPtrErr);
        }

        public BaseResponse ClosePort()
        {
            int sysErr = int.MinValue;
            int iPtrErr = int.MinValue;

            // ClosePort starts no log session, so its lines follow the entries of the session
            // opened earlier.
            CeFdllWrapLog.WriteLog("ClosePort Start");

            sysErr = IntercomModule.CEFClose(ref iPtrErr);

            CeFdllWrapLog.WriteLog("ClosePort End");

            return new BaseResponse(sysErr, iPtrErr);
        }

        public BaseResponse SendCommand(string textcmd)
        {
            int sysErr = int.MinValue;
            int iPtrErr = int.MinValue;

            // The full command text goes into the log, so every write leaves its payload in the
            // log file.
            CeFdllWrapLog.WriteLog("SendCommand Start - Cmd:'" + textcmd + "'");

            sysErr = IntercomModule.CEFWrite(textcmd, ref iPtrErr);

            CeFdllWrapLog.WriteLog("SendCommand End");

            return new BaseResponse(sysErr, iPtrErr);
        }

        public ReadPortResponse ReadPort()
        {
            int sysErr = int.MinValue;
            int iPtrErr = int.MinValue;
            // CEFRead fills this buffer, created with capacity 1024; iBRead starts at int.MinValue
            // and holds whatever byte count the call returns through ref.
            StringBuilder sb = new StringBuilder(1024);
            int iBRead = int.MinValue;

            CeFdllWrapLog.WriteLog("ReadPort Start");

            sysErr = IntercomModule.CEFRead(sb, ref iBRead, ref iPtrErr);

            // The received text and byte count are logged before they are wrapped, so a read shows
            // in the log even if the caller drops the response.
            CeFdllWrapLog.WriteLog("ReadPort End - RetData:'" + sb.ToString() + "' - BytesRead:" + iBRead);

            return new ReadPortResponse(sysErr, iPtrErr, sb.ToString(), iBRead);
        }

        public GetVersionResponse GetVersion()
        {
            int sysErr = int.MinValue;
            int iPtrErr = int.MinValue;
            StringBuilder sb = new StringBuilder();

            CeFdllWrapLog.WriteLog("GetVersion Start");

            sysErr = IntercomModule.CEFGetVersion(sb, ref iPtrErr);

            CeFdllWrapLog.WriteLog("GetVersion End");

            // GetExecutingAssembly returns the assembly holding this class, so the response pairs
            // the native library's version string with the wrapper's own assembly version.
            return new GetVersionResponse(sysErr, iPtrErr, sb.ToString(), Assembly.GetExecutingAssembly().GetName().Version);
        }
        #endregion
    }
}
