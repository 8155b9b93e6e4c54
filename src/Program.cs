/*
 * Ends processes chosen by a two-part command line: a switch (-pid, -name or -exe) and a value.
 * Main checks the argument count, then compares the lowercased switch to pick one branch. Each
 * branch looks processes up through System.Diagnostics.Process, calls Kill on each match and
 * prints one line per outcome. No state is kept between branches.
 */
using System;
using System.Diagnostics;

namespace KillProcess
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine();

            // Any count other than two shows the usage text, for example an -exe path with spaces
            // passed without quotes, which splits into extra arguments.
            if (args.Length != 2)
            {
                // Display information
                Console.WriteLine("Parameter:\n");
                Console.WriteLine(" 1) KillProcess.exe -pid 45621");
                Console.WriteLine(" 2) KillProcess.exe -name iexplorer");
                Console.WriteLine(" 3) KillProcess.exe -exe \"C:\\Temp\\TestProg.exe\"");
            }
            else
            {
                // Parameter -pid
                if (args[0].ToLower() == "-pid")
                {
                    // Check if every digit is valid
                    string pid = args[1];
                    // The loop rejects signs such as "-5" or "+5", which int.TryParse would
                    // accept; an empty value has no characters and passes through to TryParse.
                    for (int i = 0; i < pid.Length; i++)
                    {
                        char c = pid[i];
                        if (!Char.IsDigit(c))
                        {
                            Console.WriteLine("Invalid PID Number: " + args[1]);
                            return;
                        }
                    }

                    // Read pid
                    int pidNumber;
                    // Still needed after the digit check: "99999999999" is all digits but
                    // overflows int, and Char.IsDigit also accepts non-ASCII digits that TryParse
                    // may refuse.
                    if (!int.TryParse(args[1], out pidNumber))
                    {
                        Console.WriteLine("Invalid PID Number: " + args[1]);
                        return;
                    }

                    // Kill process
                    Process process = null;
                    try
                    {
                        // GetProcessById throws when no process has that id; the catch turns this
                        // into null so it gets the same "not found" message.
                        process = Process.GetProcessById(pidNumber);
                    }
                    catch
                    {
                        process = null;
                    }

                    if (process == null)
                    {
                        Console.WriteLine("Process not found: " + args[1]);
                        return;
                    }

                    try
                    {
                        // Kill can throw, for example when access is denied or the process has
                        // already exited; every such failure gets the one generic message.
                        process.Kill();
                        Console.WriteLine("Process killed: " + args[1]);
                    }
                    catch
                    {
                        Console.WriteLine("Process could not be killed: " + args[1]);
                    }
                }
                    // Parameter -name
                else if (args[0].ToLower() == "-name")
                {
                    // Kill process
                    try
                    {
                        // Names are matched against the process name as Process reports it, which
                        // has no ".exe" extension, so "iexplore" matches but "iexplore.exe" does
                        // not.
                        Process[] processes = Process.GetProcessesByName(args[1]);
                        if (processes.Length == 0)
                        {
                            Console.WriteLine("Process not found: " + args[1]);
                        }
                        else
                        {
                            foreach (Process p in processes)
                            {
                                // The id is read before the try so that both the success and the
                                // failure message can print it.
                                int pidNumber = p.Id;
                                try
                                {
                                    p.Kill();
                                    Console.WriteLine("Process killed: " + pidNumber);
                                }
                                catch
                                {
                                    Console.WriteLine("Process could not be killed: " + pidNumber);
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                    // Parameter -exe
                else if (args[0].ToLower() == "-exe")
                {
                    // Kill process
                    try
                    {
                        // Unlike the other modes, this one prints nothing when no process matches.
                        Process[] processes = Process.GetProcesses();
                        foreach (Process p in processes)
                        {
                            // Reading MainModule throws for processes the caller cannot inspect;
                            // this catch skips them so the scan goes on to the rest.
                            try
                            {
                                int pidNumber = p.Id;

                                // Both sides are only lowercased, not normalized, so the argument
                                // must be the exact full path; a relative path or different
                                // separators never match.
                                if (p.MainModule.FileName.ToLower() == args[1].ToLower())
                                {
                                    try
                                    {
                                        p.Kill();
                                        Console.WriteLine("Process killed: " + pidNumber);
                                    }
                                    catch
                                    {
                                        Console.WriteLine("Process could not be killed: " + pidNumber);
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                    // Wrong parameter
                else
                {
                    // The switch was lowercased before comparing, so "-PID" is accepted; any other
                    // switch ends here.
                    Console.WriteLine("Invalid parameter: " + args[0]);
                }
            }
        }
    }
}
