/*
 * Prepares the shared environment for all GalriZa tests. It adds three test certificates to the
 * user's My store with certmgr and starts GalriZa.exe under Mono with path mapping. It then polls
 * GET / until the server answers. Get and Run are helpers the tests also use. Dispose, also called
 * when startup fails, kills the program if it is still running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Xunit;

namespace GalriZa.Tests
{
    // Puts the test certificates into the user's store with Mono's certmgr and starts GalriZa.exe
    // the way the README does; one instance for all tests, as the port is fixed.
    public class GalriZaFixture : IDisposable
    {
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The password matches the -p test given to certmgr for the same file.
        /// </summary>
        public readonly X509Certificate2 Signer = new X509Certificate2(Path.Combine(Dir, "certs", "signer.pfx"), "test");
        public readonly Process Program;

        public GalriZaFixture()
        {
            Run("certmgr", "-add -c -p test My certs/signer.pfx");
            Run("certmgr", "-add -c -p test My certs/expired.pfx");
            // Only the public certificate is added, so this entry has no private key.
            Run("certmgr", "-add -c My certs/nokey.cer");
            // The program's Run key value is saved under this folder, which ProgramTests then
            // reads.
            Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/run"));
            ProcessStartInfo start = new ProcessStartInfo("mono", "GalriZa.exe") { WorkingDirectory = Dir, UseShellExecute = false };
            // MONO_IOMAP=all lets Mono resolve Windows-style paths and file-name case.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            Program = Process.Start(start);
            try
            {
                // Up to 100 tries 200 ms apart, about 20 seconds. The loop stops early if the
                // program exits. Only refused connections are retried; any other error propagates.
                for (int i = 0; i < 100 && !Program.HasExited; i++)
                {
                    try { Get("/"); return; }
                    catch (WebException e) when (e.Status == WebExceptionStatus.ConnectFailure) { Thread.Sleep(200); }
                }
                throw new Exception("GalriZa.exe did not answer on port 14500");
            }
            catch
            {
                // The constructor failed, so no caller holds the fixture to dispose it; the
                // started program is killed here instead.
                Dispose();
                throw;
            }
        }

        public static string Get(string path)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:14500" + path);
            request.Timeout = 20000;
            request.KeepAlive = false; // the program closes every connection after its answer
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        public static void Run(string file, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(file, arguments) { WorkingDirectory = Dir, UseShellExecute = false }))
            {
                // Waits up to 60 s. A timeout kills the process; a timeout or a nonzero exit code
                // throws.
                if (!process.WaitForExit(60000))
                    process.Kill();
                else if (process.ExitCode == 0)
                    return;
                throw new Exception(file + " " + arguments + " failed");
            }
        }

        public void Dispose()
        {
            if (!Program.HasExited)
                Program.Kill();
        }
    }

    /// <summary>
    /// Every class marked [Collection("GalriZa")] shares this one fixture, and xUnit does not run
    /// those classes in parallel.
    /// </summary>
    [CollectionDefinition("GalriZa")]
    public class GalriZaCollection : ICollectionFixture<GalriZaFixture> { }
}
