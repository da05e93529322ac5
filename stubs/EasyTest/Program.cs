// Stand-in for the main program EasyTest.exe, which is not part of this project:
// it says that it started and, given "server user password", makes the update call that the main program makes when it starts.
using System;
using System.Collections.Generic;
using UpdateThread;

static class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine("EasyTest started");
        if (args.Length == 3)
            UpdateForStatic.StartThread(new List<string>(args));
    }
}
