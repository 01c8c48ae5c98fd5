/*
 * Holds the two codes one wrapper call returns: the system code from the native return value and
 * the printer code from its ref argument, both fixed at construction.
 */
namespace Custom.CeFdll.CeFdllWrap.DataReturn
{
    public class BaseResponse
    {
        int sysError = 0;
        int printerError = 0;
        public BaseResponse(int sysErr, int prnErr)
        {
            this.printerError = prnErr;
            this.sysError = sysErr;
        }

        public int SysError
        {
            get { return this.sysError; }
        }

        public int PrinterError
        {
            get { return this.printerError; }
        }
    }
}
