/*
 * Runs the built LinkReader program in a child process with its application-data folder moved to a
 * fresh temporary folder, and checks both ways it ends. With no argument it exits with code 1 and
 * writes no file; with a link it writes the link unchanged to launch_args.txt.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class LinkReaderTests
    {
        // Runs LinkReader as a user does, with the application-data folder pointed at a temporary folder.
        static (int code, string output) Run(string appData, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "LinkReader.dll"));
            foreach (var a in args) start.ArgumentList.Add(a);
            // On Linux, .NET takes the ApplicationData folder from XDG_CONFIG_HOME, so this points
            // the program's file at the temporary folder.
            start.Environment["XDG_CONFIG_HOME"] = appData;
            using var process = Process.Start(start);
            var output = process.StandardOutput.ReadToEnd();
            process.StandardError.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        [Fact]
        public void LinkReachesTheFileTheGameReadsAndNoLinkWritesNothing()
        {
            var appData = Directory.CreateTempSubdirectory().FullName;
            var file = appData + "\\launch_args.txt"; // the expression DeepLinkController reads

            var (code, output) = Run(appData);
            Assert.Equal(1, code);
            Assert.Contains("No argument given. Exiting.", output);
            Assert.False(File.Exists(file));

            (_, output) = Run(appData, "pharmsim://?scenarioID=12");
            Assert.Contains("Wrote to: " + file, output);
            Assert.Equal("pharmsim://?scenarioID=12", File.ReadAllText(file));
        }
    }
}
