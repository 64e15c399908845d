/*
 * xUnit makes a fresh instance for each test, so each test has its own pipe name and launcher,
 * which Dispose ends. The constructor returns only once the launcher has connected to both pipes.
 * Tests then write JSON lines into the In pipe and use Expect to wait for the window lines the
 * example prints.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Xunit;

// Each test is the program at the other end of the pipes; it runs the example in a terminal.
public class LauncherTests : IDisposable
{
    private readonly NamedPipeServerStream _in;
    private readonly NamedPipeServerStream _out;
    private readonly StreamWriter _writer;
    private readonly Process _launcher;
    private string _output = "";

    public LauncherTests()
    {
        var name = "test" + Guid.NewGuid().ToString("N");
        _in = new NamedPipeServerStream(name + "-In", PipeDirection.Out);
        _out = new NamedPipeServerStream(name + "-Out", PipeDirection.In);
        var command = $"dotnet {typeof(Launcher).Assembly.Location} --pipename {name}";
        // script runs the command in a pseudo-terminal, so the launcher reads keys from a console;
        // -q hides script's own messages, -f flushes output at once, and /dev/null discards the
        // transcript.
        _launcher = Process.Start(new ProcessStartInfo("script", ["-qfc", command, "/dev/null"])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        });
        _launcher.OutputDataReceived += (sender, e) => _output += e.Data + "\n";
        _launcher.BeginOutputReadLine();
        _in.WaitForConnection();
        _out.WaitForConnection();
        _writer = new StreamWriter(_in) { AutoFlush = true };
    }

    public void Dispose()
    {
        // Killing the whole tree ends the dotnet child as well as script.
        _launcher.Kill(true);
        _in.Dispose();
        _out.Dispose();
    }

    private void Expect(string text)
    {
        // Polls for up to ten seconds; on failure the message shows all output so far.
        Assert.True(SpinWait.SpinUntil(() => _output.Contains(text), 10000), _output);
    }

    [Fact]
    public void StartShowsZeroPercent()
    {
        Expect("0% |  |  | ");
    }

    [Fact]
    public void ProgressMovesToItsTargetAndStays()
    {
        _writer.WriteLine("{\"type\":\"progress\",\"percent\":0.5,\"downloadSpeed\":2.5}");
        Expect("50% | 2.5MB/s");
        Thread.Sleep(500);
        _writer.WriteLine("{\"type\":\"progress\",\"percent\":0.5,\"downloadSpeed\":0}");
        Expect("50% | Connecting...");
        // The shown percent must reach 50 and not pass it, even after another half second.
        Assert.DoesNotContain("51%", _output);
    }

    [Fact]
    public void ErrorShowsMessageAndLogFileText()
    {
        // An error with an empty message and a blank line come first; seeing the later speed
        // proves reading went on, and no F3 text proves the log prompt stayed hidden without a
        // logs path.
        _writer.WriteLine("{\"type\":\"error\",\"message\":\"\"}");
        _writer.WriteLine();
        _writer.WriteLine("{\"type\":\"progress\",\"downloadSpeed\":2.5}");
        Expect("2.5MB/s");
        Assert.DoesNotContain("F3", _output);
        _writer.WriteLine("{\"type\":\"error\",\"message\":\"Download failed\",\"logs\":\"/tmp\"}");
        Expect("Download failed | Press F3");
    }

    [Fact]
    public void F3StartsTheLogs()
    {
        var logs = Path.GetTempFileName();
        File.WriteAllText(logs, $"#!/bin/sh\ntouch {logs}.mark\n");
        File.SetUnixFileMode(logs, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        _writer.WriteLine($"{{\"type\":\"progress\",\"logs\":\"{logs}\"}}");
        Expect("Read line");
        // ESC O R is the terminal sequence for F3, which ReadKey in the example reports as
        // ConsoleKey.F3.
        _launcher.StandardInput.Write("\u001bOR");
        Assert.True(SpinWait.SpinUntil(() => File.Exists(logs + ".mark"), 10000));
    }

    [Fact]
    public void QuitEndsTheLauncher()
    {
        _writer.WriteLine("{\"type\":\"quit\"}");
        Assert.True(_launcher.WaitForExit(10000));
    }

    [Fact]
    public void OtherSideClosingEndsTheLauncher()
    {
        _in.Dispose();
        Expect("Underlying process terminated, exiting.");
        Assert.True(_launcher.WaitForExit(10000));
    }

    [Fact]
    public void ClosingTheWindowSendsQuit()
    {
        Expect("0%");
        // Byte 3 typed into the terminal is Ctrl+C, which raises the example's CancelKeyPress
        // handler, so it calls OnApplicationQuit, which must send quit on the Out pipe.
        _launcher.StandardInput.Write("\u0003");
        Assert.StartsWith("{\"type\":\"quit\"", new StreamReader(_out).ReadLine());
        Assert.True(_launcher.WaitForExit(10000));
    }
}
