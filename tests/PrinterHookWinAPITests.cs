using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CommonHelper;
using Xunit;

namespace Tests
{
    public class PrinterHookWinAPITests : IDisposable
    {
        private readonly string _spool = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "spool" + Guid.NewGuid().ToString("N"))).FullName;

        public PrinterHookWinAPITests()
        {
            Directory.CreateDirectory(Path.Combine(_spool, "label"));
            // WINSPOOL_DIR sends jobs into a folder. Each printer is a subfolder, and each job is
            // one file in it.
            Environment.SetEnvironmentVariable("WINSPOOL_DIR", _spool);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WINSPOOL_DIR", null);
            Directory.Delete(_spool, true);
        }

        private byte[][] Printed()
        {
            string[] files = Directory.GetFiles(Path.Combine(_spool, "label"));
            // Sorted so the jobs compare in the order they are asserted.
            Array.Sort(files);
            return Array.ConvertAll(files, File.ReadAllBytes);
        }

        [Fact]
        public void RawPrintLeavesTheUnescapedBytesWithThePrinter()
        {
            // The \x1B written as text reaches the printer as the single byte 0x1B.
            Assert.True(PrinterHookWinAPI.RawPrint("label", Encoding.ASCII.GetBytes(@"\x1B@hi\x0A")));
            var list = new List<byte>(Encoding.ASCII.GetBytes(@"skip\x31 end"));
            // Offset 4 with count 5 selects "\x31 ", which prints as '1' and ' '. The caller's
            // list is left unescaped.
            Assert.True(PrinterHookWinAPI.RawPrint("label", list, 4, 5));
            Assert.Equal(@"skip\x31 end", Encoding.ASCII.GetString(list.ToArray()));
            Assert.Equal(new[] { new byte[] { 0x1B, (byte)'@', (byte)'h', (byte)'i', 0x0A }, new byte[] { (byte)'1', (byte)' ' } }, Printed());
        }

        [Fact]
        public void UnknownOrEmptyPrinterGivesFalse()
        {
            // Unknown, empty and null printer names give false and spool nothing.
            Assert.False(PrinterHookWinAPI.RawPrint("nosuch", new byte[] { 1 }));
            Assert.False(PrinterHookWinAPI.RawPrint("", new byte[] { 1 }));
            Assert.False(PrinterHookWinAPI.RawPrint(null, new List<byte>(), 5, 5));
            Assert.Empty(Printed());
        }

        [Fact]
        public void UnescapeKeepsAnIncompleteEscapeAndReadsOneAtTheEnd()
        {
            // "\xZ1" has no valid hex digit and a trailing "\x4" has only one, so both stay as
            // written.
            Assert.Equal(Encoding.ASCII.GetBytes(@"a\xZ1\x4"), PrinterHookWinAPI.Unescape(Encoding.ASCII.GetBytes(@"a\xZ1\x4")));
            // Lower-case hex is read, including an escape at the very end.
            Assert.Equal(new byte[] { (byte)'a', 0xFF }, PrinterHookWinAPI.Unescape(Encoding.ASCII.GetBytes(@"a\xff")));
            // Decoding is a single pass: the backslash produced by \x5C is not decoded again
            // together with the "x41" after it.
            Assert.Equal(new byte[] { (byte)'\\', (byte)'x', (byte)'4', (byte)'1' }, PrinterHookWinAPI.Unescape(Encoding.ASCII.GetBytes(@"\x5Cx41")));
        }
    }
}
