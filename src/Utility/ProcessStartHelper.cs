/*
 * Starts external command-line tools in several variants. The executable path is the base
 * directory joined to a file name. The variants differ in whether they block the caller or run on
 * a new thread, whether they capture standard output and error, and how they report the outcome.
 * Results come back through ServiceHelper delegate types: a plain completion callback, one taking
 * captured text, one taking a process id, and one taking the exception. Threaded variants return
 * at once and invoke those callbacks on the worker thread. RunMySql and QuoteArgument build a
 * mysql client command line that runs a script file and return the client's exit code.
 */
using MAMP.Model;
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace MAMP.Utility
{
    /// <summary>
    /// Holds no state. Every method is static and creates its own Process, so calls share nothing
    /// with one another.
    /// </summary>
    public class ProcessStartHelper
    {
        /// <summary>
        /// Ignores its argument and stores nothing; the static methods take the base path on every
        /// call instead.
        /// </summary>
        public ProcessStartHelper(string pathMamp)
        {
        }
        /// <summary>
        /// Runs the tool synchronously with its standard output redirected and returns everything
        /// it printed, or empty text when it exits with an error code. Blocks the calling thread
        /// until the process exits.
        /// </summary>
        public static string DoShellExecuteCommandWithResultNonThread(string pathMamp, string filename, string arguments)
        {
            try
            {
                // FileName is a plain concatenation with no separator added, so pathMamp must end
                // with a backslash. For example, "C:\\Tools\\" plus "bin\\tool.exe" gives
                // C:\Tools\bin\tool.exe, while "C:\\Tools" would give C:\Toolsbin\tool.exe.
                Process proc = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = pathMamp + filename,
                        Arguments = arguments,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        Verb = "runas",
                        WindowStyle = ProcessWindowStyle.Hidden
                    }
                };

                // Start throws if the executable cannot be found; the catch below passes that
                // exception on to the caller.
                proc.Start();
                string output = string.Empty;


                do
                {
                    // ReadToEnd returns only once the tool closes its output, so in practice this
                    // loop body runs once, also for a tool that has already exited, and the exit
                    // check is what ends it.
                    output += proc.StandardOutput.ReadToEnd();
                } while (!proc.HasExited);
                // A tool that fails part way, such as mysqldump on a missing database, may
                // already have printed some of its output.
                if (proc.ExitCode != 0)
                    return string.Empty;
                return output;
            }
            catch (Exception exc)
            {
                // Every failure, whether from starting or from reading, reaches the caller as an
                // exception; only a non-zero exit code is turned into empty text.
                throw exc;
            }
        }

        /// <summary>
        /// Runs the tool on a new thread without capturing output and returns immediately. After
        /// the tool exits and a further two seconds pass, request runs on that thread. Any
        /// exception, including a failure to start, is caught and dropped, so in that case the
        /// caller gets no callback at all.
        /// </summary>
        public static void DoShellExecuteCommandWithHandler(string pathMamp, string filename, string arguments, ServiceHelper.HandleRequest request)
        {
            // A new Thread is a foreground thread by default, so it keeps the application alive
            // until the tool exits and the callback returns.
            Thread t = new Thread(new ThreadStart(() =>
            {
                try
                {
                    Process proc = new Process()
                    {
                        StartInfo = new ProcessStartInfo()
                        {
                            FileName = pathMamp + filename,
                            Arguments = arguments,
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            Verb = "runas",
                            WindowStyle = ProcessWindowStyle.Hidden
                        }
                    };

                    proc.Start();
                    // Waits with no limit, blocking only this worker thread for as long as the
                    // tool runs; the caller's thread is unaffected.
                    proc.WaitForExit();
                    Thread.Sleep(2000);

                    if (request != null)
                        request();

                }
                catch (Exception)
                {
                }
            }));
            // Start returns right away, and the caller learns of completion only through request.
            t.Start();
        }

        /// <summary>
        /// Threaded variant that also reports failure. An exception while starting or waiting calls
        /// errorquest instead of request. On success, request runs about five seconds after the
        /// tool exits. The tool's exit code is not inspected, so a tool that reports failure by
        /// exit code still leads to request.
        /// </summary>
        public static void DoShellExecuteCommandWithErrorHandler(string pathMamp, string filename, string arguments, ServiceHelper.HandleRequest request, ServiceHelper.HandleRequest errorquest)
        {
            Thread t = new Thread(new ThreadStart(() =>
            {
                try
                {
                    Process proc = new Process()
                    {
                        StartInfo = new ProcessStartInfo()
                        {
                            FileName = pathMamp + filename,
                            Arguments = arguments,
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            Verb = "runas",
                            WindowStyle = ProcessWindowStyle.Hidden
                        }
                    };

                    proc.Start();
                    proc.WaitForExit();

                    int timePassed = 0;
                    while (!proc.HasExited)
                    {
                        timePassed += 500;
                        Thread.Sleep(timePassed);
                        if (timePassed > 10000)
                        {
                            throw new Exception("Could not stop mysql in requested time");
                        }
                    }

                    // The five-second pause comes between the exit and the callback, so request
                    // runs no sooner than five seconds after the tool ends.
                    Thread.Sleep(5000);

                    if (request != null)
                        request();

                }
                catch (Exception e)
                {
                    // errorquest takes no arguments, so the handler learns that something failed
                    // but not what.
                    if (errorquest != null)
                        errorquest();
                }
            }));
            t.Start();
        }

        /// <summary>
        /// Runs on the calling thread and blocks it until the tool exits. UseShellExecute is true
        /// here, so the shell launches the file and the runas verb requests elevation and shows a
        /// window. If the user declines the elevation prompt, Start throws and errorquest is
        /// called.
        /// </summary>
        public static void DoShellExecuteCommandWithErrorHandlerBlockUIShowWindow(string pathMamp, string filename, string arguments, ServiceHelper.HandleRequest request, ServiceHelper.HandleRequest errorquest)
        {
            try
            {
                Process proc = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = pathMamp + filename,
                        Arguments = arguments,
                        CreateNoWindow = false,
                        UseShellExecute = true,                        
                        Verb = "runas",
                    }
                };

                proc.Start();
                // The calling thread stays blocked for the tool's whole run, including any time
                // the user spends on the elevation prompt.
                proc.WaitForExit();

                if (request != null)
                    request();
            }
            catch (Exception e)
            {
                if (errorquest != null)
                    errorquest();
            }
        }


        /// <summary>
        /// Threaded variant without any delay: request runs as soon as the tool exits, or
        /// errorquest runs if starting or waiting throws. Exit codes are not examined.
        /// </summary>
        public static void DoShellExecuteCommandWithErrorHandlerOkHandler(string pathMamp, string filename, string arguments, ServiceHelper.HandleRequest request, ServiceHelper.HandleRequest errorquest)
        {
            Thread t = new Thread(new ThreadStart(() =>
            {
                try
                {
                    Process proc = new Process()
                    {
                        StartInfo = new ProcessStartInfo()
                        {
                            FileName = pathMamp + filename,
                            Arguments = arguments,
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            Verb = "runas",
                            WindowStyle = ProcessWindowStyle.Hidden
                        }
                    };

                    proc.Start();
                    proc.WaitForExit();

                    if (request != null)
                        request();

                }
                catch (Exception e)
                {
                    if (errorquest != null)
                        errorquest();
                }
            }));
            t.Start();
        }

        /// <summary>
        /// Blocking counterpart of DoShellExecuteCommandWithErrorHandler. It waits for the tool on
        /// the calling thread, then sleeps five seconds before calling request, so the caller is
        /// held for the tool's run time plus five seconds. Exceptions propagate to the caller
        /// instead of going to a callback.
        /// </summary>
        public static void DoShellExecuteCommandExceptionRaiseBlockUI(string pathMamp, string filename, string arguments, ServiceHelper.HandleRequest request)
        {
            try
            {
                Process proc = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = pathMamp + filename,
                        Arguments = arguments,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        Verb = "runas",
                        WindowStyle = ProcessWindowStyle.Hidden
                    }
                };

                proc.Start();
                proc.WaitForExit();

                int timePassed = 0;
                while (!proc.HasExited)
                {
                    timePassed += 500;
                    Thread.Sleep(timePassed);
                    if (timePassed > 10000)
                    {
                        throw new Exception("Could not stop mysql in requested time");
                    }
                }

                // This sleep also runs on the calling thread, so the caller is held the extra five
                // seconds before request.
                Thread.Sleep(5000);

                if (request != null)
                    request();

            }
            catch (Exception e)
            {
                // Passes every exception, including a failure to start, up to the caller; request
                // is not called in that case.
                throw e;
            }

        }
        /// <summary>
        /// On a worker thread, runs the tool capturing both output streams, then passes text to
        /// resultquest. That text is standard output if it has any non-whitespace, otherwise
        /// standard error. Because exit codes are ignored, a tool's error message arrives through
        /// resultquest like normal output. errorquest sees only exceptions, such as a start failure
        /// or an exception thrown by resultquest itself.
        /// </summary>
        public static void DoShellExecuteCommandErrorResultHandler(string pathMamp, string filename, string arguments, ServiceHelper.HandleRequestWithResult resultquest, ServiceHelper.HandleErrorRequest errorquest)
        {
            Thread t = new Thread(new ThreadStart(() =>
            {
                try
                {
                    Process proc = new Process()
                    {
                        StartInfo = new ProcessStartInfo()
                        {
                            FileName = pathMamp + filename,
                            Arguments = arguments,
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            RedirectStandardError= true,
                            Verb = "runas",
                            WindowStyle = ProcessWindowStyle.Hidden
                        }
                    };

                    proc.Start();
                    string output = string.Empty;
                    string erroroutput = string.Empty;

                    do
                    {
                        // Standard error is read on its own task while standard output is drained,
                        // so a tool that fills the error pipe first is not blocked.
                        var errorRead = proc.StandardError.ReadToEndAsync();
                        output += proc.StandardOutput.ReadToEnd();
                        // Result waits for the error task, which completes only when the tool
                        // closes its error stream.
                        erroroutput += errorRead.Result;
                    } while (!proc.HasExited);


                    // Blank output is replaced by the error text. For example, output that is only
                    // a line break, with "access denied" on standard error, yields "access
                    // denied"; if both are blank, the blank error text is passed on.
                    if (string.IsNullOrEmpty(output) || string.IsNullOrWhiteSpace(output))
                        output = erroroutput;


                    // resultquest runs on the worker thread, not on the thread that called this
                    // method.
                    if (resultquest != null)
                        resultquest(output);

                }
                catch (Exception exc)
                {
                    if (errorquest != null)
                        errorquest(exc);
                }
            }));
            t.Start();
        }

        /// <summary>
        /// Starts the tool on the calling thread, then reports its id to resultquest from a new
        /// thread and returns the Process object. Standard output is redirected, so the caller
        /// reaches the tool's output through the returned Process.
        /// </summary>
        public static Process DoShellExecuteCommandProcessIDErrorResultHandler(string pathMamp, string filename, string arguments, ServiceHelper.HandleRequestWithProcessID resultquest, ServiceHelper.HandleErrorRequest errorquest)
        {
            Process procStart = null;
            ProcessStartInfo procInfo = new ProcessStartInfo()
            {
                FileName = pathMamp + filename,
                Arguments = arguments,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden
            };
            // Started on the calling thread, so a missing executable throws here to the caller
            // rather than reaching errorquest.
            procStart = Process.Start(procInfo);
            Thread t = new Thread(new ThreadStart(() =>
            {
                try
                {

                    int pID = procStart.Id;

                    if (resultquest != null)
                        resultquest(pID);

                }
                catch (Exception exc)
                {
                    if (errorquest != null)
                        errorquest(exc);
                }
            }));
            // The id is reported from a separate thread, so resultquest may run before or after
            // this method returns.
            t.Start();
            return procStart;
        }

        /// <summary>
        /// Starts the tool without waiting and returns its process id. workingDirectory, when
        /// given, sets the directory the tool starts in; when null, the tool inherits this
        /// process's current directory.
        /// </summary>
        public static int DoShellExecuteCommandProcessIDBlockUI(string pathMamp, string filename, string arguments, string workingDirectory = null)
        {
            ProcessStartInfo procInfo = new ProcessStartInfo()
            {
                FileName = pathMamp + filename,
                Arguments = arguments,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = false,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden
            };

            if (workingDirectory != null)
                procInfo.WorkingDirectory = workingDirectory;

            // Disposing the Process only releases this handle; the tool keeps running after the id
            // is returned.
            using (Process proc = Process.Start(procInfo))
            {
                return proc.Id;
            }
        }
        /// <summary>
        /// Starts the tool from a worker thread without redirection and without waiting.
        /// CreateNoWindow keeps its default, so a console tool opens its own console window. A
        /// start failure is passed to errorquest.
        /// </summary>
        public static void DoShellExecuteCommandErrorResultHandlerVisible(string pathMamp, string filename, string arguments, ServiceHelper.HandleRequestWithResult resultquest, ServiceHelper.HandleErrorRequest errorquest)
        {
            Thread t = new Thread(new ThreadStart(() =>
            {
                try
                {

                    Process proc = new Process()
                    {
                        StartInfo = new ProcessStartInfo()
                        {
                            FileName = pathMamp + filename,
                            Arguments = arguments,
                            UseShellExecute = false,
                            Verb = "runas",

                        }
                    };

                    // Start returns without waiting, and the thread then ends while the tool runs
                    // on by itself.
                    proc.Start();

                }
                catch (Exception exc)
                {
                    if (errorquest != null)
                        errorquest(exc);
                }
            }));
            t.Start();
        }

        /// <summary>
        /// On a worker thread, gathers the tool's standard output line by line through
        /// OutputDataReceived and passes the text to resultquest after the tool exits. Standard
        /// error is not redirected, and any exception goes to errorquest.
        /// </summary>
        public static void DoShellExecuteCommandErrorResultGetOutput(string pathMamp, string filename, string arguments, ServiceHelper.HandleRequestWithResult resultquest, ServiceHelper.HandleErrorRequest errorquest)
        {
            Thread t = new Thread(new ThreadStart(() =>
            {
                try
                {

                    StringBuilder outputBuilder = new StringBuilder();


                    ProcessStartInfo procInfo = new ProcessStartInfo()
                    {
                        FileName = pathMamp + filename,
                        Arguments = arguments,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardInput = true,
                        Verb = "runas",
                        WindowStyle = ProcessWindowStyle.Hidden

                    };

                    Process proc = new Process
                    {
                        StartInfo = procInfo,
                        EnableRaisingEvents = true
                    };

                    proc.OutputDataReceived +=
                      (sender, e) => outputBuilder.Append(e.Data);

                    proc.Start();

                    // Event-based reading can only begin after Start, because the stream exists
                    // only once the process is running.
                    proc.BeginOutputReadLine();

                    // The parameterless wait also waits for the event-driven reads to reach end of
                    // stream, so outputBuilder is complete before it is read below.
                    proc.WaitForExit();

                    proc.CancelOutputRead();

                    string output = outputBuilder.ToString();

                    if (resultquest != null)
                        resultquest(output);
                }
                catch (Exception exc)
                {
                    if (errorquest != null)
                        errorquest(exc);
                }
            }));
            t.Start();
        }

        /// <summary>
        /// On a worker thread, runs the tool with both streams read line by line for up to ten
        /// seconds. If anything non-blank was written to standard error, errorquest receives an
        /// exception whose message is that text. When IsApacheStopping is true, the thread ends at
        /// once without starting the tool or calling any callback.
        /// </summary>
        public static void DoShellExecuteCommandRequestErrorOrGetOutput(string pathMamp, string filename, string arguments,bool IsApacheStopping, ServiceHelper.HandleRequestWithProcessID resultWithProcID, ServiceHelper.HandleRequestWithResult resultquest, ServiceHelper.HandleErrorRequest errorquest)
        {
            Thread t = new Thread(new ThreadStart(() =>
            {
                try
                {

                    StringBuilder errorBuilder = new StringBuilder();

                    StringBuilder outputBuilder = new StringBuilder();



                    // The check runs inside the thread, after this method has already returned to
                    // its caller, and no callback reports the skip.
                    if (IsApacheStopping)
                    {
                        return;
                    }

                    ProcessStartInfo procInfo = new ProcessStartInfo()
                    {
                        FileName = pathMamp + filename,
                        Arguments = arguments,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardInput = true,
                        RedirectStandardError = true,

                        WindowStyle = ProcessWindowStyle.Hidden
                    };
                    Process proc = new Process
                    {
                        StartInfo = procInfo,
                        EnableRaisingEvents = true
                    };

                    proc.OutputDataReceived +=
                        (sender, e) => outputBuilder.AppendLine(e.Data);

                    proc.ErrorDataReceived +=
                           (sender, e) => errorBuilder.AppendLine(e.Data);
                    proc.Start();


                    // Both streams are read asynchronously so that a tool filling one pipe while
                    // the other is being read cannot stall.
                    proc.BeginOutputReadLine();
                    proc.BeginErrorReadLine();
                    // The timeout overload does not wait for the output events to drain, so after an
                    // exit the plain overload waits for them. A process still running after 10
                    // seconds is left running.
                    if (proc.WaitForExit(10000))
                        proc.WaitForExit();

                    var errorOutput = errorBuilder.ToString();


                    // Any non-blank error text counts as failure, including warnings from a tool
                    // that exited normally, because the exit code is not checked. The bare line
                    // break from end of stream counts as blank.
                    if (!string.IsNullOrWhiteSpace(errorOutput))
                        throw new Exception(errorOutput);

                }
                catch (Exception exc)
                {
                    if (errorquest != null)
                        errorquest(exc);


                }

            }));
            t.Start();


        }

        /// <summary>
        /// Like DoShellExecuteCommandRequestErrorOrGetOutput, but with no timeout and with the
        /// process id reported. resultWithProcID gets the id right after Start, before any output
        /// is read, so the caller can track the tool while it runs. After exit, non-blank standard
        /// error goes to errorquest; otherwise the collected output goes to resultquest.
        /// </summary>
        public static void DoShellExecuteCommandWaitForOutput(string pathMamp, string filename, string arguments, ServiceHelper.HandleRequestWithProcessID resultWithProcID, ServiceHelper.HandleRequestWithResult resultquest, ServiceHelper.HandleErrorRequest errorquest)
        {

            Thread t = new Thread(new ThreadStart(() =>
            {
                try
                {

                    StringBuilder outputBuilder = new StringBuilder();
                    StringBuilder errorBuilder = new StringBuilder();


                    ProcessStartInfo procInfo = new ProcessStartInfo()
                    {
                        FileName = pathMamp + filename,
                        Arguments = arguments,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardInput = true,
                        RedirectStandardError = true,
                        WindowStyle = ProcessWindowStyle.Hidden

                    };

                    Process proc = new Process
                    {
                        StartInfo = procInfo,
                        EnableRaisingEvents = true
                    };

                    proc.OutputDataReceived +=
                        (sender, e) => outputBuilder.AppendLine(e.Data);

                    proc.ErrorDataReceived +=
                           (sender, e) => errorBuilder.AppendLine(e.Data);
                    proc.Start();

                    var id=    proc.Id;

                    if(resultWithProcID != null)
                    {
                        // If this callback throws, the reads and the wait are skipped and control
                        // jumps to errorquest, while the tool keeps running.
                        resultWithProcID(id);
                    }

                    proc.BeginOutputReadLine();
                    proc.BeginErrorReadLine();
                    // Waits with no limit, so a tool that never exits holds this thread, and both
                    // callbacks, indefinitely.
                    proc.WaitForExit();

                    // Every line ends with a line break, plus one extra from the end-of-stream
                    // event; a tool printing "ok" yields "ok\r\n\r\n".
                    var output = outputBuilder.ToString();
                    var errorOutput = errorBuilder.ToString();

                    if (!string.IsNullOrWhiteSpace(errorOutput))
                        throw new Exception(errorOutput);


                    if (resultquest != null)
                    {
                        resultquest(output);
                    }

                }
                catch (Exception exc)
                {
                    if (errorquest != null)
                        errorquest(exc);


                }

            }));
            t.Start();


        }

        /// <summary>
        /// Captures output the same way as DoShellExecuteCommandErrorResultGetOutput. In addition,
        /// each non-null line is raised through ChunckOfData as it arrives, with the sender set to
        /// this method's name as a string. Both the chunk handlers and the accumulation run in the
        /// Process output-event callbacks, not on the worker thread or the caller's thread.
        /// </summary>
        public static void DoShellExecuteCommandErrorResultEventOutput(string pathMamp, string filename, string arguments, ServiceHelper.HandleRequestWithResult resultquest, ServiceHelper.HandleErrorRequest errorquest, EventHandler<ProcessEventArgs> ChunckOfData)
        {
            Thread t = new Thread(new ThreadStart(() =>
            {
                try
                {

                    StringBuilder outputBuilder = new StringBuilder();


                    ProcessStartInfo procInfo = new ProcessStartInfo()
                    {
                        FileName = pathMamp + filename,
                        Arguments = arguments,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardInput = true,
                        Verb = "runas",
                        WindowStyle = ProcessWindowStyle.Hidden

                    };

                    Process proc = new Process
                    {
                        StartInfo = procInfo,
                        EnableRaisingEvents = true
                    };

                    proc.OutputDataReceived +=
                      (sender, e) =>
                      {
                          outputBuilder.Append(e.Data);
                          if (ChunckOfData != null)
                          {
                              // The end-of-stream event carries null Data; skipping it means
                              // subscribers see only real lines.
                              if (e.Data != null)
                              {
                                  ProcessEventArgs chunk = new ProcessEventArgs(e.Data);

                                  ChunckOfData("DoShellExecuteCommandErrorResultEventOutput", chunk);
                              }
                          }
                      };

                    proc.Start();



                    proc.BeginOutputReadLine();

                    proc.WaitForExit();

                    // After the full wait no more lines are pending, so stopping the event reads
                    // loses nothing.
                    proc.CancelOutputRead();

                    string output = outputBuilder.ToString();

                    if (resultquest != null)
                        resultquest(output);
                }
                catch (Exception exc)
                {
                    if (errorquest != null)
                        errorquest(exc);
                }
            }));
            t.Start();
        }

        /// <summary>
        /// Starts the tool from a worker thread in a normal, visible window and calls resultquest
        /// once it has started, without waiting for it to exit. A start failure goes to errorquest.
        /// </summary>
        public static void DoStartProcessShowWindowFromBackground(string pathMamp, string filename, string arguments, ServiceHelper.HandleRequest resultquest, ServiceHelper.HandleErrorRequest errorquest)
        {

            Thread t = new Thread(new ThreadStart(() =>
            {
                try
                {

                    ProcessStartInfo procInfo = new ProcessStartInfo
                    {
                        FileName = pathMamp + filename,
                        Arguments = arguments,
                        UseShellExecute = false,
                        CreateNoWindow = false,

                        WindowStyle = ProcessWindowStyle.Normal
                    };

                    Process proc = new Process
                    {
                        StartInfo = procInfo,
                    };

                    proc.Start();

                    // resultquest signals only that the tool has started, not that it has
                    // finished.
                    if (resultquest != null)
                        resultquest();
                }
                catch (Exception exc)
                {
                    if (errorquest != null)
                        errorquest(exc);
                }
            }));
            t.Start();

        }

        /// <summary>
        /// Starts the tool in a visible window and blocks the caller until it exits, by spinning on
        /// HasExited in an empty loop rather than waiting. Standard input is redirected, so the
        /// tool does not read from a console.
        /// </summary>
        public static void DoShellExecuteCommandNonThreadRedirInput(string pathMamp, string filename, string arguments)
        {
            try
            {


                var procInfo = new ProcessStartInfo
                {
                    FileName = pathMamp + filename,

                    Arguments = arguments,
                    CreateNoWindow = false,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    WindowStyle = ProcessWindowStyle.Normal
                };

                var process = Process.Start(procInfo);
                do
                {
                } while (!process.HasExited);
            }
            catch (Exception exc)
            {
                // Start failures reach the caller as exceptions.
                throw exc;
            }
        }
        /// <summary>
        /// Starts the tool hidden and returns its process id without waiting. If starting fails, it
        /// passes the exception to errorquest and returns -1.
        /// </summary>
        public static int DoShellExecuteCommandErrorResultEventOutputBlockUIForSimpleNoWait(string pathMamp, string filename, string arguments,
            ServiceHelper.HandleRequestWithResult resultquest, ServiceHelper.HandleErrorRequest errorquest, EventHandler<ProcessEventArgs> ChunckOfData)
        {

            try
            {

                ProcessStartInfo procInfo = new ProcessStartInfo()
                {
                    FileName = pathMamp + filename,
                    Arguments = arguments,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = false,
                    RedirectStandardInput = false,
                    Verb = "runas",
                    WindowStyle = ProcessWindowStyle.Hidden

                };

                Process proc = new Process
                {
                    StartInfo = procInfo,

                };




                proc.Start();
                return proc.Id;

            }
            catch (Exception exc)
            {
                if (errorquest != null)
                    errorquest(exc);
            }

            // Reached only when Start threw; -1 is how callers tell this failure apart from a real
            // process id.
            return -1;
        }
        /// <summary>
        /// Synchronous counterpart of DoShellExecuteCommandErrorResultHandler. It uses the same
        /// two-stream read and the same fallback from blank output to error text, but returns the
        /// text and lets exceptions propagate. Unlike DoShellExecuteCommandWithResultNonThread, it
        /// keeps the text even when the exit code is non-zero.
        /// </summary>
        public static string DoShellExecuteCommandBlockingUIAsString(string pathMamp, string filename, string arguments)
        {
            try
            {
                Process proc = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = pathMamp + filename,
                        Arguments = arguments,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError= true,
                        Verb = "runas",
                        WindowStyle = ProcessWindowStyle.Hidden
                    }
                };

                proc.Start();
                string output = string.Empty;
                string erroroutput = string.Empty;


                do
                {
                    // Standard error is read on its own task while standard output is drained, so
                    // neither pipe can fill and stall the tool.
                    var errorRead = proc.StandardError.ReadToEndAsync();
                    output += proc.StandardOutput.ReadToEnd();
                    erroroutput += errorRead.Result;
                } while (!proc.HasExited);

                if (string.IsNullOrEmpty(output) || string.IsNullOrWhiteSpace(output))
                    output = erroroutput;    

                return output;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }


        /// <summary>
        /// Runs the mysql client at executable against server and port, and has it execute the SQL
        /// script in filename through its "\." source command. The client runs with -C
        /// (compression) and -B (batch mode). The call blocks until the client exits and returns
        /// its exit code, where 0 means success.
        /// </summary>
        public static int RunMySql(string server, int port, string user, string password, string database, string filename, string executable)
        {
            string commandTemplate = "-C -B --host={0} -P {1} --user={2} --password={3} -e \"\\. {4}\"";

            string command = string.Format(
                 commandTemplate, server, port, user, password, filename);

            // A blank password becomes "root" before the arguments are built below.
            if (string.IsNullOrWhiteSpace(password))
                password = "root";

            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = executable;
            // server, user and password pass through QuoteArgument, but filename is placed
            // unescaped inside the -e quotes, so it must not contain a double quote. Example:
            // localhost, 3306, root and a blank password give --host="localhost" -P3306
            // --user="root" --password="root".
            psi.Arguments = String.Format(
                " -C -B --host={0} -P{1} --user={2} --password={3} -e \"\\. {4}\"",
                QuoteArgument(server), port, QuoteArgument(user), QuoteArgument(password), filename);
            psi.ErrorDialog = false;
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            psi.WorkingDirectory = Environment.CurrentDirectory;

            // Start.
            Process proc = Process.Start(psi);

            // Events.
            proc.OutputDataReceived += (object o, DataReceivedEventArgs e) => { };
            // The handlers discard everything; they exist so the asynchronous reads below drain
            // both pipes and the client never blocks on a full one.
            proc.ErrorDataReceived += (object o, DataReceivedEventArgs e) => { };

            proc.BeginErrorReadLine();
            proc.BeginOutputReadLine();

            // Closing standard input gives the client end-of-file there, so it cannot wait for
            // interactive input.
            proc.StandardInput.Close();
            proc.WaitForExit();
            return proc.ExitCode;


        }

        /// <summary>
        /// Wraps value in double quotes following the Windows command-line parsing rules.
        /// Backslashes are doubled only where they come before a double quote or the closing quote,
        /// and each embedded quote gets one escaping backslash. Null becomes an empty quoted
        /// argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
                return "\"\"";

            StringBuilder builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Pending backslashes before a quote are doubled and one more escapes the quote;
                // before any other character they are kept as they were. For example, a"b gives
                // "a\"b", and a\b stays "a\b".
                builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                builder.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the last one cannot escape the closing quote;
            // for example, x\ becomes "x\\".
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }
    }

}
