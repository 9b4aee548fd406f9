// Stand-in for the hardware driver board: run behind socat, its standard input and output are the
// serial line. It answers the handshake with the driver version the studio expects (or the one
// given as the first argument; a second argument "listenOnly" makes it refuse commands) and
// acknowledges every other command with OK, echoing what it got to standard error.
using System;

namespace Driver
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string version = args.Length > 0 ? args[0] : "0.4.0a";
            bool listenOnly = args.Length > 1 && args[1] == "listenOnly";
            var output = Console.Out;

            output.Write("boot\n");
            output.Flush();
            Console.Error.WriteLine("driver " + version + (listenOnly ? " (listen only)" : "") + " ready");

            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                line = line.TrimEnd('\r');
                if (line.Length == 0)
                {
                    continue;
                }
                Console.Error.WriteLine("got: " + line);

                string[] fields = line.Split(',');
                if (fields[0] == "hello" && fields.Length > 1)
                {
                    output.Write("hello," + version + "," + fields[1] + (listenOnly ? ",listenOnly" : "") + "\n");
                }
                else
                {
                    output.Write("OK\n");
                }
                output.Flush();
            }
            Console.Error.WriteLine("driver: line closed");
            return 0;
        }
    }
}
