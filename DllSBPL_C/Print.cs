using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace DllSBPL_C
{
    /// <summary>
    /// Sends a label job to a printer raw, through the printer driver's spooler; nothing is read
    /// back. Each call returns false and puts the spooler's error text in errMsg when it fails.
    /// </summary>
    public class Print
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DOC_INFO_1
        {
            public string pDocName;
            public string pOutputFile;
            public string pDatatype;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        private static extern int StartDocPrinter(IntPtr hPrinter, int level, [In] DOC_INFO_1 pDocInfo);

        [DllImport("winspool.drv", ExactSpelling = true, SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBuf, int cbBuf, out int pcWritten);

        [DllImport("winspool.drv", ExactSpelling = true, SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", ExactSpelling = true, SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// Opens the printer and starts a RAW document named docName; hPrn stays as it was when
        /// either step fails.
        /// </summary>
        public static bool SatoOpen(ref IntPtr hPrn, string printerName, string docName, ref string errMsg)
        {
            IntPtr h;
            if (OpenPrinter(printerName, out h, IntPtr.Zero) == false)
            {
                errMsg = LastError();
                return false;
            }
            DOC_INFO_1 di = new DOC_INFO_1();
            di.pDocName = docName;
            di.pDatatype = "RAW";
            if (StartDocPrinter(h, 1, di) == 0)
            {
                errMsg = LastError();
                ClosePrinter(h);
                return false;
            }
            hPrn = h;
            return true;
        }

        public static bool SatoSend(IntPtr hPrn, byte[] data, ref string errMsg)
        {
            int written;
            if (WritePrinter(hPrn, data, data.Length, out written) == false)
            {
                errMsg = LastError();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ends the document, which hands the job to the spooler, and closes the printer.
        /// </summary>
        public static bool SatoClose(IntPtr hPrn, ref string errMsg)
        {
            bool ok = EndDocPrinter(hPrn);
            if (ok == false)
            {
                errMsg = LastError();
            }
            if (ClosePrinter(hPrn) == false && ok == true)
            {
                errMsg = LastError();
                ok = false;
            }
            return ok;
        }

        private static string LastError()
        {
            return new Win32Exception(Marshal.GetLastWin32Error()).Message;
        }
    }
}
