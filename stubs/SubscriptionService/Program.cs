// Starts the subscription sign-in service stand-in from the command line:
//   SubscriptionService.exe [port]
// prints the address to put in the program's sign-in settings and serves until Enter is
// pressed or its input ends.
using System;

namespace SubscriptionService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length > 1)
            {
                Console.WriteLine(@"Usage: SubscriptionService.exe [port]");
                return 1;
            }
            using (var service = args.Length == 1 ? new SubscriptionServiceStandIn(int.Parse(args[0])) : new SubscriptionServiceStandIn())
            {
                service.Start();
                Console.WriteLine(service.BaseUrl);
                Console.ReadLine();
            }
            return 0;
        }
    }
}
