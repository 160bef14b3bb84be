// Stand-in for the BridaRo "T3 OPEN" gateway: runs the Gateway on 127.0.0.1 until Enter (or for SECONDS).
using System;
using System.Threading;

namespace T3OpenGateway
{
    public static class Program
    {
        /// <summary>T3OpenGateway [TCP_PORT [HTTP_PORT [SECONDS]]] (defaults 5333, 8333, until Enter).</summary>
        public static int Main(string[] args)
        {
            int tcp = args.Length > 0 ? int.Parse(args[0]) : 5333;
            int http = args.Length > 1 ? int.Parse(args[1]) : 8333;
            using (var gateway = new Gateway(tcp, http))
            {
                Console.WriteLine("T3 OPEN stand-in: TCP 127.0.0.1:{0}, HTTP http://127.0.0.1:{1}/T3OPEN/", gateway.TcpPort, gateway.HttpPort);
                if (args.Length > 2) Thread.Sleep(int.Parse(args[2]) * 1000);
                else Console.ReadLine();
            }
            return 0;
        }
    }
}
