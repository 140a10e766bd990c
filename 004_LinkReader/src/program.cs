/*
 * Takes a link from the first command-line argument and writes it to a text file in the user's
 * roaming application data folder. It then starts SydaNex.exe, or brings an already running
 * instance to the front. The link is written before any process is started or focused, so the file
 * already holds it when either happens. A missing or empty argument only prints a message and
 * exits with code 1.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;

namespace LinkReader
{
    class Program
    {
        public Program()
        {

        }

        [DllImport("user32.dll")]
        internal static extern IntPtr SetForegroundWindow(IntPtr hWnd); // focuses a window
        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow); // show a window

        public static int Main(string[] args) // args[0] is input link
        {
            // Only the first argument is used; any further arguments are ignored.
            if (args.Length > 0 && args[0] != null && args[0] != "")
            {
                System.Console.WriteLine(args[0]);

                var appDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                var link = args[0];

                var output = appDataPath + "\\launch_args.txt";
                // WriteAllText replaces any earlier contents, so the file holds only the latest
                // link.
                File.WriteAllText(output, link); // write the information to the application data path

                System.Console.WriteLine("Wrote to: " + output);
                
                List<Process> proc = new List<Process>();
                // Matches for this name are added first, so proc[0] below prefers them over
                // SydaNex matches.
                proc.AddRange(Process.GetProcessesByName("Pharmacy Simulator"));
                proc.AddRange(Process.GetProcessesByName("SydaNex"));

                if (proc.Count == 0)
                {
                    System.Console.WriteLine("Pharmacy Simulator not running - running now");
                
                    // The relative path below resolves against the executable's own folder, e.g.
                    // C:\A\B\C\D\LinkReader.exe gives C:\A\SydaNex.exe.
                    Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
                
                    ProcessStartInfo processStartInfo = new ProcessStartInfo();
                    processStartInfo.FileName = @"..\..\..\SydaNex.exe";
                
                    Process process = Process.Start(processStartInfo);
                }
                else
                {
                    System.Console.WriteLine("Pharmacy Simulator is already running");

                    // Only the first match is focused.
                    SetForegroundWindow(proc[0].MainWindowHandle);
                }
            }
            else {
                System.Console.WriteLine("No argument given. Exiting.");

                return 1;
            }

            // Both the launch and the focus branch end here.
            return 0;
        }
    }
}
