using System;
using System.IO;

// The program: starts the game in the kingdom scene and runs typed commands, one a line, from
// standard input or from the file given as the first argument.
public static class Program
{
    public static int Main(string[] args)
    {
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        GameHost.Start();
        GameHost.log.ForEach(Console.WriteLine);
        Console.WriteLine(GameHost.Run("show"));
        string line;
        while ((line = input.ReadLine()) != null)
        {
            if (line.Trim() == "quit") break;
            Console.WriteLine("> " + line);
            string output = GameHost.Run(line);
            if (output.Length > 0) Console.WriteLine(output);
        }
        return 0;
    }
}
