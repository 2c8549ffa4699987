/*
 * Runs the MapAuthor loader form against a local update server started per test, with web requests
 * routed to it as a proxy. The constructor builds a fresh application folder with version 1.0,
 * placeholder libraries, and a small compiled program saved as MapAuthor.exe. Serve publishes a
 * version page and new files, and RunLoader shows the form and answers its dialogs. Started waits
 * for the compiled program to report the folder it ran from.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using MapAuthLoader;
using Xunit;

namespace MapAuthor.Tests
{
    // The loader's own form against the update-server stand-in (stubs/UpdateServer), reached as a proxy.
    public class MapAuthLoaderTests : IDisposable
    {
        /// <summary>
        /// The libraries the loader is expected to replace along with MapAuthor.exe.
        /// </summary>
        static readonly string[] Libraries = { "valneza.dll", "gsControl.dll", "GarsaLix.dll", "QuasaVia.dll" };
        readonly string app;
        /// <summary>
        /// The current test's server process, killed in Dispose.
        /// </summary>
        Process server;

        public MapAuthLoaderTests()
        {
            string config = TestSupport.NewFolder();
            // Pointing XDG_CONFIG_HOME at a new folder gives each test its own mapauthor folder,
            // where the loader is expected to keep its files.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            app = config + "mapauthor" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(app);
            // The installed version is 1.0, on one line.
            File.WriteAllText(app + "mauthversion.txt", "1.0\n");
            foreach (string f in Libraries) File.WriteAllText(app + f, "old " + f);
            WriteStarter(app + "MapAuthor.exe");
        }

        public void Dispose()
        {
            if (server != null) server.Kill();
        }

        // A program standing for MapAuthor.exe: like it, it looks for its files in the folder it runs
        // from, and it writes that folder into MapAuthor.exe.started there.
        static void WriteStarter(string file)
        {
            CompilerResults built = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = file },
                "class Starter { static void Main() { string d = System.AppDomain.CurrentDomain.BaseDirectory;"
                + " System.IO.File.WriteAllText(d + \"MapAuthor.exe.started\", d); } }");
            // A compile error would leave nothing to launch, so it fails the test here.
            Assert.Empty(built.Errors);
        }

        void Serve(string version)
        {
            string folder = TestSupport.NewFolder();
            File.WriteAllText(folder + "maversion.html", version);
            File.WriteAllText(folder + "MapAuthor.exe", "new MapAuthor.exe");
            foreach (string f in Libraries) File.WriteAllText(folder + f, "new " + f);
            // Port 0 leaves the choice of port to the server, which prints it on its first output
            // line.
            ProcessStartInfo psi = new ProcessStartInfo("python3", "\"" + Path.Combine(TestSupport.RepoRoot, "stubs", "UpdateServer", "update_server.py") + "\" \"" + folder + "\" 0");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            server = Process.Start(psi);
            // The port is the text after the first ':' of that line.
            string port = server.StandardOutput.ReadLine().Split(':')[1];
            // With this default proxy, the loader's requests reach this server whatever host they
            // name.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port + "/");
        }

        string RunLoader(DialogResult answer)
        {
            // Runs the form's message loop until it ends; CloseModals answers each dialog with
            // answer and returns the dialogs' text.
            return TestSupport.CloseModals(() => Application.Run(new FormMALMain()), answer);
        }

        bool Started()
        {
            // Waits up to 100 × 50 ms = 5 s for the launched program to write its marker.
            for (int i = 0; i < 100 && !File.Exists(app + "MapAuthor.exe.started"); i++) Thread.Sleep(50);
            // The marker must hold exactly the app folder, showing the program ran from there.
            return File.Exists(app + "MapAuthor.exe.started") && File.ReadAllText(app + "MapAuthor.exe.started") == app;
        }

        [Fact]
        public void NewerVersionIsDownloadedWhenTheUserAgrees()
        {
            Serve("2.0");
            string boxes = RunLoader(DialogResult.Yes);
            // The user is first asked about the newer version, then told of success.
            Assert.StartsWith("Newer version\nSuccess!\n", boxes);
            Assert.Equal("new MapAuthor.exe", File.ReadAllText(app + "MapAuthor.exe"));
            foreach (string f in Libraries) Assert.Equal("new " + f, File.ReadAllText(app + f));
            // The local version file is rewritten with the served version.
            Assert.Equal("2.0", File.ReadAllLines(app + "mauthversion.txt")[0]);
        }

        /// <summary>
        /// A trailing newline on the served page must not make the same version look newer.
        /// </summary>
        [Theory]
        [InlineData("1.0")]
        [InlineData("1.0\n")]
        public void SameVersionDownloadsNothingAndStartsMapAuthor(string page)
        {
            Serve(page);
            Assert.Equal("", RunLoader(DialogResult.Yes));
            Assert.Equal("old GarsaLix.dll", File.ReadAllText(app + "GarsaLix.dll"));
            // No file whose name ends in '_' may be left in the folder.
            Assert.Empty(Directory.GetFiles(app, "*_"));
            Assert.True(Started());
        }

        [Fact]
        public void WithoutServerMapAuthorIsStarted()
        {
            // Binding to port 0 and stopping at once yields a loopback port with nothing
            // listening.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port + "/");
            Assert.Equal("", RunLoader(DialogResult.Yes));
            Assert.True(Started());
            // Without a server, the old files stay in place.
            Assert.Equal("old valneza.dll", File.ReadAllText(app + "valneza.dll"));
        }
    }
}
