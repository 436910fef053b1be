/*
 * Tests the main window end to end: each test gets its own shown frmMain, which Dispose releases.
 * The print tests note the length of the file named by SBPL_PRINTED before clicking Print.
 * PrintedSince then polls that file and keeps only the bytes written after that offset, until a
 * predicate says the job is complete. Those bytes are compared with what was sent, so any change
 * on the way to the printer fails the test.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading;
using DrvSBPL_C;
using Xunit;

// The print tests share one printer stand-in, whose output they read in turn.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrvSBPL_C.Tests
{
    /// <summary>
    /// Drives the main window as Program starts it; stubs/printer.sh provides the printer queue
    /// (SBPL_QUEUE) and the file the label printer stand-in writes to (SBPL_PRINTED).
    /// </summary>
    public class FrmMainTests : IDisposable
    {
        private readonly frmMain form = new frmMain();
        private readonly string queue = Environment.GetEnvironmentVariable("SBPL_QUEUE");
        private readonly string printed = Environment.GetEnvironmentVariable("SBPL_PRINTED");

        public FrmMainTests()
        {
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        /// <summary>Waits, at most 30 seconds, for the printer stand-in to have received a whole job.</summary>
        private byte[] PrintedSince(long start, Func<byte[], bool> whole)
        {
            // Starting empty makes the first check fail, so the file is read after the first 100
            // ms sleep. If whole never holds, the last read is returned and the caller's assertion
            // reports the mismatch.
            byte[] job = new byte[0];
            for (int i = 0; i < 300 && !whole(job); i++)
            {
                Thread.Sleep(100);
                // The whole file is re-read each time; skipping to start drops output from earlier
                // tests.
                job = File.ReadAllBytes(printed).Skip((int)start).ToArray();
            }
            return job;
        }

        [Fact]
        public void LoadListsAnEmptyEntryThenEveryInstalledPrinterWithFixedDataChosen()
        {
            // The list must begin with one empty entry, followed by the installed printers in the
            // order the system enumerates them.
            List<string> expected = new List<string> { string.Empty };
            expected.AddRange(PrinterSettings.InstalledPrinters.Cast<string>());

            Assert.Equal(expected, form.cboPrinter.Items.Cast<string>());
            // The print tests select this queue, so it has to be installed.
            Assert.Contains(queue, expected);
            Assert.True(form.rdoSource.Checked);
            Assert.False(form.txtFileNm.Enabled);
            Assert.False(form.cmdReference.Enabled);
        }

        [Fact]
        public void FileSourceEnablesTheFileBoxAndBrowseAndFixedDataDisablesThem()
        {
            form.rdoFile.PerformClick();
            Assert.True(form.txtFileNm.Enabled);
            Assert.True(form.cmdReference.Enabled);

            form.rdoSource.PerformClick();
            Assert.False(form.txtFileNm.Enabled);
            Assert.False(form.cmdReference.Enabled);
        }

        [Fact]
        public void EndClosesTheWindow()
        {
            form.cmdEnd.PerformClick();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void KanjiConvGivesJisHexAndStopsAtAHalfWidthSpace()
        {
            // Each character becomes four hex digits: "漢" gives 3441 and "字" gives 3B7A.
            Assert.Equal("34413B7A", frmMain.KanjiConv("漢字"));
            // The half-width space ends the conversion, so only "漢" is converted.
            Assert.Equal("3441", frmMain.KanjiConv("漢 字"));
        }

        [Fact]
        public void PrintingAFileDeliversItsBytesUnchanged()
        {
            // A NUL byte, high bytes and CR LF are included, so any text conversion or truncation
            // on the way would alter the output.
            byte[] data = { 0x02, 0x1B, (byte)'A', 0x8A, 0xBF, 0x00, 0x0D, 0x0A, 0x1B, (byte)'Z', 0x03 };
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            long start = new FileInfo(printed).Length;

            form.rdoFile.PerformClick();
            form.txtFileNm.Text = path;
            form.cboPrinter.SelectedItem = queue;
            form.cmdPrint.PerformClick();

            // Polling stops once at least as many bytes as were sent have arrived.
            Assert.Equal(data, PrintedSince(start, job => job.Length >= data.Length));
            File.Delete(path);
        }

        [Fact]
        public void PrintingTheFixedLabelEmbedsTheLogoBetweenHeaderAndFooter()
        {
            byte[] logo = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SATO.bmp"));
            byte[] footer = { 0x1B, (byte)'Q', (byte)'1', 0x1B, (byte)'Z', 0x03 };
            long start = new FileInfo(printed).Length;

            form.cboPrinter.SelectedItem = queue;
            form.cmdPrint.PerformClick();

            // The job counts as complete once its tail equals the footer.
            byte[] job = PrintedSince(start, j => j.Length > footer.Length && j.Skip(j.Length - footer.Length).SequenceEqual(footer));
            // The GM command carries the logo's byte count as five digits; for example, a
            // 1234-byte logo gives "01234".
            byte[] gm = System.Text.Encoding.ASCII.GetBytes("\x1bGM" + logo.Length.ToString("00000") + ",");
            // The logo's offset is counted back from the end, so the header's length never needs
            // to be known.
            int header = job.Length - footer.Length - logo.Length;
            Assert.Equal(new byte[] { 0x02, 0x1B, (byte)'A' }, job.Take(3));
            Assert.Equal(gm, job.Skip(header - gm.Length).Take(gm.Length));
            Assert.Equal(logo, job.Skip(header).Take(logo.Length));
            // Nothing but the footer may follow the logo.
            Assert.Equal(footer, job.Skip(header + logo.Length));
        }
    }
}
