/*
 * Runs the host program as a separate dotnet process with a temporary data folder, types commands
 * on its standard input and reads its output. RunHost always appends "quit", then requires the
 * process to exit with code 0 within a minute. The tests check the printed login page, the menu
 * line, the permission message and the background state, and one also checks the database file the
 * app creates. Dispose deletes the data folder afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using Environment = System.Environment;

namespace Tests.Host
{
    /// <summary>
    /// PELBEDOR started by the host program as the README's start command does, in a process of its own.
    /// </summary>
    public class PelbedorStartTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own empty data folder.
        /// </summary>
        private readonly string data = Path.Combine(Path.GetTempPath(), "pelbedor-" + Guid.NewGuid().ToString("N"));

        /// <summary>The host program run as the README's start command, with the commands typed, then "quit"; its output.</summary>
        private string RunHost(string commands, params string[] options)
        {
            // DOTNET_HOST_PATH is used when it is set, which runs the host with the same dotnet as
            // the test runner; otherwise "dotnet" is looked up on the path.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // The fixed arguments come first, so the extra options follow the data folder.
            foreach (var arg in new[] { "AndroidHost.dll", "pelbedor", "--data", data }.Concat(options))
            {
                start.ArgumentList.Add(arg);
            }
            using var host = Process.Start(start);
            // Callers end each command with a newline, so "quit" goes on a line of its own; an
            // empty string sends only "quit".
            host.StandardInput.WriteLine(commands + "quit");
            var output = host.StandardOutput.ReadToEnd();
            // Reading to the end returns only after the output closes, and this wait then bounds
            // the shutdown to 60 seconds.
            Assert.True(host.WaitForExit(60000));
            Assert.Equal(0, host.ExitCode);
            return output;
        }

        [Fact]
        public void StartShowsTheLoginPageAndTheMenuAfterTheDatabaseIsSetUp()
        {
            var page = RunHost("");

            Assert.Contains("== User login ==", page);
            Assert.Contains("[] (User name)", page);
            Assert.Contains("-- menu (closed): PELBEDOR | <User login>", page);
            Assert.DoesNotContain("Permissions", page);
            // Shows that reaching the login page also created the database under the data folder.
            Assert.True(File.Exists(Path.Combine(data, "Documents", "pelbedor_database.db3")));
        }

        [Fact]
        public void DeniedPermissionsReachTheAppWhichSaysSo()
        {
            var page = RunHost("", "--deny-permissions");

            Assert.Contains("== User login ==", page);
            Assert.Contains("Permissions", page);
        }

        [Fact]
        public void BackKeyOnTheLoginPageSendsTheAppToTheBackgroundAndItComesBack()
        {
            // Splitting at the prompts lets each piece be checked separately: piece 2 is expected
            // to show the background notice and piece 3 the login page again.
            var output = RunHost("tap Accept\nback\nopen\n").Split("\n> ");

            Assert.Contains("(the app is in the background", output[2]);
            Assert.DoesNotContain("background", output[3]);
            Assert.Contains("== User login ==", output[3]);
        }

        /// <summary>
        /// Deletes the folder recursively, and only when the host actually created it.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(data))
            {
                Directory.Delete(data, true);
            }
        }
    }
}
