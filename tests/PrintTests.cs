/*
 * Calls Print directly and checks that failures return false with the spooler's message in errMsg.
 * Queues are added and removed with lpadmin.
 */
using System;
using System.Diagnostics;
using DllSBPL_C;
using Xunit;

namespace DrvSBPL_C.Tests
{
    public class PrintTests
    {
        private static void Lpadmin(string arguments)
        {
            // A nonzero exit fails the test at once, before any Print call.
            using (Process p = Process.Start(new ProcessStartInfo("lpadmin", arguments) { UseShellExecute = false }))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        [Fact]
        public void OpeningAPrinterThatIsNotInstalledFailsWithTheSpoolersMessage()
        {
            IntPtr hPrn = IntPtr.Zero;
            string errMsg = string.Empty;

            Assert.False(Print.SatoOpen(ref hPrn, "SBPL_NotInstalled", "DrvSBPL_C", ref errMsg));
            // A failed open leaves the handle at its prior value.
            Assert.Equal(IntPtr.Zero, hPrn);
            Assert.NotEqual(string.Empty, errMsg);
        }

        [Fact]
        public void ClosingAfterThePrinterWasRemovedFailsWithTheSpoolersMessage()
        {
            IntPtr hPrn = IntPtr.Zero;
            string errMsg = string.Empty;
            Lpadmin("-p SBPL_Removed -E -v socket://127.0.0.1:9");

            Assert.True(Print.SatoOpen(ref hPrn, "SBPL_Removed", "DrvSBPL_C", ref errMsg));
            Assert.True(Print.SatoSend(hPrn, new byte[] { 0x02, 0x03 }, ref errMsg));
            // Deleting the queue after the send makes the ending step fail, which SatoClose must
            // report.
            Lpadmin("-x SBPL_Removed");

            Assert.False(Print.SatoClose(hPrn, ref errMsg));
            Assert.NotEqual(string.Empty, errMsg);
        }
    }
}
