/*
 * Drives HHRProtocol's SendMemory and ReadMemory against a Python terminal stub, one process per
 * started terminal, and checks both the stub's memory file and the files read back. Each test gets
 * its own temporary folder. Transfer subscribes to the end-of-transfer event, starts the call and
 * waits for the message it ends with, which carries success and failure text alike. Dispose kills
 * the stubs and removes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace HHRMobile_000.Tests
{
    // Send and Receive through HHRProtocol, as FormMy joins it, against stubs/hhr_terminal.py.
    public class ProtocolTests : IDisposable
    {
        /// <summary>
        /// MemoryEnd is the size the stub's memory file must have after a send; the other three are
        /// header values App writes.
        /// </summary>
        const int DataBase = 2048, GlobalLog = 1024, LogDescriptor = 600, MemoryEnd = 262144;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "hhr-test-" + Guid.NewGuid().ToString("N"));
        readonly List<Process> terminals = new List<Process>();

        public ProtocolTests() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            foreach (Process p in terminals) { p.Kill(); p.WaitForExit(); }
            Directory.Delete(dir, true);
        }

        string TempFile(string name) { return Path.Combine(dir, name); }

        string StartTerminal(string type)
        {
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/hhr_terminal.py");
            var p = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" --type " + type + " --eeprom \"" + TempFile("eeprom.bin") + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            terminals.Add(p);
            // The first line the stub prints is the port name the protocol then opens.
            return p.StandardOutput.ReadLine();
        }

        // Runs one transfer and returns the messages it ends with, joined by '|'.
        static string Transfer(HHRProtocol protocol, Action start)
        {
            var messages = new List<string>();
            var done = new ManualResetEvent(false);
            HHRProtocol.EndTransmitingEventHandler end = mess => { lock (messages) messages.Add(mess); done.Set(); };
            protocol.ReportEndTransmiting += end;
            start();
            Assert.True(done.WaitOne(60000), "no end of transfer");
            // The pause lets a second end report arrive before unsubscribing; it would be joined
            // with '|' and break the expected text.
            Thread.Sleep(300);
            protocol.ReportEndTransmiting -= end;
            lock (messages) return string.Join("|", messages);
        }

        // An app image: a header with the database and log layout, two global log entries inside it.
        byte[] App()
        {
            var app = new byte[DataBase];
            BitConverter.GetBytes(DataBase).CopyTo(app, 84);
            BitConverter.GetBytes(GlobalLog).CopyTo(app, 96);
            BitConverter.GetBytes(LogDescriptor).CopyTo(app, 100);
            app[164] = (byte)';'; app[165] = (byte)'1'; app[166] = 2; app[168] = 2; app[171] = 2;
            // These widths, 8 and 5 for the table and 6 and 4 for the log, match the padded field
            // sizes the send test expects.
            app[179 + 13] = 8; app[179 + 62 + 13] = 5;
            app[LogDescriptor + 13] = 6; app[LogDescriptor + 62 + 13] = 4;
            Encoding.ASCII.GetBytes("G1 entry").CopyTo(app, GlobalLog);
            Encoding.ASCII.GetBytes("G2").CopyTo(app, GlobalLog + 23);
            // The filler wraps as a byte, so 300 becomes 44; it shows up any bytes copied out of
            // place.
            for (int i = 300; i < 500; i++) app[i] = (byte)i;
            return app;
        }

        static byte[] Padded(params object[] fields)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                // Arguments come as text and width pairs, and each text is zero-padded, so
                // Padded("ab", 8, "12", 5) gives 13 bytes.
                var field = new byte[(int)fields[i + 1]];
                Encoding.ASCII.GetBytes((string)fields[i]).CopyTo(field, 0);
                bytes.AddRange(field);
            }
            return bytes.ToArray();
        }

        [Fact]
        public void SendWritesEepromAndReceiveReadsItBack()
        {
            string port = StartTerminal("5");
            byte[] app = App();
            File.WriteAllBytes(TempFile("app.bin"), app);
            File.WriteAllText(TempFile("table.txt"), "ab;12\r\n\r\nxyz;345\r\n");
            File.WriteAllText(TempFile("log.txt"), "l1;9\r\nl2;88\r\n");
            var protocol = new HHRProtocol();

            Assert.Equal("Sendig data OK!", Transfer(protocol, () =>
                protocol.SendMemory(TempFile("app.bin"), TempFile("table.txt"), TempFile("log.txt"), port, 115200)));

            byte[] eeprom = File.ReadAllBytes(TempFile("eeprom.bin"));
            Assert.Equal(MemoryEnd, eeprom.Length);
            for (int i = 64; i < DataBase; i++) Assert.Equal(app[i], eeprom[i]);
            // The blank line yields no record: two rows of 13 bytes, 26 in all, start at DataBase.
            byte[] table = Padded("ab", 8, "12", 5, "xyz", 8, "345", 5);
            Assert.Equal(table, new ArraySegment<byte>(eeprom, DataBase, table.Length));
            // The log sits at the top of memory in reverse order: two 10-byte records, l2 then l1,
            // ending at MemoryEnd.
            Assert.Equal(Padded("l2", 6, "88", 4, "l1", 6, "9", 4), new ArraySegment<byte>(eeprom, MemoryEnd - 20, 20));
            // Everything from 2074 up to 262124 must stay 0xFF after the send.
            for (int i = DataBase + table.Length; i < MemoryEnd - 20; i++) Assert.Equal(0xFF, eeprom[i]);

            Assert.Equal("Data saved successfully!", Transfer(protocol, () =>
                protocol.ReadMemory("", TempFile("back.txt"), TempFile("back_log.txt"), port, 115200)));

            Assert.Equal("ab;12\r\nxyz;345\r\n", File.ReadAllText(TempFile("back.txt")));
            Assert.Equal("l1;9\r\nl2;88\r\n", File.ReadAllText(TempFile("back_log.txt")));
            // The global entries at GlobalLog and GlobalLog + 23 come back as lines of "global
            // out.txt" in the test folder.
            Assert.Equal("G1 entry\r\nG2\r\n", File.ReadAllText(TempFile("global out.txt")));
        }

        [Fact]
        public void TransferErrorsEndWithTheirMessage()
        {
            File.WriteAllBytes(TempFile("app.bin"), App());
            var protocol = new HHRProtocol();

            string missing = TempFile("no-such-port");
            string reason = null;
            // The expected text comes from opening the same missing path directly, so the
            // platform's wording is not written into the test.
            try { new System.IO.Ports.SerialPort(missing).Open(); } catch (Exception e) { reason = e.Message; }
            Assert.Equal(reason, Transfer(protocol, () => protocol.SendMemory(TempFile("app.bin"), "", "", missing, 115200)));

            string port = StartTerminal("5");
            Assert.Equal("Table file can not be opened!", Transfer(protocol, () =>
                protocol.SendMemory(TempFile("app.bin"), TempFile("none.txt"), "", port, 115200)));

            // The folder none does not exist, so saving fails.
            Assert.Equal("Files can not be saved!", Transfer(protocol, () =>
                protocol.ReadMemory("", TempFile("none/back.txt"), TempFile("none/back_log.txt"), port, 115200)));

            // SIGSTOP freezes the stub while its port stays open, so the read gets no reply.
            Process.Start("kill", "-STOP " + terminals[0].Id).WaitForExit();
            Assert.Equal("Communication error!\nCheck power, cables, drivers or port settings!", Transfer(protocol, () =>
                protocol.ReadMemory("", TempFile("back.txt"), TempFile("back_log.txt"), port, 115200)));

            // A stub of type 7 is expected to be refused as incompatible.
            port = StartTerminal("7");
            Assert.Equal("Incompatible version of HHR!", Transfer(protocol, () =>
                protocol.ReadMemory("", TempFile("back.txt"), TempFile("back_log.txt"), port, 115200)));
        }
    }
}
