/*
 * Picks a connection type from the first argument and opens it through the shared CeFWrapper
 * instance. It then sends the last argument as the command, reads the reply, asks for both
 * versions and closes. Every call's SysError and PrinterError are printed so the exit code need
 * not carry them.
 */
using System;
using Custom.CeFdll.CeFdllWrap.DataReturn;

namespace Custom.CeFdll.CeFdllWrap.Example
{
    /// <summary>
    /// Opens the connection that the arguments name, sends TEXT, reads the reply, prints the codes
    /// of each call and both versions, and closes.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            CeFWrapper wrapper = CeFWrapper.Instance;
            BaseResponse open;

            // An empty argument list becomes the empty string, so it reaches the usage message
            // instead of failing on args[0]; each argument count includes the trailing TEXT.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "eth" when args.Length == 4:
                    // A PORT that is not a number makes int.Parse throw before anything is opened.
                    open = wrapper.OpenEthernetPort(args[1], int.Parse(args[2]));
                    break;
                case "com" when args.Length == 4:
                    // No parity, 8 data bits, one stop bit, no flow control.
                    open = wrapper.OpenPort(int.Parse(args[1]), uint.Parse(args[2]), 0, 8, 0, 0);
                    break;
                case "usb" when args.Length == 3:
                    open = wrapper.OpenUSBPort(args[1]);
                    break;
                default:
                    Console.Error.WriteLine("usage: eth HOST PORT TEXT | com N BAUD TEXT | usb PRINTER TEXT");
                    return 2;
            }
            Print("Open", open);
            // The switch has fixed the argument count, so the last argument is always TEXT, for
            // example args[3] for eth and args[2] for usb.
            Print("SendCommand", wrapper.SendCommand(args[args.Length - 1]));

            ReadPortResponse reply = wrapper.ReadPort();
            Console.WriteLine("ReadPort: SysError {0}, PrinterError {1}, Data '{2}', ByteRead {3}",
                reply.SysError, reply.PrinterError, reply.Data, reply.ByteRead);

            GetVersionResponse version = wrapper.GetVersion();
            Console.WriteLine("GetVersion: SysError {0}, PrinterError {1}, CeFdll {2}, CeFWrapper {3}",
                version.SysError, version.PrinterError, version.CeFdllVersion, version.CeFWrapperVersion);

            Print("ClosePort", wrapper.ClosePort());
            // Zero is returned even when a call reported a nonzero code; only a usage error
            // returns 2.
            return 0;
        }

        static void Print(string call, BaseResponse response)
        {
            Console.WriteLine("{0}: SysError {1}, PrinterError {2}", call, response.SysError, response.PrinterError);
        }
    }
}
