/*
 * Reads command-line switches, then makes sure only one instance runs through a named mutex. When
 * another instance already holds the mutex, it waits, relaunches itself with the attempt counter
 * raised by one, and exits. Otherwise it extracts the first .7z archive in the source folder into
 * the target folder with the bundled extractor, waits for that to finish, and starts the extracted
 * executable elevated, passing -u when requested.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace GrapeCity.Tools.RenreRel
{
    class Program
    {
        /// <summary>
        /// Every instance uses this name, which is how an instance finds out that another one is
        /// running.
        /// </summary>
        private const string MutexName = "{388AF7A8-7691-479E-A9E3-E4207BCA8298}";

        static string folder = "";
        static string controlPanelFolder = "";
        static bool uninstall = false;
        /// <summary>
        /// Launch attempt counter, passed on to each relaunch with -n.
        /// </summary>
        static int cnt = 1;
        static void Main(string[] args)
        {
            foreach (var str in args)
            {
                // Each value follows its two-letter prefix directly, so -fC:\src gives C:\src.
                if (str.StartsWith("-f")) folder = str.Substring(2).Trim();
                if (str.StartsWith("-c")) controlPanelFolder = str.Substring(2).Trim();
                if (str.StartsWith("-u")) uninstall = true;
                // int.Parse throws if the -n value is not numeric.
                if (str.StartsWith("-n")) cnt = int.Parse(str.Substring(2).Trim());
            }

            // Starting at 1 and rising once per relaunch, the instance launched with -n10 stops
            // the chain without doing any work.
            if (cnt == 10)
            {
                Environment.Exit(0);
            }

            // if another instance of the program is running - restart
            CheckMutexAndReSpawn();

            // If either folder is missing or does not exist, Main ends without doing anything.
            if (!string.IsNullOrEmpty(folder) && !string.IsNullOrEmpty(controlPanelFolder) && Directory.Exists(folder) && Directory.Exists(controlPanelFolder))
            {
                var sevenZ = Path.Combine(folder, "C17z.exe");
                var sevenZArchive = Directory.GetFiles(folder, "*.7z").FirstOrDefault();
                Process p;


                if (sevenZArchive == null)
                {
                    // we didn't find Control Panel archive, let's abort silent
                    return;
                }

                if (File.Exists(sevenZ))
                {
                    p = new Process();
                    // unpack into ControlPanel folder
                    var psi = new ProcessStartInfo()
                    {
                        CreateNoWindow = true,
                        Verb = "runas",
                        WindowStyle = ProcessWindowStyle.Hidden,
                        FileName = sevenZ,
                        Arguments = "x \"" + sevenZArchive + "\" -o\"" + controlPanelFolder + "\" -aoa",
                    };

                    p.StartInfo = psi;
                    p.Start();
                    // Waiting here ensures the executable is fully extracted before it is
                    // launched.
                    p.WaitForExit();

                    // launch Control Panel as admin
                    p = new Process() { StartInfo = new ProcessStartInfo() { FileName = Path.Combine(controlPanelFolder, "VelteNorControlPanel.exe"), Arguments = uninstall ? "-u" : "", Verb = "runas" } };
                    p.Start();
                }
            }
        }

        static void CheckMutexAndReSpawn()
        {
            bool createdNew;
            // With initial ownership requested, createdNew is false when the name already exists.
            new Mutex(true, MutexName, out createdNew);
            if (!createdNew)
            {
                // another instance of the application is running - restart it silently
                Thread.Sleep(10000);
                cnt++;

                // For example, folder C:\a, target C:\b and cnt 2 give -f"C:\a" -c"C:\b" -n2.
                string arguments = string.Format("-f\"{0}\" -c\"{1}\" -n{2}", folder, controlPanelFolder, cnt);
                if (uninstall) arguments += " -u";

                try
                {
                    string exePath = Assembly.GetExecutingAssembly().Location;
                    ProcessStartInfo startInfo = new ProcessStartInfo(exePath);
                    startInfo.Arguments = arguments;
                    Process p = new Process() { StartInfo = startInfo };
                    p.Start();
                }
                catch
                {
                }
                // This instance exits even if the relaunch failed, so it never reaches extraction.
                Environment.Exit(0);
            }
        }
    }
}
