// The stand-in for the phone (not a real device), as a console program: it starts the app, prints
// its first screen, then reads commands from standard input, one a line, and prints what the phone
// shows after each (see Commands.cs for the commands). Lines starting with # are comments.
//   ORDERHUB_URL=http://127.0.0.1:5080/chat dotnet run --project stubs/Host
using System.Text;
using SelbeZo.Host;

Console.OutputEncoding = Encoding.UTF8;
bool finished = false;
// The app ends the process itself when the user closes it (Android's KillProcess stand-in).
AppDomain.CurrentDomain.ProcessExit += (_, _) =>
{
    if (!finished)
        Console.WriteLine("EXIT (the app ended the process)");
};

if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ORDERHUB_URL")))
    Console.Error.WriteLine("note: ORDERHUB_URL is not set; the app uses its default order server address.");

using (var phone = Phone.Start())
{
    Console.Write(phone.Output);
    string? line;
    while ((line = Console.ReadLine()) != null)
    {
        var command = line.Trim();
        if (command.Length == 0 || command.StartsWith('#'))
            continue;
        if (command is "quit" or "exit")
            break;
        Console.WriteLine();
        if (Console.IsInputRedirected)
            Console.WriteLine("> " + command);
        Console.Write(phone.Do(command));
    }
}
finished = true;
