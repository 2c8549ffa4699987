using System;
using System.Windows.Forms;
using GarsaLix;
using QuasaVia;

namespace MapAuthor
{
    static class Program
    {
        /// <summary>
        /// Works in the application folder that MapAuthLoader starts MapAuthor.exe from: its log,
        /// its database and the first-run fix-up of the sample paths, then the main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            string appPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\mapauthor\\";
            GARLERALogger.ErrorLogFileName = appPath + "mapauthor.log";
            DBConnection conn = new DBConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"" + appPath + "mapauthor.mdb\";Mode=Share Deny None;", "");
            if (!conn.Connect())
                return;
            new NewInstallationHandler(conn, appPath);
            Application.Run(new FormMain(new MAuthController(conn, appPath)));
        }
    }
}
