using System;
using System.Drawing;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Drawing.Text;
using Microsoft.Win32;

namespace Garlanix.Download_Wizard
{
    public class WebDownloadForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label bytesDownloadedTextBox;
        private System.Windows.Forms.Label totalBytesTextBox;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label tbProduct;
        private System.Windows.Forms.Label tbVersion;
		private System.Threading.Thread m_Thread;
		private System.Windows.Forms.Label label_Download_Complete;
		private System.Windows.Forms.Button pbCancel;
		private System.Windows.Forms.Button pbDownload;
		private System.Windows.Forms.Button pbStart_Setup;

		private System.Windows.Forms.LinkLabel linkLabel_Garlanix;

        private System.ComponentModel.Container components = null;

		private string m_URL = "";
		private string m_LocalFile = "";
		bool bDownload_Complete = false;

        public WebDownloadForm()
        {
            InitializeComponent();
			label_Download_Complete.Text="";

			pbDownload.Enabled = true;
			pbDownload.ForeColor = Color.White;
			pbDownload.BackColor = Color.Blue;

			pbStart_Setup.Enabled = false;
			pbStart_Setup.ForeColor = Color.LightGray;
			pbStart_Setup.BackColor = Color.White;

			string[] commandLineArgs = Environment.GetCommandLineArgs();
			m_URL =  @"http://www.vendor-site.example/downloads/SciWriter/SciWriter.exe";

			// Argument 0 is the program itself; 1 is the URL, 2 the product label, 3 the version
			// label.
			if (commandLineArgs.Length > 1)
			{
				m_URL =  commandLineArgs[1];
			}

			if (commandLineArgs.Length > 2)
			{
				tbProduct.Text =  commandLineArgs[2];
			}

			if (commandLineArgs.Length > 3)
			{
				tbVersion.Text =  commandLineArgs[3];
			}
			// The file name is taken from the URL: a URL ending in SciWriter.exe is saved as
			// SciWriter.exe in the internet cache folder.
			m_LocalFile = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache)
				+ @"\" + Path.GetFileName(m_URL);



			bytesDownloadedTextBox.Text = "";
            totalBytesTextBox.Text = "";
            progressBar.Minimum = 0;
            progressBar.Maximum = 0;
            progressBar.Value = 0;
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
	            if (components != null)
	            {
		            components.Dispose();
	            }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(WebDownloadForm));
			this.tbProduct = new System.Windows.Forms.Label();
			this.totalBytesTextBox = new System.Windows.Forms.Label();
			this.bytesDownloadedTextBox = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.pbCancel = new System.Windows.Forms.Button();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.tbVersion = new System.Windows.Forms.Label();
			this.label_Download_Complete = new System.Windows.Forms.Label();
			this.pbDownload = new System.Windows.Forms.Button();
			this.pbStart_Setup = new System.Windows.Forms.Button();
			this.linkLabel_Garlanix = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// tbProduct
			// 
			this.tbProduct.Font = new System.Drawing.Font("Verdana", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tbProduct.ForeColor = System.Drawing.Color.Black;
			this.tbProduct.Location = new System.Drawing.Point(120, 176);
			this.tbProduct.Name = "tbProduct";
			this.tbProduct.Size = new System.Drawing.Size(57, 13);
			this.tbProduct.TabIndex = 5;
			this.tbProduct.Text = "SciWriter";
			this.tbProduct.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// totalBytesTextBox
			// 
			this.totalBytesTextBox.BackColor = System.Drawing.Color.White;
			this.totalBytesTextBox.Font = new System.Drawing.Font("Verdana", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.totalBytesTextBox.ForeColor = System.Drawing.Color.Black;
			this.totalBytesTextBox.Location = new System.Drawing.Point(386, 210);
			this.totalBytesTextBox.Name = "totalBytesTextBox";
			this.totalBytesTextBox.Size = new System.Drawing.Size(110, 13);
			this.totalBytesTextBox.TabIndex = 8;
			this.totalBytesTextBox.Text = "2000000 [Bytes]";
			this.totalBytesTextBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// bytesDownloadedTextBox
			// 
			this.bytesDownloadedTextBox.BackColor = System.Drawing.Color.White;
			this.bytesDownloadedTextBox.Font = new System.Drawing.Font("Verdana", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.bytesDownloadedTextBox.ForeColor = System.Drawing.Color.Black;
			this.bytesDownloadedTextBox.Location = new System.Drawing.Point(170, 210);
			this.bytesDownloadedTextBox.Name = "bytesDownloadedTextBox";
			this.bytesDownloadedTextBox.Size = new System.Drawing.Size(210, 13);
			this.bytesDownloadedTextBox.TabIndex = 7;
			this.bytesDownloadedTextBox.Text = "[Bytes] /";
			this.bytesDownloadedTextBox.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(162, 228);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(335, 12);
			this.progressBar.Step = 1;
			this.progressBar.TabIndex = 0;
			// 
			// pbCancel
			// 
			this.pbCancel.BackColor = System.Drawing.Color.White;
			this.pbCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.pbCancel.Font = new System.Drawing.Font("Verdana", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.pbCancel.ForeColor = System.Drawing.Color.Black;
			this.pbCancel.Location = new System.Drawing.Point(468, 396);
			this.pbCancel.Name = "pbCancel";
			this.pbCancel.Size = new System.Drawing.Size(94, 18);
			this.pbCancel.TabIndex = 3;
			this.pbCancel.Text = "Cancel";
			this.pbCancel.Click += new System.EventHandler(this.pbCancel_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.Color.White;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(772, 488);
			this.pictureBox1.TabIndex = 4;
			this.pictureBox1.TabStop = false;
			// 
			// tbVersion
			// 
			this.tbVersion.Font = new System.Drawing.Font("Verdana", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tbVersion.ForeColor = System.Drawing.Color.Black;
			this.tbVersion.Location = new System.Drawing.Point(180, 176);
			this.tbVersion.Name = "tbVersion";
			this.tbVersion.Size = new System.Drawing.Size(69, 13);
			this.tbVersion.TabIndex = 6;
			this.tbVersion.Text = "1.0.9.1";
			this.tbVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label_Download_Complete
			// 
			this.label_Download_Complete.Location = new System.Drawing.Point(188, 309);
			this.label_Download_Complete.Name = "label_Download_Complete";
			this.label_Download_Complete.Size = new System.Drawing.Size(306, 19);
			this.label_Download_Complete.TabIndex = 6;
			this.label_Download_Complete.Text = "Download Complete. Please press the Install button.";
			// 
			// pbDownload
			// 
			this.pbDownload.BackColor = System.Drawing.Color.Blue;
			this.pbDownload.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.pbDownload.ForeColor = System.Drawing.Color.White;
			this.pbDownload.Location = new System.Drawing.Point(288, 396);
			this.pbDownload.Name = "pbDownload";
			this.pbDownload.Size = new System.Drawing.Size(86, 18);
			this.pbDownload.TabIndex = 1;
			this.pbDownload.Text = "Download";
			this.pbDownload.Click += new System.EventHandler(this.pbDownload_Click);
			// 
			// pbStart_Setup
			// 
			this.pbStart_Setup.BackColor = System.Drawing.Color.White;
			this.pbStart_Setup.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.pbStart_Setup.Font = new System.Drawing.Font("Verdana", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.pbStart_Setup.ForeColor = System.Drawing.Color.Gray;
			this.pbStart_Setup.Location = new System.Drawing.Point(378, 396);
			this.pbStart_Setup.Name = "pbStart_Setup";
			this.pbStart_Setup.Size = new System.Drawing.Size(86, 18);
			this.pbStart_Setup.TabIndex = 2;
			this.pbStart_Setup.Text = "Install";
			this.pbStart_Setup.Click += new System.EventHandler(this.pbStart_Setup_Click_1);
			// 
			// linkLabel_Garlanix
			// 
			this.linkLabel_Garlanix.Location = new System.Drawing.Point(6, 368);
			this.linkLabel_Garlanix.Name = "linkLabel_Garlanix";
			this.linkLabel_Garlanix.Size = new System.Drawing.Size(226, 17);
			this.linkLabel_Garlanix.TabIndex = 11;
			this.linkLabel_Garlanix.TabStop = true;
			this.linkLabel_Garlanix.Text = "www.vendor-site.example";
			this.linkLabel_Garlanix.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_Garlanix_LinkClicked);
			// 
			// WebDownloadForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(568, 416);
			this.Controls.Add(this.linkLabel_Garlanix);
			this.Controls.Add(this.pbStart_Setup);
			this.Controls.Add(this.pbDownload);
			this.Controls.Add(this.label_Download_Complete);
			this.Controls.Add(this.tbVersion);
			this.Controls.Add(this.pbCancel);
			this.Controls.Add(this.tbProduct);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.bytesDownloadedTextBox);
			this.Controls.Add(this.totalBytesTextBox);
			this.Controls.Add(this.pictureBox1);
			this.ForeColor = System.Drawing.Color.Blue;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "WebDownloadForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SciWriter Update";
			this.ResumeLayout(false);

        }
        #endregion

        [STAThread]
        static void Main() 
        {
            Application.Run(new WebDownloadForm());
        }

        void DownloadProgressCallback(int bytesSoFar, int totalBytes)
        {
            try 
			{
                bytesDownloadedTextBox.Text = bytesSoFar.ToString("#,##0") + " [Bytes] / ";
                // A total of -1 means the size is unknown: the bar is hidden instead of scaled.
                if(totalBytes != -1)
				{
                    // Maximum must be set before Value, or Value can exceed the old range and
                    // throw; the catch below would then hide the failure.
                    progressBar.Minimum = 0;
                    progressBar.Maximum = totalBytes;
                    progressBar.Value = bytesSoFar;
                    totalBytesTextBox.Text = totalBytes.ToString("#,##0") + " [Bytes]";
                }
                else
				{
                    progressBar.Visible = false;
                    totalBytesTextBox.Text = "";
                }
            }
            catch{}
        }

        void DownloadCompleteCallback(byte[] dataDownloaded)
        {
            try
			{
                // A hidden bar means the total size was unknown, so on completion it is shown full
                // and the downloaded count stands in as the total.
                if(!progressBar.Visible)
				{
                    progressBar.Visible = true;
                    progressBar.Minimum = 0;
                    // Maximum is assigned before Value, so Value 1 stays in range; a Value above
                    // Maximum throws.
                    progressBar.Value = progressBar.Maximum = 1;
                    totalBytesTextBox.Text = bytesDownloadedTextBox.Text;
                }

                // FileMode.Create overwrites a file left from an earlier download.
                using (BinaryWriter writer = new BinaryWriter(new FileStream(m_LocalFile, FileMode.Create)))
                    writer.Write(dataDownloaded);

				// From here on, Enter installs instead of downloading.
				bDownload_Complete = true;
				label_Download_Complete.Text = "Download Complete. Please press the Install button.";

				pbDownload.Enabled = false;
				pbDownload.ForeColor = Color.LightGray;
				pbDownload.BackColor = Color.White;

				pbStart_Setup.Enabled = true;
				pbStart_Setup.ForeColor = Color.White;
				pbStart_Setup.BackColor = Color.Blue;



            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }

        }

		private void pbCancel_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (m_Thread != null)
					m_Thread.Abort();
				System.Environment.Exit (0);
			}
			catch{}
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			try
			{
				if( keyData == Keys.Enter)
					if( !bDownload_Complete )
						Download();
					else
						Install();
				else if( keyData == Keys.Escape)
					this.Close();
				else // Then check if another function processes the key.
					return base.ProcessDialogKey(keyData);
			}
			catch{}

			// Signal that the key has been processed. 
			return true;
		}


		private void pbDownload_Click(object sender, System.EventArgs e)
		{
			Download();
		}

		private void Download()
		{
			try
			{
				// Only one download runs at a time; repeated clicks or Enter presses while it runs
				// are ignored.
				if (m_Thread != null && m_Thread.IsAlive)
					return;
				DownloadThread thread = new DownloadThread();
				thread.DownloadUrl = m_URL;
  
				thread.CompleteCallback += new DownloadCompleteHandler(DownloadCompleteCallback);
				thread.ProgressCallback += new DownloadProgressHandler(DownloadProgressCallback);

				m_Thread = new Thread(new ThreadStart(thread.Download));
				// A background thread does not keep the process alive after the form closes.
				m_Thread.IsBackground = true;
				m_Thread.Start();
			}
			catch{}
		}

		private void Install()
		{
			try
			{
				System.Diagnostics.Process.Start( m_LocalFile );
				// Exit is reached only if Process.Start did not throw.
				System.Environment.Exit (0);
			}
			catch (Exception ex) { MessageBox.Show(ex.Message); }
		}

		private void pbStart_Setup_Click_1(object sender, System.EventArgs e)
		{
			Install();
		}

		private void linkLabel_Garlanix_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start( "http://www.vendor-site.example" ); 
			}
			catch{}
		}
    }
}
