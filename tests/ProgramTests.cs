/*
 * These end-to-end tests launch the built program through dotnet with command-line switches and
 * check the text it prints and whether the target processes really end. Each test instance owns a
 * temporary folder and a list of the processes it started. Start records every child in that list
 * so Dispose can kill any survivors before it deletes the folder with the sleep copies and program
 * files inside.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace KillProcess.Tests
{
    // Runs the built program as a user does and ends only processes that the test started:
    // its own children, and private copies of /bin/sleep under a unique name.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Holds the sleep copies and the program copy for nobody; Dispose removes it recursively.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory("kptest").FullName;
        /// <summary>
        /// Every process from Start goes here so Dispose can end any that a test left running.
        /// </summary>
        readonly List<Process> started = new List<Process>();

        /// <summary>
        /// Runs the program from the test output directory as the current user.
        /// </summary>
        static string Run(params string[] args)
        {
            return Run(new ProcessStartInfo("dotnet"), AppContext.BaseDirectory, args);
        }

        // Runs a copy of the program as the user nobody, who lacks the rights to end the test's processes.
        string RunAsNobody(params string[] args)
        {
            // Overwriting is required because one test calls RunAsNobody twice, and a second plain
            // copy would throw.
            foreach (string file in new[] { "KillProcess.dll", "KillProcess.runtimeconfig.json" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(folder, file), true);
            // Owner rwx and others r-x let the other user enter the folder and load the copied
            // dll.
            File.SetUnixFileMode(folder, (UnixFileMode)0b111_101_101);
            var info = new ProcessStartInfo("setpriv", new[] { "--reuid=65534", "--regid=65534", "--clear-groups", "dotnet" });
            return Run(info, folder, args);
        }

        /// <summary>
        /// The command line becomes the start info's own arguments, then the dll path, then args,
        /// such as setpriv --reuid=65534 --regid=65534 --clear-groups dotnet folder/KillProcess.dll
        /// -pid 123.
        /// </summary>
        static string Run(ProcessStartInfo info, string directory, string[] args)
        {
            info.RedirectStandardOutput = true;
            info.ArgumentList.Add(Path.Combine(directory, "KillProcess.dll"));
            foreach (string arg in args)
                info.ArgumentList.Add(arg);
            using Process program = Process.Start(info);
            // Output is read to the end before waiting, so a full pipe cannot block the child
            // while the test waits on it.
            string output = program.StandardOutput.ReadToEnd();
            program.WaitForExit();
            return output;
        }

        Process Start(string file)
        {
            // A 60-second sleep outlives the test unless something ends it.
            Process process = Process.Start(file, "60");
            started.Add(process);
            return process;
        }

        string CopyOfSleep()
        {
            // The name is kp plus ten hex characters from a fresh GUID, twelve characters, so
            // -name matches only these copies and fits the length Linux keeps for a process name.
            string path = Path.Combine(folder, "kp" + Guid.NewGuid().ToString("N").Substring(0, 10));
            File.Copy("/bin/sleep", path);
            return path;
        }

        /// <summary>
        /// WaitForExit returns false after five seconds, so a printed message without a real exit
        /// still fails.
        /// </summary>
        static void AssertKilled(string output, Process process)
        {
            Assert.Contains("Process killed: " + process.Id, output);
            Assert.True(process.WaitForExit(5000));
        }

        [Fact]
        public void WrongArgumentCountPrintsUsage()
        {
            // Zero arguments and three arguments are both wrong counts.
            foreach (string[] args in new[] { new string[0], new[] { "-pid", "1", "2" } })
            {
                string output = Run(args);
                Assert.Contains("KillProcess.exe -pid 45621", output);
                Assert.Contains("KillProcess.exe -name iexplorer", output);
                Assert.Contains("KillProcess.exe -exe \"C:\\Temp\\TestProg.exe\"", output);
            }
        }

        [Fact]
        public void PidEndsThatProcess()
        {
            Process child = Start("/bin/sleep");
            AssertKilled(Run("-pid", child.Id.ToString()), child);
        }

        [Theory]
        [InlineData("12a", "Invalid PID Number: 12a")]
        [InlineData("", "Invalid PID Number: ")]
        [InlineData("2147483647", "Process not found: 2147483647")]
        public void PidErrors(string pid, string message)
        {
            Assert.Contains(message, Run("-pid", pid));
        }

        [Fact]
        public void NameEndsEveryProcessOfThatName()
        {
            string path = CopyOfSleep();
            string name = Path.GetFileName(path);
            Process first = Start(path), second = Start(path);
            string output = Run("-name", name);
            AssertKilled(output, first);
            AssertKilled(output, second);
            // Once both copies have ended, a second search by the same name finds nothing.
            Assert.Contains("Process not found: " + name, Run("-name", name));
        }

        [Fact]
        public void ExeEndsTheProcessOfThatPath()
        {
            string path = CopyOfSleep();
            Process process = Start(path);
            AssertKilled(Run("-exe", path), process);
        }

        [Fact]
        public void ProcessesThatCannotBeKilledAreNamed()
        {
            string path = CopyOfSleep();
            Process first = Start(path), second = Start(path);
            Assert.Contains("Process could not be killed: " + first.Id, RunAsNobody("-pid", first.Id.ToString()));
            string output = RunAsNobody("-name", Path.GetFileName(path));
            Assert.Contains("Process could not be killed: " + first.Id, output);
            Assert.Contains("Process could not be killed: " + second.Id, output);
        }

        [Fact]
        public void SwitchesIgnoreCaseAndUnknownOnesAreNamed()
        {
            // An unknown switch is reported by name.
            Assert.Contains("Invalid parameter: -x", Run("-x", "1"));
            Process child = Start("/bin/sleep");
            // An upper-case switch must act the same as -pid.
            AssertKilled(Run("-PID", child.Id.ToString()), child);
        }

        public void Dispose()
        {
            foreach (Process process in started)
            {
                // Processes that were killed already have exited and are only disposed.
                if (!process.HasExited)
                    process.Kill();
                process.Dispose();
            }
            // The folder is deleted only after the sleep copies inside it have been killed.
            Directory.Delete(folder, true);
        }
    }
}
