/*
 * Records exceptions in three steps: a semicolon-separated entry is appended to a size-rotated log
 * file, a modal dialog tells the user, and a form-encoded report is posted over HTTP. LogError
 * drives the sequence and reads the static IPAddress, EMail, Version and ErrorLogFileName
 * settings, which callers set beforehand. The file and network steps catch their own exceptions,
 * so a failing write or upload does not propagate to the caller. The ErrorFlag property lets
 * callers check whether an error was logged since their last check.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Net;

namespace GarsaLix
{
    public class GARLERALogger
    {
        /// <summary>
        /// Read-and-clear: returns true if LogError ran since the previous read, then resets the
        /// flag, so a second read straight after returns false.
        /// </summary>
        public static bool ErrorFlag
        {
            get
            {
                bool r = errorFlag;
                errorFlag = false;
                return r;
            }
        }

        public static string ErrorLogFileName = "";
        static bool errorFlag = false;
        public static string IPAddress = "";
        public static string EMail = "";
        public static string Version = "";

        /// <summary>
        /// Byte limit that CreateLog checks before appending; LogError uses a new instance, so its
        /// log always rotates at this default.
        /// </summary>
        public int MaxLogSize = 100000;

        /// <summary>
        /// Builds a form body of URL-encoded fields and POSTs it without reading any response.
        /// Encoding.ASCII turns non-ASCII characters into question marks, and ContentLength must
        /// equal the number of bytes written below. Any failure, including a null argument reaching
        /// URLEncode, is caught and ignored.
        /// </summary>
        private static void sendError(string callproc, string err, string extra)
        {
            try
            {
                StringBuilder data = new StringBuilder("callproc=");
                data.Append(GARLERAUtilities.URLEncode(callproc));
                data.Append("&err=");
                data.Append(GARLERAUtilities.URLEncode(err));
                data.Append("&extra=");
                data.Append(GARLERAUtilities.URLEncode(extra));
                data.Append("&email=");
                data.Append(EMail);
                data.Append("&version=");
                data.Append(GARLERAUtilities.URLEncode(Version));

                byte[] formBytes = Encoding.ASCII.GetBytes(data.ToString());
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://www.errorreports.example/maerror.aspx");
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = formBytes.Length;
                Stream postStream = request.GetRequestStream();
                postStream.Write(formBytes, 0, formBytes.Length);
                postStream.Close();
            }
            catch (Exception)
            {
            }
        }

        public static void LogError(string callmethod, Exception e)
        {
            LogError(callmethod, e, "");
        }

        /// <summary>
        /// The entry has the form method;message;extra;IP;library version; followed by the stack
        /// trace on its own line, and CreateLog puts the date and time in front of it.
        /// </summary>
        public static void LogError(string callmethod, Exception e, string extra)
        {
            StringBuilder s = new StringBuilder(callmethod);
            s.Append(";");
            s.Append(e.Message);
            s.Append(";");
            s.Append(extra);
            s.Append(";");
            s.Append(IPAddress);
            s.Append(";");
            s.Append(GARLERADefs.GARLERALibVersion);
            s.Append(";\n");
            s.Append(e.StackTrace);
            s.Append(";\n");

            // Set before the file write so ErrorFlag reports the error even when the write fails
            // silently.
            errorFlag = true;
            new GARLERALogger().CreateLog(ErrorLogFileName, s.ToString());

            s = new StringBuilder("The following exception occurred: ");
            s.Append(e.Message);
            s.Append("\nin function: ");
            s.Append(callmethod);
            s.Append("\n\nThis problem may have been resolved in the latest version of MapAuthor.");
            s.Append("Please exit MapAuthor and reload it, and when prompted, please allow MapAuthor to download the latest version.");


            // MessageBox.Show is modal, so the upload below starts only after the user dismisses
            // the dialog.
            MessageBox.Show(s.ToString(),
                    "Exception",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

            sendError(callmethod, e.Message, extra);


        }

        /// <summary>
        /// If the existing file is larger than MaxLogSize bytes, it is copied to a name with the
        /// current timestamp appended, then deleted and recreated empty. With the default of
        /// 100000, a 100001-byte file rotates and a 100000-byte one does not. A missing file is
        /// created first, and the file is then reopened for appending. Any IO error is caught and
        /// the entry is lost.
        /// </summary>
        public void CreateLog(string logFile, string entry)
        {
            try
            {
                FileStream logStream;

                if (File.Exists(logFile))
                {
                    logStream = new FileStream(logFile,
                         FileMode.Open,
                         FileAccess.ReadWrite, FileShare.ReadWrite);
                    if (logStream.Length > MaxLogSize)
                    {
                        logStream.Close();
                        StringBuilder b = new StringBuilder(logFile);
                        b.Append(".");
                        b.Append(DateTime.Now.ToString("yyyy.MM.dd.HH.mm.ss"));
                        File.Copy(logFile, b.ToString());
                        File.Delete(logFile);
                        logStream = new FileStream(logFile,
                            FileMode.CreateNew,
                            FileAccess.ReadWrite, FileShare.ReadWrite);
                    }
                    logStream.Close();
                }
                else
                {
                    logStream = new FileStream(logFile,
                         FileMode.CreateNew,
                         FileAccess.ReadWrite, FileShare.ReadWrite);
                    logStream.Close();
                }

                logStream = new FileStream(logFile,
                    FileMode.Append,
                    FileAccess.Write, FileShare.ReadWrite);
                logStream.Seek(0, SeekOrigin.End);
                TextWriter log = new StreamWriter(logStream);
                // Each line starts with date;time; so it follows the same semicolon layout as the
                // entry.
                log.Write(DateTime.Now.ToString("yyyy/MM/dd;HH:mm:ss;"));
                log.WriteLine(entry);
                log.Close();
                logStream.Close();
            }
            catch (Exception)
            {
            }
        }
    }

}
