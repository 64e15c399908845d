// Stand-in for the program that starts the launcher and owns its pipes: it creates NAME-In and
// NAME-Out, sends each line typed into it to the launcher and prints each line the launcher sends.
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;

var toLauncher = new NamedPipeServerStream(args[0] + "-In", PipeDirection.Out);
var fromLauncher = new NamedPipeServerStream(args[0] + "-Out", PipeDirection.In);
toLauncher.WaitForConnection();
fromLauncher.WaitForConnection();

var reader = new StreamReader(fromLauncher);
_ = Task.Run(() =>
{
    string received;
    while ((received = reader.ReadLine()) != null)
    {
        Console.WriteLine(received);
    }
});

var writer = new StreamWriter(toLauncher) { AutoFlush = true };
string typed;
while ((typed = Console.ReadLine()) != null)
{
    writer.WriteLine(typed);
}
toLauncher.Dispose();
fromLauncher.Dispose();
