/*
 * Provides a form that sends one label job to a chosen Windows printer through the Print class
 * from DllSBPL_C. The job comes either from a built-in command sequence with an embedded bitmap
 * logo, or from the raw bytes of a file the user picks. Loading the form fills the printer list
 * and sets the logo path beside the executable, and the radio buttons choose which input is
 * active. The print button checks the active input and the printer, then runs one routine that
 * opens the printer by name, sends one byte buffer and closes the handle, showing failures in
 * message boxes. KanjiConv is a separate helper that turns Shift_JIS text into hexadecimal JIS
 * codes.
 */
using System;
using System.Windows.Forms;
using DllSBPL_C;
using System.Reflection;
using System.IO;


namespace DrvSBPL_C
{
    public class frmMain : Form
    {
        internal System.Windows.Forms.Button cmdReference;
        internal System.Windows.Forms.TextBox txtFileNm;
        internal System.Windows.Forms.Label Label1;
        internal System.Windows.Forms.ComboBox cboPrinter;
        internal System.Windows.Forms.Label fixPrinter;
        internal System.Windows.Forms.Button cmdEnd;
        internal System.Windows.Forms.Button cmdPrint;
        internal System.Windows.Forms.RadioButton rdoFile;
        internal System.Windows.Forms.RadioButton rdoSource;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Set in frmMain_Load to a bitmap in the executable's folder. cmdPrint_Click checks that
        /// it exists, and LabelPrintSource embeds its bytes in the job.
        /// </summary>
        private string LogoPath;

        /// <summary>
        /// Disposes the designer container only on an explicit dispose and only if it exists, then
        /// lets the base form release its window and controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.cmdReference = new System.Windows.Forms.Button();
            this.txtFileNm = new System.Windows.Forms.TextBox();
            this.Label1 = new System.Windows.Forms.Label();
            this.cboPrinter = new System.Windows.Forms.ComboBox();
            this.fixPrinter = new System.Windows.Forms.Label();
            this.cmdEnd = new System.Windows.Forms.Button();
            this.cmdPrint = new System.Windows.Forms.Button();
            this.rdoFile = new System.Windows.Forms.RadioButton();
            this.rdoSource = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cmdReference
            // 
            this.cmdReference.Enabled = false;
            this.cmdReference.Font = new System.Drawing.Font("ＭＳ ゴシック", 9F, System.Drawing.FontStyle.Bold);
            this.cmdReference.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.cmdReference.Location = new System.Drawing.Point(427, 89);
            this.cmdReference.Name = "cmdReference";
            this.cmdReference.Size = new System.Drawing.Size(40, 34);
            this.cmdReference.TabIndex = 1;
            this.cmdReference.Text = "参照";
            this.cmdReference.UseVisualStyleBackColor = true;
            this.cmdReference.Click += new System.EventHandler(this.cmdReference_Click);
            // 
            // txtFileNm
            // 
            this.txtFileNm.Enabled = false;
            this.txtFileNm.Font = new System.Drawing.Font("ＭＳ ゴシック", 14.25F);
            this.txtFileNm.Location = new System.Drawing.Point(141, 93);
            this.txtFileNm.Name = "txtFileNm";
            this.txtFileNm.Size = new System.Drawing.Size(280, 26);
            this.txtFileNm.TabIndex = 0;
            // 
            // Label1
            // 
            this.Label1.Font = new System.Drawing.Font("ＭＳ ゴシック", 14.25F);
            this.Label1.Location = new System.Drawing.Point(15, 94);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(92, 38);
            this.Label1.TabIndex = 94;
            this.Label1.Text = "ファイル";
            // 
            // cboPrinter
            // 
            this.cboPrinter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboPrinter.Font = new System.Drawing.Font("ＭＳ ゴシック", 14.25F);
            this.cboPrinter.FormattingEnabled = true;
            this.cboPrinter.Location = new System.Drawing.Point(141, 140);
            this.cboPrinter.Name = "cboPrinter";
            this.cboPrinter.Size = new System.Drawing.Size(326, 27);
            this.cboPrinter.TabIndex = 2;
            // 
            // fixPrinter
            // 
            this.fixPrinter.Font = new System.Drawing.Font("ＭＳ ゴシック", 14.25F);
            this.fixPrinter.Location = new System.Drawing.Point(15, 143);
            this.fixPrinter.Name = "fixPrinter";
            this.fixPrinter.Size = new System.Drawing.Size(92, 38);
            this.fixPrinter.TabIndex = 93;
            this.fixPrinter.Text = "プリンタ";
            // 
            // cmdEnd
            // 
            this.cmdEnd.Font = new System.Drawing.Font("ＭＳ ゴシック", 15.75F, System.Drawing.FontStyle.Bold);
            this.cmdEnd.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.cmdEnd.Location = new System.Drawing.Point(354, 204);
            this.cmdEnd.Name = "cmdEnd";
            this.cmdEnd.Size = new System.Drawing.Size(113, 61);
            this.cmdEnd.TabIndex = 4;
            this.cmdEnd.Text = "終了";
            this.cmdEnd.UseVisualStyleBackColor = true;
            this.cmdEnd.Click += new System.EventHandler(this.cmdEnd_Click);
            // 
            // cmdPrint
            // 
            this.cmdPrint.Font = new System.Drawing.Font("ＭＳ ゴシック", 15.75F, System.Drawing.FontStyle.Bold);
            this.cmdPrint.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.cmdPrint.Location = new System.Drawing.Point(19, 204);
            this.cmdPrint.Name = "cmdPrint";
            this.cmdPrint.Size = new System.Drawing.Size(113, 61);
            this.cmdPrint.TabIndex = 3;
            this.cmdPrint.Text = "印刷";
            this.cmdPrint.UseVisualStyleBackColor = true;
            this.cmdPrint.Click += new System.EventHandler(this.cmdPrint_Click);
            // 
            // rdoFile
            // 
            this.rdoFile.AutoSize = true;
            this.rdoFile.Font = new System.Drawing.Font("ＭＳ ゴシック", 15.75F);
            this.rdoFile.Location = new System.Drawing.Point(141, 51);
            this.rdoFile.Name = "rdoFile";
            this.rdoFile.Size = new System.Drawing.Size(160, 25);
            this.rdoFile.TabIndex = 96;
            this.rdoFile.Text = "ファイル読込";
            this.rdoFile.UseVisualStyleBackColor = true;
            this.rdoFile.CheckedChanged += new System.EventHandler(this.rdoFile_CheckedChanged);
            // 
            // rdoSource
            // 
            this.rdoSource.AutoSize = true;
            this.rdoSource.Checked = true;
            this.rdoSource.Font = new System.Drawing.Font("ＭＳ ゴシック", 15.75F);
            this.rdoSource.Location = new System.Drawing.Point(141, 20);
            this.rdoSource.Name = "rdoSource";
            this.rdoSource.Size = new System.Drawing.Size(138, 25);
            this.rdoSource.TabIndex = 95;
            this.rdoSource.TabStop = true;
            this.rdoSource.Text = "固定データ";
            this.rdoSource.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("ＭＳ ゴシック", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label2.Location = new System.Drawing.Point(15, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(114, 29);
            this.label2.TabIndex = 97;
            this.label2.Text = "発行データ";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(499, 289);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.rdoFile);
            this.Controls.Add(this.rdoSource);
            this.Controls.Add(this.cmdReference);
            this.Controls.Add(this.txtFileNm);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.cboPrinter);
            this.Controls.Add(this.fixPrinter);
            this.Controls.Add(this.cmdEnd);
            this.Controls.Add(this.cmdPrint);
            this.Name = "frmMain";
            this.Text = "ﾌﾟﾘﾝﾀﾄﾞﾗｲﾊﾞ制御 透過方式 ｽﾃｰﾀｽ取得無し";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent must run first because every handler below reads the controls it
        /// creates.
        /// </summary>
        public frmMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reachable only in file mode, since rdoFile_CheckedChanged enables this button. The
        /// chosen path goes into txtFileNm, which cmdPrint_Click checks and LabelPrintFile reads.
        /// </summary>
        private void cmdReference_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog1;
            openFileDialog1 = new OpenFileDialog();

            //ダイアログボックスを閉じる前に現在のディレクトリを復元するようにする
            openFileDialog1.RestoreDirectory = true;

            //[ファイルの種類]ボックスの文字列を設定する
            //（"テキストファイル（*.txt)|*.txt|..."というように"|"で区切る）
            openFileDialog1.Filter = "txtファイル(*.txt)|*.txt|すべてのファイル(*.*)|*.*";
            //初期表示するディレクトリを設定する
            openFileDialog1.InitialDirectory = txtFileNm.Text;

            // ダイアログを表示する
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // [ファイルの入力]に選択されたファイル名を表示
                txtFileNm.Text = openFileDialog1.FileName;
            }
        }

        /// <summary>
        /// Checks run in order and the first failure shows a message and stops. In file mode a
        /// blank or missing file is rejected, in fixed-data mode a missing logo is rejected, and in
        /// both modes a blank printer is rejected.
        /// </summary>
        private void cmdPrint_Click(object sender, EventArgs e)
        {
            if (rdoFile.Checked == true)
            {
                if (txtFileNm.Text.Trim() == "")
                {
                    MessageBox.Show("ファイルが設定されていません。", "ラベル発行", MessageBoxButtons.OK);
                    return;
                }
                if (File.Exists(txtFileNm.Text) == false)
                {
                    MessageBox.Show("ファイルが存在しません。", "ラベル発行", MessageBoxButtons.OK);
                    return;
                }
            }
            if (rdoSource.Checked == true)
            {
                if (File.Exists(LogoPath) == false)
                {
                    MessageBox.Show("ロゴファイルが存在しません。", "ラベル発行", MessageBoxButtons.OK);
 
                    return;
                }
            }
            // This also catches the empty first entry that frmMain_Load puts in the list.
            if (cboPrinter.Text.Trim() == "")
            {
                MessageBox.Show("出力先のプリンタが設定されていません。", "ラベル発行", MessageBoxButtons.OK);
                return;
            }

            // The button stays disabled while the job is sent, so it cannot start a second job.
            // Both print routines catch every exception, so the button is always enabled again
            // afterward.
            this.cmdPrint.Enabled = false;
            if (rdoSource.Checked == true)
            {
                LabelPrintSource();
            }
            if (rdoFile.Checked == true)
            {
                LabelPrintFile();
            }
            this.cmdPrint.Enabled = true;
        }

        private void cmdEnd_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            // The blank first item means no printer is chosen until the user picks one. Each
            // installed printer name is later passed to SatoOpen as it is listed here.
            cboPrinter.Items.Clear();
            cboPrinter.Items.Add(string.Empty);
            foreach (string printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                cboPrinter.Items.Add(printer);
            }

            //exeが存在しているパスを表す文字列を取得する
            FileInfo fi = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            //exe名を除外する
            LogoPath = fi.DirectoryName + "\\SATO.bmp";
        }

        /// <summary>
        /// Builds a job in three parts (a Shift_JIS command header, the raw logo file bytes and a
        /// command footer), joins them into one buffer and sends it in a single SatoSend call.
        /// </summary>
        private void LabelPrintSource()
        {
            IntPtr hPrn;//ハンドル
            // Starting at zero lets the catch block tell whether SatoOpen had already produced a
            // handle that must be closed.
            hPrn = IntPtr.Zero;
            try
            {
                string errMsg;
                string strjob = string.Empty;

                // ASCII control characters 2, 27 and 3. STX opens the header, every command starts
                // with ESC, and ETX ends the footer.
                string STX = Convert.ToString((char)2);
                string ESC = Convert.ToString((char)27);
                string ETX = Convert.ToString((char)3);

                string fileName = Assembly.GetExecutingAssembly().GetName().Name;

                errMsg = string.Empty;
                // If opening fails there is no handle, so the else branch shows the message and
                // returns without calling SatoClose.
                if (Print.SatoOpen(ref hPrn, cboPrinter.Text, fileName, ref errMsg) == true)
                {
                    strjob = STX;
                    strjob = strjob + ESC + "A";
                    strjob = strjob + ESC + "A1V00424H0400";
                    strjob = strjob + ESC + "KC1";
                    strjob = strjob + ESC + "V0030" + ESC + "H0010";
                    strjob = strjob + ESC + "FW0202V0389H0389";
                    strjob = strjob + ESC + "V0140" + ESC + "H0040" + ESC + "P00" + ESC + "L0102";
                    strjob = strjob + ESC + "K9B文字コード";
                    strjob = strjob + ESC + "V0140" + ESC + "H0240" + ESC + "P00" + ESC + "L0102";
                    strjob = strjob + ESC + "X22,SAT123";
                    strjob = strjob + ESC + "V0200" + ESC + "H0040" + ESC + "P00" + ESC + "L0102";
                    strjob = strjob + ESC + "K9B商品名";
                    strjob = strjob + ESC + "V0200" + ESC + "H0240" + ESC + "P00" + ESC + "L0102";
                    strjob = strjob + ESC + "X22,SG408R";
                    strjob = strjob + ESC + "V0284" + ESC + "H0100";
                    strjob = strjob + ESC + "D102080*SAT123*";
                    strjob = strjob + ESC + "%0" + ESC + "V0370" + ESC + "H0100" + ESC + "P00" + ESC + "L0101";
                    strjob = strjob + ESC + "X22,*SAT123*";
                    FileInfo f = new FileInfo(LogoPath);
                    long size = f.Length;
                    strjob = strjob + ESC + "%0" + ESC + "V0060" + ESC + "H0080";
                    // The logo's byte count goes into the header as at least five digits with
                    // leading zeros, so 1234 bytes becomes "01234". A file of 100000 bytes or more
                    // produces six digits.
                    strjob = strjob + ESC + "GM" + string.Format("{0:00000}", size) + ",";
                    // Shift_JIS sets the byte form of the Japanese text in the header commands,
                    // and the same encoding is used for the footer.
                    byte[] butfJobHeader = System.Text.Encoding.GetEncoding("Shift_JIS").GetBytes(strjob);

                    FileStream str;
                    str = new FileStream(LogoPath, FileMode.Open, FileAccess.Read);

                    byte[] butfFile = new byte[str.Length];
                    str.Read(butfFile, 0, butfFile.Length);
                    str.Close();


                    // The footer starts a new string after the header has been encoded, so it can
                    // be placed after the binary logo bytes rather than before them.
                    strjob = ESC + "Q1";
                    strjob = strjob + ESC + "Z";
                    strjob = strjob + ETX;
                    byte[] butfJobFooter = System.Text.Encoding.GetEncoding("Shift_JIS").GetBytes(strjob);


                    // As an example, a 300-byte header, a 1000-byte logo and a 10-byte footer make
                    // a 1310-byte buffer, with the logo at offset 300 and the footer at offset
                    // 1300.
                    byte[] butfLabelData = new byte[butfJobHeader.Length + butfFile.Length + butfJobFooter.Length];
                    System.Array.Copy(butfJobHeader, 0, butfLabelData, 0, butfJobHeader.Length);
                    System.Array.Copy(butfFile, 0, butfLabelData, butfJobHeader.Length, butfFile.Length);
                    System.Array.Copy(butfJobFooter, 0, butfLabelData, butfJobHeader.Length + butfFile.Length, butfJobFooter.Length);

                    errMsg = string.Empty;
                    // A failed send is reported, but execution still reaches SatoClose so the open
                    // handle is released.
                    if (Print.SatoSend(hPrn, butfLabelData, ref errMsg) == false)
                    {
                        MessageBox.Show(errMsg, "ラベル発行", MessageBoxButtons.OK);
                    }
                }
                else
                {
                    MessageBox.Show(errMsg, "ラベル発行", MessageBoxButtons.OK);
                    return;
                }
                errMsg = string.Empty;
                if (Print.SatoClose(hPrn, ref errMsg) == false)
                {
                    MessageBox.Show(errMsg, "ラベル発行", MessageBoxButtons.OK);
                }
            }
            catch (Exception exp)
            {
                // Any exception, such as a missing or locked logo file, is shown instead of
                // crashing; a printer opened before it is closed first.
                string closeMsg = string.Empty;
                if (hPrn != IntPtr.Zero)
                {
                    Print.SatoClose(hPrn, ref closeMsg);
                }
                MessageBox.Show(exp.Message, "ラベル発行", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Sends the selected file's bytes unchanged, so the file itself must hold the complete
        /// command stream the printer expects.
        /// </summary>
        private void LabelPrintFile()
        {
            try
            {
                IntPtr hPrn;//ハンドル
                string fileName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;

                FileStream str;
                // The file is read before the printer is opened, so an unreadable file raises its
                // exception before any printer handle exists.
                str = new FileStream(txtFileNm.Text, FileMode.Open, FileAccess.Read);

                byte[] butfLabelData = new byte[str.Length];
                str.Read(butfLabelData, 0, butfLabelData.Length);
                str.Close();

                string errMsg;
                hPrn = IntPtr.Zero;
                errMsg = string.Empty;
                if (Print.SatoOpen(ref hPrn, cboPrinter.Text, fileName, ref errMsg) == true)
                {
                    errMsg = string.Empty;

                    if (Print.SatoSend(hPrn, butfLabelData, ref errMsg) == false)
                    {
                        MessageBox.Show(errMsg, "ラベル発行", MessageBoxButtons.OK);
                    }
                }
                else
                {
                    MessageBox.Show(errMsg, "ラベル発行", MessageBoxButtons.OK);
                    return;
                }

                errMsg = string.Empty;
                if (Print.SatoClose(hPrn, ref errMsg) == false)
                {
                    MessageBox.Show(errMsg, "ラベル発行", MessageBoxButtons.OK);
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message, "ラベル発行", MessageBoxButtons.OK);
            }

        }

        /// <summary>
        /// Converts each character to its Shift_JIS bytes, maps the two-byte code to JIS, and
        /// appends four hex digits per character. It stops at the first half-width space.
        /// </summary>
        public static string KanjiConv(string strSiftJis)
        {
            string rtn;
            string strChar;
            string strBuff;
            int intFirst;
            int intLast;
            System.Text.Encoding sjis = System.Text.Encoding.GetEncoding("Shift_JIS");

            rtn = string.Empty;

            // 文字列の長さ分ループ
            for (int i = 0; i < strSiftJis.Length; i++)
            {
                // 文字列を1文字取得
                strChar = strSiftJis.Substring(i, 1);

                // 文字をバイト配列に変換
                byte[] sjisBytes = sjis.GetBytes(strChar);

                // バイト配列を16進数の文字列(各2桁)に変換
                strBuff = BitConverter.ToString(sjisBytes);
                // A half-width space encodes to the single byte 0x20, so the conversion ends there
                // and the rest of the string is ignored.
                if (strBuff == "20")
                    break;

                // JIS変換
                intFirst = sjisBytes[0];
                // Reading the second byte requires each character before the stop point to encode
                // to two Shift_JIS bytes.
                intLast = sjisBytes[1];
                // Worked example: Shift_JIS 0x82A0 gives a first byte of 130, so (130-129)*2+33 =
                // 35. The second byte 160 drops to 159, which is at least 0x9E, so the first byte
                // becomes 36 and the second becomes 34. The appended text is "2422".
                if (intFirst >= 0xE0)
                    intFirst = intFirst - 64;
                intFirst = (intFirst - 129) * 2 + 33;
                if (intLast > 127)
                    intLast = intLast - 1;
                if (intLast >= 0x9E)
                {
                    intFirst = intFirst + 1;
                    intLast = intLast - 125;
                }
                else
                {
                    intLast = intLast - 31;
                }

                // 文字列に変換
                rtn = rtn + BitConverter.ToString(BitConverter.GetBytes(intFirst)).Substring(0, 2);
                // BitConverter writes an int's low byte first on little-endian machines, so the
                // first two hex digits are the low byte of each computed value.
                rtn = rtn + BitConverter.ToString(BitConverter.GetBytes(intLast)).Substring(0, 2);
            }
            return rtn;
        }

        /// <summary>
        /// Checking rdoSource also unchecks rdoFile, and that fires this handler too. So this
        /// single handler keeps the file box and the browse button enabled only in file mode.
        /// </summary>
        private void rdoFile_CheckedChanged(object sender, EventArgs e)
        {
            if (rdoFile.Checked == true)
            {
                txtFileNm.Enabled = true;
                cmdReference.Enabled = true;
            }
            else
            {
                txtFileNm.Enabled = false;
                cmdReference.Enabled = false;
            }
        }
    }
}
