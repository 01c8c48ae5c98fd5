/*
 * Defines the read and version result objects. Each carries the same system and printer error
 * codes as BaseResponse plus data for its own call. All values are set once in the constructor and
 * exposed only through getters.
 */
using System;

namespace Custom.CeFdll.CeFdllWrap.DataReturn
{
    /// <summary>
    /// Stands alone rather than deriving from BaseResponse, so it cannot be passed where a
    /// BaseResponse is expected.
    /// </summary>
    public class ReadPortResponse
    {
        int sysError = 0;
        int printerError = 0;
        string data = "";
        int bRead = 0;
        public ReadPortResponse(int sysErr, int prnErr, string data, int bRead)
        {
            this.printerError = prnErr;
            this.sysError = sysErr;
            this.data = data;
            this.bRead = bRead;
        }

        public int SysError
        {
            get { return this.sysError; }
        }

        public int PrinterError
        {
            get { return this.printerError; }
        }
        public string Data
        {
            get { return this.data; }
        }
        /// <summary>
        /// The byte count as the read call reported it, kept alongside Data rather than computed
        /// from the string.
        /// </summary>
        public int ByteRead
        {
            get { return this.bRead; }
        }
    }

    public class GetVersionResponse
    {
        int sysError = 0;
        int printerError = 0;
        string verCeF = "";
        Version verWrap;

        public GetVersionResponse(int sysErr, int prnErr, string verCeF, Version verWrap)
        {
            this.printerError = prnErr;
            this.sysError = sysErr;
            this.verCeF = verCeF;
            this.verWrap = verWrap;
        }

        public int SysError
        {
            get { return this.sysError; }
        }

        public int PrinterError
        {
            get { return this.printerError; }
        }

        public string CeFdllVersion
        {
            get { return this.verCeF; }
        }

        /// <summary>
        /// Version of the wrapper assembly, separate from CeFdllVersion, which is the string the
        /// native library reported.
        /// </summary>
        public Version CeFWrapperVersion
        {
            get { return this.verWrap; }
        }
    }
}
