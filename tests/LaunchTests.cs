/*
 * Checks the two launch methods by placing a shell script, named like the program each should
 * start, first on PATH. Starting it records the arguments it was given instead of opening a tool.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace BluetoothDiag.Tests
{
    public class LaunchTests
    {
        /// <summary>
        /// Puts a program that records its arguments first on PATH, runs the launch and returns
        /// what the program was given.
        /// </summary>
        static string RecordedArguments(string program, Action launch)
        {
            string folder = Directory.CreateTempSubdirectory("bluetooth-launch-").FullName;
            string script = Path.Combine(folder, program);
            string record = Path.Combine(folder, "arguments");
            // The script writes to a temporary name and then renames it, so the polling below
            // never reads a half-written file.
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > \"" + record + ".tmp\" && mv \"" + record + ".tmp\" \"" + record + "\"\n");
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            string path = Environment.GetEnvironmentVariable("PATH");
            try
            {
                // PATH is put back in finally, even when the launch throws, so later tests search
                // the usual folders.
                Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
                launch();
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
            // The launched script runs on its own, so the test polls up to five seconds for the
            // record file.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(record), 5000), program + " was not started");
            return File.ReadAllText(record).Trim();
        }

        [Fact]
        public void TroubleshooterRunsMsdtThroughCmd()
        {
            Assert.Equal("/c msdt /id BluetoothDiagnostic", RecordedArguments("cmd.exe", new BluetoothDiagnostic().LaunchBluetoothTroubleshooter));
        }

        [Fact]
        public void SettingsOpenTheBluetoothPage()
        {
            Assert.Equal("ms-settings:bluetooth", RecordedArguments("xdg-open", new BluetoothDiagnostic().LaunchBluetoothSettings));
        }
    }
}
