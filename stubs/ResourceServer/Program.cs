// Stand-in for the resource server: the console program, ResourceServer <data folder> <port>.
using System;
using System.Threading;

namespace ResourceServerStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ResourceServer <data folder> <port>");
                return 2;
            }

            ResourceServer server = new ResourceServer(args[0], int.Parse(args[1]));
            server.Start();
            Console.WriteLine("Resource server on " + server.BaseAddress + " serving " + args[0]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
