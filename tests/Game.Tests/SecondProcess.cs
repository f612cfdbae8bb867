using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Game.Tests
{
    // A second game process, for tests between two games on this machine. The test starts this test
    // assembly again under this machine's dotnet with a scenario: a static `int Name(string[] args)` of a
    // test class, which Main runs in the new process. The scenario tells the test what it saw with
    // Report; everything else it prints is the game's log. It ends when the test disposes of it or the
    // test's process ends.
    sealed class SecondProcess : IDisposable
    {
        static int Main(string[] args)
        {
            new Thread(() => { Console.In.ReadToEnd(); Environment.Exit(2); }) { IsBackground = true }.Start();
            string[] scenario = args[0].Split('.');
            MethodInfo run = typeof(SecondProcess).Assembly.GetType(typeof(SecondProcess).Namespace + "." + scenario[0])
                .GetMethod(scenario[1], BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return (int)run.Invoke(null, new object[] { args[1..] });
        }

        internal static void Report(string line) { Console.Out.WriteLine("> " + line); }

        readonly Process process;
        readonly BlockingCollection<string> reports = new BlockingCollection<string>();
        readonly StringWriter log = new StringWriter();

        // Starts the scenario with its own folder of saved files.
        internal SecondProcess(Func<string[], int> scenario, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo(Environment.ProcessPath);
            start.ArgumentList.Add("exec");
            start.ArgumentList.Add(typeof(SecondProcess).Assembly.Location);
            start.ArgumentList.Add(scenario.Method.DeclaringType.Name + "." + scenario.Method.Name);
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            start.RedirectStandardInput = start.RedirectStandardOutput = start.RedirectStandardError = true;
            start.Environment["GAME_PERSISTENT_DATA"] = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            process = new Process { StartInfo = start };
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null)
                    reports.CompleteAdding();
                else if (e.Data.StartsWith("> "))
                    reports.Add(e.Data.Substring(2));
                Log(e.Data);
            };
            process.ErrorDataReceived += (s, e) => Log(e.Data);
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        void Log(string line)
        {
            lock (log)
                log.WriteLine(line);
        }

        // The next report, or null when none came in time or the process has ended.
        internal string Next(double timeout = 0)
        {
            string line;
            return reports.TryTake(out line, TimeSpan.FromSeconds(timeout)) ? line : null;
        }

        internal bool Ended { get { return reports.IsCompleted; } }

        // What the process printed so far.
        public override string ToString()
        {
            lock (log)
                return log.ToString();
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill(true);
            process.Dispose();
        }
    }
}
