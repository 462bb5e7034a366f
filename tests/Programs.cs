/*
 * Starts a child process with all three standard streams redirected and collects its stdout and
 * stderr lines into one locked buffer as they arrive. Run blocks until the child ends, WaitFor
 * polls the buffer for text, WriteLine feeds stdin, and WaitForExit waits with a time limit.
 * Executables are found by climbing from the test's build folder to the folder holding
 * Helpers.slnx, then going down into the project's bin folder for the same configuration. Dispose
 * kills a child that is still running, so a using block ends any service started for a test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

/// <summary>
/// Runs the programs as the README starts them, from their own build folders, under mono.
/// </summary>
internal sealed class Programs : IDisposable
{
    private static readonly DirectoryInfo BuildDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
    /// <summary>
    /// The parent of the test's output folder names the configuration; for example,
    /// .../bin/Debug/&lt;framework&gt;/ gives Debug.
    /// </summary>
    private static readonly string Configuration = BuildDir.Parent.Name;

    private readonly Process process;
    private readonly StringBuilder output = new StringBuilder();

    /// <summary>
    /// The exe that the project in the given folder, from the repository root, builds.
    /// </summary>
    public static string Exe(string projectDir, string exeName)
    {
        var root = BuildDir;
        // Climbs one folder at a time until it reaches the folder holding Helpers.slnx, taken as
        // the repository root.
        while (!File.Exists(Path.Combine(root.FullName, "Helpers.slnx")))
        {
            root = root.Parent;
        }
        // For example, "002_IntelCst/src/ICstHelper" under Debug gives
        // <root>/002_IntelCst/src/ICstHelper/bin/Debug/net48/ICstHelper.exe, so tests only find
        // builds of their own configuration.
        return Path.Combine(root.FullName, projectDir, "bin", Configuration, "net48", exeName);
    }

    private Programs(string fileName, string arguments, string workingDirectory, IDictionary<string, string> environment)
    {
        var start = new ProcessStartInfo(fileName, arguments)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = workingDirectory ?? Environment.CurrentDirectory,
        };
        // Mono then writes Trace output to stdout, so trace lines land in the captured output as
        // well.
        start.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
        // Variables given by the caller are set afterwards and can override this one; null means
        // none are given.
        foreach (var variable in environment ?? new Dictionary<string, string>())
        {
            start.EnvironmentVariables[variable.Key] = variable.Value;
        }
        process = new Process { StartInfo = start };
        // Both handlers run on reader threads and share one lock, so stdout and stderr lines
        // interleave in arrival order. At the end of each stream, e.Data is null and AppendLine
        // adds an empty line.
        process.OutputDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
        process.ErrorDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
        process.Start();
        // Reading starts straight after Start, so a chatty child does not stall on a full pipe
        // buffer.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public static Programs Start(string fileName, string arguments, string workingDirectory = null, IDictionary<string, string> environment = null)
    {
        return new Programs(fileName, arguments, workingDirectory, environment);
    }

    /// <summary>
    /// Runs the program to its end and gives its exit code and all it wrote.
    /// </summary>
    public static (int ExitCode, string Output) Run(string fileName, string arguments, string workingDirectory = null, IDictionary<string, string> environment = null)
    {
        using (var program = Start(fileName, arguments, workingDirectory, environment))
        {
            // The tuple is evaluated left to right, so the child has exited before Output is read,
            // and Dispose then has nothing to kill.
            return (program.WaitForExit(), program.Output);
        }
    }

    public string Output
    {
        // Returns a snapshot taken under the same lock the output handlers use.
        get { lock (output) { return output.ToString(); } }
    }

    public void WriteLine(string line)
    {
        process.StandardInput.WriteLine(line);
        // Flushed so the child receives the line now rather than when the buffer fills.
        process.StandardInput.Flush();
    }

    /// <summary>
    /// Waits until the program has written the text, and fails when it doesn't within 30 s.
    /// </summary>
    public void WaitFor(string text)
    {
        // Searches all output so far, so text written before this call also counts. The check runs
        // every 100 ms and gives up once waited passes 30000.
        for (int waited = 0; !Output.Contains(text); waited += 100)
        {
            if (waited > 30000)
            {
                throw new TimeoutException($"'{text}' not seen in:\n{Output}");
            }
            Thread.Sleep(100);
        }
    }

    public int WaitForExit()
    {
        if (!process.WaitForExit(60000))
        {
            throw new TimeoutException("Still running after 60 s:\n" + Output);
        }
        // The parameterless wait lets the asynchronous stdout and stderr readers finish, so Output
        // is complete once this returns.
        process.WaitForExit();
        return process.ExitCode;
    }

    public void Dispose()
    {
        // A child that has already exited is only disposed; a running one is killed and waited for
        // first.
        if (!process.HasExited)
        {
            process.Kill();
            process.WaitForExit();
        }
        process.Dispose();
    }
}
