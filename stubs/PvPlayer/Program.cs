// Stand-in for pvPlayer, the video player that ElviNex's PVPlayerClient opens folders in: it lists
// the folder it is started with (--address "<folder>"), then, again and again, connects as a client
// of the pipe "pvplayer_pipe", reads one path (UTF-16, ending with \0) and lists that folder.
using System.IO.Pipes;
using System.Text;

var address = Array.IndexOf(args, "--address");
if (address >= 0 && address + 1 < args.Length) Show(args[address + 1]);

while (true)
{
    using var pipe = new NamedPipeClientStream(".", "pvplayer_pipe", PipeDirection.InOut);
    pipe.Connect();
    using var reader = new StreamReader(pipe, Encoding.Unicode);
    try
    {
        Show(reader.ReadToEnd().Split('\0')[0]);
    }
    catch (IOException)
    {
        // Connected to a pipe that closed before it sent a path: wait for the next one.
    }
}

static void Show(string folder)
{
    if (!Directory.Exists(folder))
    {
        Console.WriteLine($"{folder}: the folder does not exist");
        return;
    }
    Console.WriteLine(folder);
    foreach (var file in Directory.GetFiles(folder)) Console.WriteLine("  " + Path.GetFileName(file));
}
