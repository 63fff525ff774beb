// Stand-in for the game client, which does not exist here: writes the arguments it was started
// with to args.txt beside it and to standard output, then exits.
using System;
using System.IO;

internal static class GameClient
{
    static void Main(string[] args)
    {
        string line = string.Join(" ", args);
        File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "args.txt"), line);
        Console.WriteLine(line);
    }
}
