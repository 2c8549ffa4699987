/*
 * A startup splash form that updates MapAuthor if needed and then launches it. Load centres the
 * form and starts the timer, and the timer's first tick does the work. It reads a version string
 * from a web page and compares it with the first line of mauthversion.txt in the mapauthor folder
 * under ApplicationData. If they differ and the user agrees, five files are downloaded to staging
 * names ending in "_" and then copied over the installed files. The version file is then
 * rewritten. MapAuthor.exe is started whatever happened, and the form closes.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Diagnostics;
using System.IO;
using GarsaLix;

namespace MapAuthLoader
{
    public partial class FormMALMain : Form
    {

        /// <summary>
        /// Counts bytes across all downloadFile calls in one update, so the progress bar covers the
        /// five files together; lastPercent is the whole percent last shown.
        /// </summary>
        private int totalBytes = 0;
        private int lastPercent = 0;
        /// <summary>
        /// Set by readVersion to the local version and by checkVersion to the remote one when they
        /// differ; writeLatestVersion saves whatever it holds.
        /// </summary>
        private String newVersion = "";

        public FormMALMain()
        {
            InitializeComponent();
        }

        private void FormMALMain_Load(object sender, EventArgs e)
        {
            // Centres the form on the display that contains point (0,0), then centres each control
            // horizontally within the form.
            this.Left = (Screen.GetBounds(new Point(0, 0)).Width - this.Width) / 2;
            this.Top = (Screen.GetBounds(new Point(0, 0)).Height - this.Height) / 2;
            labCaption.Left = (this.Width - labCaption.Width) / 2;
            pictureBox1.Left = (this.Width - pictureBox1.Width) / 2;
            progressBar1.Left = (this.Width - progressBar1.Width) / 2;

            // The version check and launch run on the timer's first tick, after Load has returned,
            // not inside Load.
            timer1.Enabled = true;
        }

        /// <summary>
        /// Ends with a separator so a file name can be appended directly, for example
        /// &lt;ApplicationData&gt;\mapauthor\MapAuthor.exe.
        /// </summary>
        public String ApplicationPath
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                sb.Append(Path.DirectorySeparatorChar + "mapauthor" + Path.DirectorySeparatorChar);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Returns the first line of the local version file, or "" if the file is missing or
        /// reading throws.
        /// </summary>
        private string readVersion()
        {
            try
            {
                StringBuilder sb = new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                sb.Append("\\mapauthor\\mauthversion.txt");
                if (!File.Exists(sb.ToString()))
                {
                    return "";
                }
                TextReader tr = new StreamReader(sb.ToString());
                // ReadLine gives null for an empty file, and a StringBuilder built from null is
                // empty, so an empty file also yields "".
                sb = new StringBuilder(tr.ReadLine());
                tr.Close();
                this.newVersion = sb.ToString();
                return sb.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }

        private Boolean checkVersion()
        {
            HttpWebRequest request;
            HttpWebResponse response = null;
            Stream stream;
            StringBuilder sb;
            byte[] byteBuffer;
            int byteCounter;

            try
            {
                request = (HttpWebRequest)WebRequest.Create("http://downloads.example/maversion.html");
                response = (HttpWebResponse)request.GetResponse();
                stream = response.GetResponseStream();

                sb = new StringBuilder();
                byteBuffer = new byte[8192];
                byteCounter = 0;
                // Reads the whole response in 8 KB chunks, decoding each as ASCII, until Read
                // returns 0.
                do
                {
                    byteCounter = stream.Read(byteBuffer, 0, byteBuffer.Length);
                    if (byteCounter != 0)
                    {
                        sb.Append(Encoding.ASCII.GetString(byteBuffer, 0, byteCounter));
                    }
                } while (byteCounter > 0);
                response.Close();

                String remoteVersion = sb.ToString().Trim();
                // Any difference counts as an update, not only a higher version; with no local
                // file, any non-empty remote string triggers one.
                if (remoteVersion.CompareTo(this.readVersion()) != 0)
                {
                    this.newVersion = remoteVersion;
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                // Any network or read failure returns false, so the loader simply launches the
                // installed version.
                if (response != null) response.Close();
                return false;
            }
        }

        private void downloadUpdate()
        {
            StringBuilder sb = new StringBuilder("MapAuthor has detected that there is a newer version available on our web site.");
            sb.Append("\n\nDo you want to allow MapAuthor to download the newer version? (Total size approximately 2MB). \n\nIt is highly recommended that you do so.\n\n");
            sb.Append("If you choose not to load the update, the current version of MapAuthor will now be loaded.");
            if (MessageBox.Show(sb.ToString(), "Newer version", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                this.progressBar1.Visible = true;
                this.Text = "Downloading latest version...";
                this.Refresh();
                // All five files must download before any installed file is replaced; && stops at
                // the first failure, leaving the installed files untouched.
                if (this.downloadFile("MapAuthor.exe") && this.downloadFile("valneza.dll") && this.downloadFile("gsControl.dll") && this.downloadFile("GarsaLix.dll") && this.downloadFile("QuasaVia.dll"))
                {
                    // If a copy fails partway, earlier files are already replaced but the version
                    // file is not rewritten, so the next start offers the update again.
                    if (this.updateFile("MapAuthor.exe") && this.updateFile("valneza.dll") && this.updateFile("GarsaLix.dll") && this.updateFile("QuasaVia.dll") && this.updateFile("gsControl.dll"))
                    {
                        this.writeLatestVersion();
                        MessageBox.Show("Software successfully updated.", "Success!", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the version file with newVersion; a failure is shown to the user rather than
        /// thrown.
        /// </summary>
        private void writeLatestVersion()
        {
            StringBuilder sb;
            sb = new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            sb.Append("\\mapauthor\\mauthversion.txt");
            TextWriter tw;
            try
            {
                tw = new StreamWriter(sb.ToString());
                tw.WriteLine(this.newVersion);
                tw.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Replaces an installed file with its staged copy; the staged file stays in place because
        /// it is copied, not moved.
        /// </summary>
        private Boolean updateFile(String file)
        {
            try
            {
                StringBuilder sb;
                String newFile;
                sb = new StringBuilder(this.ApplicationPath);
                sb.Append(file);
                if (File.Exists(sb.ToString()))
                {
                    File.Delete(sb.ToString());
                }
                newFile = sb.ToString();
                // The staging name swaps the last character for "_": "MapAuthor.exe" becomes
                // "MapAuthor.ex_" and "valneza.dll" becomes "valneza.dl_".
                newFile = newFile.Substring(0, newFile.Length - 1) + "_";
                File.Copy(newFile, sb.ToString());
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }

        }

        private Boolean downloadFile(String remotefile)
        {
            HttpWebRequest request;
            HttpWebResponse response = null;
            Stream stream;
            byte[] byteBuffer;
            int byteCounter;
            FileStream fs = null;
            StringBuilder sbUrl = new StringBuilder("http://downloads.example/");
            sbUrl.Append(remotefile);

            StringBuilder sb = new StringBuilder(this.ApplicationPath);
            // Uses the same "_" staging name that updateFile copies from.
            sb.Append(remotefile.Substring(0, remotefile.Length - 1) + "_");

            try
            {
                request = (HttpWebRequest)WebRequest.Create(sbUrl.ToString());

                response = (HttpWebResponse)request.GetResponse();
                stream = response.GetResponseStream();

                // FileMode.Create truncates any staged file left from an earlier run.
                fs = new FileStream(sb.ToString(), FileMode.Create);

                byteBuffer = new byte[8192];
                byteCounter = 0;
                do
                {
                    byteCounter = stream.Read(byteBuffer, 0, byteBuffer.Length);
                    if (byteCounter != 0)
                    {
                        fs.Write(byteBuffer, 0, byteCounter);

                        this.totalBytes += byteCounter;
                        // Progress is measured against a fixed 1,200,000-byte total: after 600,000
                        // bytes in all, percentage is 50.
                        int percentage = (int)((this.totalBytes / 1200000.0) * 100);
                        if (this.lastPercent != percentage)
                        {
                            this.lastPercent = percentage;
                            // The bar advances one step each time the whole percent changes; the
                            // designer leaves Maximum at its default.
                            this.progressBar1.Increment(1);
                            this.progressBar1.Refresh();
                        }
                    }
                } while (byteCounter > 0);
                fs.Close();
                response.Close();
                return true;
            }
            catch (Exception e)
            {
                if (fs != null) fs.Close();
                if (response != null) response.Close();
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabling the timer first keeps this handler from running again while the check,
                // dialogs and downloads are in progress.
                this.timer1.Enabled = false;
                this.Cursor = Cursors.WaitCursor;
                if (this.checkVersion())
                {
                    this.downloadUpdate();
                }
                // Launch application
                Process.Start(this.ApplicationPath + "MapAuthor.exe");
            }
            catch (Exception ex)
            {
                // Errors, including a failed launch, are only logged.
                GARLERALogger.LogError("MapAuthLoader.timer1_tick", ex, "");
            }
            // The loader always closes, whether or not MapAuthor started.
            this.Close();
        }
    }
}
