/*
 * Tests CeFWrapper against the native library, with each test acting as the printer through a
 * pseudo-terminal or a loopback TCP listener. All tests share one singleton wrapper and one
 * connection, so they run one at a time. Each test closes what it opens, and the error test
 * depends on nothing being open at its start. The log tests read the shared log file in the home
 * folder.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Custom.CeFdll.CeFdllWrap;
using Custom.CeFdll.CeFdllWrap.DataReturn;
using Microsoft.Win32.SafeHandles;
using Xunit;

// The native stand-in holds one connection for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Custom.CeFdll.CeFdllWrap.Tests
{
    /// <summary>
    /// Drives CeFWrapper.Instance through the native stand-in in stubs/, each test playing the printer.
    /// </summary>
    public class CeFWrapperTests
    {
        /// <summary>
        /// These are the Linux errno numbers the wrapper hands back as SysError.
        /// </summary>
        const int EBADF = 9, EBUSY = 16, ETIMEDOUT = 110;
        static readonly CeFWrapper wrapper = CeFWrapper.Instance;

        [DllImport("libc")]
        static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termios, IntPtr winsize);

        [DllImport("libc")]
        static extern IntPtr ttyname(int fd);

        /// <summary>
        /// On Linux, struct termios is 60 bytes: four flag words, a line byte, 32 control
        /// characters with padding, and two speeds. That fits exactly in 15 uints, and c_cflag sits
        /// at index 2.
        /// </summary>
        [DllImport("libc")]
        static extern int tcgetattr(int fd, uint[] termios);

        /// <summary>
        /// A pseudo-terminal: the stream is the printer's side, path the line that the wrapper opens.
        /// </summary>
        static FileStream Pty(out string path, out int line)
        {
            // The master end plays the printer, and the slave end is the line the wrapper opens.
            Assert.Equal(0, openpty(out int printer, out line, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero));
            path = Marshal.PtrToStringAnsi(ttyname(line));
            // The stream owns the master descriptor and closes it on dispose; a buffer size of 1
            // makes Write reach the terminal before ReadPort runs.
            return new FileStream(new SafeFileHandle((IntPtr)printer, true), FileAccess.ReadWrite, 1);
        }

        /// <summary>
        /// Sends a command that the printer receives and reads back the printer's reply.
        /// </summary>
        static void Exchange(Stream printer)
        {
            Assert.Equal(0, wrapper.SendCommand("PING").SysError);
            byte[] got = new byte[16];
            // Read returns whatever has arrived, up to 16 bytes, and only that count is decoded.
            Assert.Equal("PING", Encoding.ASCII.GetString(got, 0, printer.Read(got, 0, got.Length)));
            printer.Write(Encoding.ASCII.GetBytes("PONG"));
            ReadPortResponse reply = wrapper.ReadPort();
            Assert.Equal(0, reply.SysError);
            Assert.Equal(0, reply.PrinterError);
            Assert.Equal("PONG", reply.Data);
            // Four is the byte length of the ASCII reply PONG.
            Assert.Equal(4, reply.ByteRead);
        }

        [Fact]
        public void SerialPortOpensWithItsLineSettings()
        {
            using FileStream printer = Pty(out string path, out int line);
            // CreateSymbolicLink fails if the name exists, and File.Delete is silent when it does
            // not. The test relies on port 7 being reached through COM7 in the working directory.
            File.Delete("COM7");
            File.CreateSymbolicLink("COM7", path);

            // 19200 baud, odd parity, 7 data bits, two stop bits, RTS/CTS flow control.
            Assert.Equal(0, wrapper.OpenPort(7, 19200, 1, 7, 2, 1).SysError);
            uint[] termios = new uint[15];
            Assert.Equal(0, tcgetattr(line, termios));
            // c_cflag: B19200, CSTOPB, PARODD and CRTSCTS (a pseudo-terminal keeps 8 bits, no parity).
            Assert.Equal(0x8000024Eu, termios[2] & 0x8000124Fu);
            Exchange(printer);
            Assert.Equal(0, wrapper.ClosePort().SysError);

            // The second open uses different settings on the same line, and the exchange still
            // goes through.
            Assert.Equal(0, wrapper.UnsafeOpenPort(7, 9600, 0, 8, 0, 0).SysError);
            Exchange(printer);
            Assert.Equal(0, wrapper.ClosePort().SysError);
        }

        [Fact]
        public void EthernetPortOpensAndUnsafeOpenReplacesIt()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;

            Assert.Equal(0, wrapper.OpenEthernetPort("127.0.0.1", port).SysError);
            using TcpClient first = listener.AcceptTcpClient();
            Exchange(first.GetStream());

            // A second open while one is active gives EBUSY and leaves the first connection in
            // place.
            BaseResponse busy = wrapper.OpenEthernetPort("127.0.0.1", port);
            Assert.Equal(EBUSY, busy.SysError);
            Assert.Equal(0, busy.PrinterError);
            Assert.Equal(0, wrapper.UnsafeOpenEthernetPort("127.0.0.1", port).SysError);
            using TcpClient second = listener.AcceptTcpClient();
            Exchange(second.GetStream());
            // One close is enough because the unsafe open replaced the first connection.
            Assert.Equal(0, wrapper.ClosePort().SysError);
            listener.Stop();
        }

        [Fact]
        public void UsbPortOpensByPrinterName()
        {
            using FileStream printer = Pty(out string path, out int line);

            // The terminal path serves as the printer name.
            Assert.Equal(0, wrapper.OpenUSBPort(path).SysError);
            Exchange(printer);
            Assert.Equal(0, wrapper.ClosePort().SysError);

            Assert.Equal(0, wrapper.UnsafeOpenUSBPort(path).SysError);
            Exchange(printer);
            Assert.Equal(0, wrapper.ClosePort().SysError);
        }

        [Fact]
        public void GetVersionReportsBothVersions()
        {
            GetVersionResponse version = wrapper.GetVersion();

            Assert.Equal(0, version.SysError);
            Assert.Equal("1.0-stub", version.CeFdllVersion);
            // The wrapper reports its own assembly version.
            Assert.Equal(typeof(CeFWrapper).Assembly.GetName().Version, version.CeFWrapperVersion);
        }

        [Fact]
        public void FailedCallsHandBackTheSystemErrorCode()
        {
            // With no connection open, both close and send report EBADF.
            BaseResponse close = wrapper.ClosePort();
            Assert.Equal(EBADF, close.SysError);
            Assert.Equal(0, close.PrinterError);
            Assert.Equal(EBADF, wrapper.SendCommand("PING").SysError);

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Assert.Equal(0, wrapper.OpenEthernetPort("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port).SysError);
            // The listener never accepts or writes, so the connect still completes through the
            // backlog, but the read gets no data and times out.
            ReadPortResponse silence = wrapper.ReadPort();
            Assert.Equal(ETIMEDOUT, silence.SysError);
            Assert.Equal(0, silence.PrinterError);
            Assert.Equal(0, silence.ByteRead);
            Assert.Equal(0, wrapper.ClosePort().SysError);
            listener.Stop();
        }

        static string LogFile
        {
            // On Unix, Personal maps to the home directory.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "WrapLOG.txt"); }
        }

        [Fact]
        public void SessionLogBeginsEachOpenWithASeparator()
        {
            using FileStream printer = Pty(out string path, out int line);

            // The GUID makes this command unique, so FindIndex finds this run's entry and not one
            // left by an earlier run.
            string command = "LOGGED " + Guid.NewGuid();
            wrapper.OpenUSBPort(path);
            wrapper.SendCommand(command);
            wrapper.ClosePort();

            string[] log = File.ReadAllLines(LogFile);
            int sent = Array.FindIndex(log, l => l.EndsWith(" - SendCommand Start - Cmd:'" + command + "'"));
            Assert.Equal(new string('*', 100), log[sent - 3]);
            Assert.EndsWith(" - OpenUSBPort Start", log[sent - 2]);
            Assert.EndsWith(" - OpenUSBPort End", log[sent - 1]);
            Assert.EndsWith(" - SendCommand End", log[sent + 1]);
            Assert.EndsWith(" - ClosePort Start", log[sent + 2]);
            Assert.EndsWith(" - ClosePort End", log[sent + 3]);
        }

        [Fact]
        public void SessionLogOverTheLimitLosesItsFirstLine()
        {
            StringBuilder old = new StringBuilder("oldest entry\n");
            // The log is ASCII, so the loop leaves it just over 131072 bytes before GetVersion
            // writes.
            for (int i = 0; old.Length <= 131072; i++)
                old.Append("entry ").Append(i).Append('\n');
            File.WriteAllText(LogFile, old.ToString());

            wrapper.GetVersion();

            // Each of the two entries that GetVersion writes drops the oldest line.
            string[] log = File.ReadAllLines(LogFile);
            // Two entries drop two lines, oldest entry and entry 0, which leaves entry 1 first.
            Assert.Equal("entry 1", log[0]);
            Assert.EndsWith(" - GetVersion End", log[log.Length - 1]);
        }
    }
}
