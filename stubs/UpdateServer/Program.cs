// Starts the update server stand-in from the command line:
//   UpdateServer.exe <packagesFolder> [port]
// prints the address to put in the program's UpdateServerAddress setting and serves until
// Enter is pressed or its input ends.
using System;

namespace UpdateServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.WriteLine(@"Usage: UpdateServer.exe <packagesFolder> [port]");
                return 1;
            }
            using (var server = args.Length == 2 ? new UpdateServerStandIn(args[0], int.Parse(args[1])) : new UpdateServerStandIn(args[0]))
            {
                server.Start();
                Console.WriteLine(server.BaseUrl);
                Console.ReadLine();
            }
            return 0;
        }
    }
}
