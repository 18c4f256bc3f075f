/*
 * Runs the auto-updater, the web-service invoker, feedback, error reporting and file transfer
 * against the repository's stubs/updater-ws Python server. Each test starts its own server on a
 * free loopback port, with a temp folder of files to serve and a separate folder where the server
 * records data. The constructor seeds the served files, starts the server, waits until its port
 * accepts connections and points the shared UpdateHelper web service at it. Dispose stops the
 * server before the base class closes fence windows. Tests that hook UpdateHelper's shared events
 * unhook them afterwards, so later tests do not count these handlers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Fences.WSUpdater;
using PELNEVAN.Infra.AutoUpdate;
using Xunit;

namespace Fences.Tests
{
    /// <summary>
    /// The update service's stand-in (stubs/updater-ws) and an FTP server from Debian's
    /// python3-pyftpdlib, each on a free port of 127.0.0.1 for the test.
    /// </summary>
    public class UpdateTests : TestEnvironment
    {
        /// <summary>
        /// serverFiles is created here because the constructor writes into it. serverData is only a
        /// path; the tests read feedback.log, errors.log and uploads that the server leaves there.
        /// </summary>
        private readonly string serverFiles = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private readonly string serverData = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// The port is picked in a field initializer, so it is known before the constructor passes
        /// it to the server and to ServiceUrl.
        /// </summary>
        private readonly int port = FreePort();
        private readonly Process server;

        public UpdateTests()
        {
            // Sixteen random bytes give the served Fences.dll a hash that differs from the copy in
            // the data folder, so the first update check sees it as changed.
            File.WriteAllBytes(Path.Combine(serverFiles, "Fences.dll"), Guid.NewGuid().ToByteArray());
            File.WriteAllText(Path.Combine(serverFiles, "a.txt"), "new a");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(serverFiles, "sub")).FullName, "b.txt"), "new b");
            server = Start("python3", string.Format("{0} --port {1} --files {2} --data {3}",
                Path.Combine(RepositoryRoot(), "stubs", "updater-ws", "server.py"), port, serverFiles, serverData), port);
            // UpdateHelper.Inst is shared by every test, so its service Url has to be set again to
            // this test's port.
            UpdateHelper.Inst.WS.Url = ServiceUrl("UpdaterWS.asmx");
        }

        public override void Dispose()
        {
            // One test kills the server itself, so Kill is only called on a server that is still
            // running.
            if (!server.HasExited) server.Kill();
            base.Dispose();
        }

        private string ServiceUrl(string name)
        {
            return "http://127.0.0.1:" + port + "/Services/" + name;
        }

        private static int FreePort()
        {
            // Port 0 lets the operating system choose an unused port. The port is read back, and
            // the listener is stopped so the server can bind to it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string RepositoryRoot()
        {
            // Walks up from the test binaries to the first folder that contains stubs, taken as
            // the repository root.
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
            return dir.FullName;
        }

        private static Process Start(string program, string arguments, int port)
        {
            Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false });
            // Returns only after a TCP connect to the port succeeds, polled for up to 10 seconds
            // with the message loop pumped. Otherwise the assert fails the test.
            Assert.True(WaitFor(() =>
            {
                try { using (new TcpClient("127.0.0.1", port)) return true; }
                catch (SocketException) { return false; }
            }, 10000));
            return process;
        }

        private static string Md5(string path)
        {
            return PELNEVAN.Infra.DTHasher.GetFileMD5Hash(path);
        }

        /// <summary>
        /// The first CheckForUpdate fetches each served file whose hash differs from the local one.
        /// It writes them into the data folder, with sub/b.txt in a new sub folder, and raises
        /// RestartRequest once. The folder check shows that no other work folder is left behind.
        /// The second check finds nothing changed, so it raises UpToDate and no second restart.
        /// </summary>
        [Fact]
        public void ChangedFilesAreDownloadedCheckedAndReplacedThenARestartIsAsked()
        {
            // Local content differs from the served "new a", so a.txt counts as changed.
            File.WriteAllText(DataFile("a.txt"), "old a");
            int restarts = 0, upToDate = 0;
            EventHandler<UpdateEventArgs> onRestart = (s, e) => restarts++;
            EventHandler<UpdateEventArgs> onUpToDate = (s, e) => upToDate++;
            UpdateHelper.Inst.RestartRequest += onRestart;
            UpdateHelper.Inst.UpToDate += onUpToDate;
            try
            {
                UpdateHelper.Inst.CheckForUpdate(false);

                Assert.Equal(1, restarts);
                Assert.Equal(Md5(Path.Combine(serverFiles, "Fences.dll")), Md5(DataFile("Fences.dll")));
                Assert.Equal("new a", File.ReadAllText(DataFile("a.txt")));
                Assert.Equal("new b", File.ReadAllText(Path.Combine(Utils.GetDataFolder(), "sub", "b.txt")));
                Assert.Equal(new[] { "sub" }, Directory.GetDirectories(Utils.GetDataFolder()).Select(Path.GetFileName));

                UpdateHelper.Inst.CheckForUpdate(false);
                Assert.Equal(1, restarts);
                Assert.Equal(1, upToDate);
            }
            finally
            {
                UpdateHelper.Inst.RestartRequest -= onRestart;
                UpdateHelper.Inst.UpToDate -= onUpToDate;
            }
        }

        [Fact]
        public void AFileWhoseHashDoesNotMatchFailsTheUpdateAndNoServerIsAnError()
        {
            File.WriteAllText(DataFile("a.txt"), "old a");
            // The expected hash cannot match the served a.txt, so DoUpdate must return -1 with
            // "Hash mismatch". The old file must stay and no subfolder may be left.
            VersionInfo info = new VersionInfo()
            {
                SourceURL = ServiceUrl("Download.ashx"),
                Files = new[] { new VersionFileInfo() { Id = 1, Name = "a.txt", Hash = "0123456789abcdef0123456789abcdef" } }
            };
            string message;
            Assert.Equal(-1, new Updater(Utils.GetDataFolder(), Utils.GetMainFilePath(), "id", false).DoUpdate(info, out message));
            Assert.Contains("Hash mismatch", message);
            Assert.Equal("old a", File.ReadAllText(DataFile("a.txt")));
            Assert.Empty(Directory.GetDirectories(Utils.GetDataFolder()));

            server.Kill();
            // Waiting for exit makes sure nothing is listening any more when CheckForUpdate runs.
            server.WaitForExit();
            bool restarted = false, failed = false;
            EventHandler<UpdateEventArgs> onRestart = (s, e) => restarted = true;
            UpdateErrorHandler onError = (s, m, u) => failed = true;
            UpdateHelper.Inst.RestartRequest += onRestart;
            UpdateHelper.Inst.UpdateError += onError;
            UpdateHelper.Inst.CheckForUpdate(false);
            UpdateHelper.Inst.RestartRequest -= onRestart;
            UpdateHelper.Inst.UpdateError -= onError;
            Assert.False(restarted);
            Assert.True(failed);
            // Even though the check failed, no update may be left marked as in progress.
            Assert.False(UpdateHelper.Inst.UpdateInProgress);
            Assert.Equal("old a", File.ReadAllText(DataFile("a.txt")));
        }

        [Fact]
        public void AStartAfterAnUpdateWaitsForTheOldProcessToEnd()
        {
            // A real process that lives for about a second. WaitForUpdatedProcess gets its id in
            // the -update -pid= form and must not return until it has exited; an elapsed time over
            // 500 ms confirms this.
            Process old = Process.Start(new ProcessStartInfo("sleep", "1") { UseShellExecute = false });
            Stopwatch watch = Stopwatch.StartNew();

            Program.WaitForUpdatedProcess(new[] { "-update", "-pid=" + old.Id });

            Assert.True(old.HasExited);
            Assert.True(watch.ElapsedMilliseconds > 500);
        }

        /// <summary>
        /// Replaces the web call with Reply, passing the 1-based attempt number so a test can
        /// answer each attempt differently.
        /// </summary>
        private class CountingInvoker : WSInvoker<WSResultOfBoolean>
        {
            public Func<int, WSResultOfBoolean> Reply;
            public int Calls;

            protected override WSResultOfBoolean InvokeMethod()
            {
                return Reply(++Calls);
            }
        }

        /// <summary>
        /// ErrorCode 5 on both attempts makes Invoke try twice, raise SessionExpired once and leave
        /// Result null. An IOException on attempt 1 only means the retry's result is kept and no
        /// expiry is added. A real FeedbackInvoker whose call cannot be served also ends in one
        /// SessionExpired and a null Result.
        /// </summary>
        [Fact]
        public void CallsAreRetriedOnceAndAnEndedSessionOrRefusedCallExpires()
        {
            int expired = 0;
            CountingInvoker ended = new CountingInvoker() { Reply = n => new WSResultOfBoolean() { ErrorCode = 5 } };
            ended.SessionExpired += delegate { expired++; };
            ended.Invoke();
            Assert.Equal(2, ended.Calls);
            Assert.Equal(1, expired);
            Assert.Null(ended.Result);

            CountingInvoker flaky = new CountingInvoker() { Reply = n => { if (n == 1) throw new IOException(); return new WSResultOfBoolean() { Data = true }; } };
            flaky.SessionExpired += delegate { expired++; };
            flaky.Invoke();
            Assert.Equal(2, flaky.Calls);
            Assert.True(flaky.Result.Data);
            Assert.Equal(1, expired);

            // Points the shared service at a page the server does not serve, ahead of the
            // FeedbackInvoker call below.
            UpdateHelper.Inst.WS.Url = ServiceUrl("Missing.asmx");
            FeedbackInvoker refused = new FeedbackInvoker(new FeedBackInfo());
            refused.SessionExpired += delegate { expired++; };
            refused.Invoke();
            Assert.Equal(2, expired);
            Assert.Null(refused.Result);
        }

        [Fact]
        public void FeedbackIsSentWithTheEnvironmentAndRecordedOrPutOff()
        {
            // The server appends each received rank, comment and email to feedback.log, which the
            // assert reads back.
            Assert.True(new FeedBackSender(4, "nice", "me@example.org").Send());
            Assert.Contains("rank=4 comment=nice email=me@example.org", File.ReadAllText(Path.Combine(serverData, "feedback.log")));

            // Registered before AskForFeedback because the dialog is modal. The timer fires inside
            // the dialog's message loop, and setting DialogResult closes it.
            WhenShown<FeedbackForm>(form => form.DialogResult = DialogResult.Cancel);
            Program.AskForFeedback();
            Assert.False(RegistryUtils.GotFeedback());
            // Cancel records no feedback and puts the next ask two days off, checked within a
            // one-minute window.
            Assert.InRange(RegistryUtils.GetNextFeedBack(), DateTime.Now.AddDays(2).AddMinutes(-1), DateTime.Now.AddDays(2));

            WhenShown<FeedbackForm>(form =>
            {
                form.Controls.OfType<TextBox>().First().Text = "from the dialog";
                form.DialogResult = DialogResult.OK;
            });
            Program.AskForFeedback();
            Assert.True(RegistryUtils.GotFeedback());
            // OK marks feedback as given and pushes the next ask to DateTime.MaxValue. The sent
            // entry carries the typed comment with rank 5.
            Assert.Equal(DateTime.MaxValue, RegistryUtils.GetNextFeedBack());
            Assert.Contains("rank=5 comment=from the dialog", File.ReadAllText(Path.Combine(serverData, "feedback.log")));
        }

        [Fact]
        public void LoggedErrorsReachTheServicesErrorLog()
        {
            string message = "failure " + Guid.NewGuid();

            // The Guid makes the message unique to this run. The local Errors.log is checked at
            // once, but the server's errors.log is polled for up to 10 seconds.
            Common.AddToErrorLog(message);

            Assert.Contains(message, File.ReadAllText(DataFile("Errors.log")));
            string log = Path.Combine(serverData, "errors.log");
            Assert.True(WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains(message), 10000));
        }

        [Fact]
        public void FilesGoUpAndDownOverHttpAndFtp()
        {
            string local = Path.Combine(Desktop, "download.dll");
            Assert.True(PELNEVAN.Infra.IO.File.DownloadFileHttp(ServiceUrl("Download.ashx") + "?Id=1", local));
            Assert.Equal(Md5(Path.Combine(serverFiles, "Fences.dll")), Md5(local));

            PELNEVAN.Infra.IO.File.UploadFileHttp(local, "http://127.0.0.1:" + port + "/put/up.dll");
            Assert.Equal(Md5(local), Md5(Path.Combine(serverData, "uploads", "put", "up.dll")));
            // Opening with FileShare.None throws if the download or upload left a handle on the
            // file.
            using (File.Open(local, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }

            string ftpRoot = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            int ftpPort = FreePort();
            // pyftpdlib is started with write permission (-w), ftpRoot as its folder and a test
            // login.
            Process ftp = Start("/usr/bin/python3", string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d {1} -u user -P secret", ftpPort, ftpRoot), ftpPort);
            try
            {
                string url = "ftp://127.0.0.1:" + ftpPort;
                Assert.False(PELNEVAN.Infra.IO.File.DirectoryExistsFTP(url + "/a", "user", "secret"));
                // MakeDirectoryFTP returns the server's status: PathnameCreated on success, and
                // Undefined (seen below) when the password is wrong.
                Assert.Equal(FtpStatusCode.PathnameCreated, PELNEVAN.Infra.IO.File.MakeDirectoryFTP(url + "/a", "user", "secret"));
                Assert.True(PELNEVAN.Infra.IO.File.DirectoryExistsFTP(url + "/a", "user", "secret"));

                // The target a/b does not exist yet; the hash check shows that the upload created
                // b under a.
                PELNEVAN.Infra.IO.File.UploadFileFTP(url, "a/b", "up.dll", local, "user", "secret");
                Assert.Equal(Md5(local), Md5(Path.Combine(ftpRoot, "a", "b", "up.dll")));
                Assert.Equal(FtpStatusCode.Undefined, PELNEVAN.Infra.IO.File.MakeDirectoryFTP(url + "/x", "user", "wrong"));
            }
            finally
            {
                ftp.Kill();
            }
        }
    }
}
