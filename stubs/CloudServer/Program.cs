/*
 * Start of the stand-in cloud API server: serves the given accounts on 127.0.0.1 at the given port.
 */
using System;
using System.Collections.Generic;

namespace CloudServer
{
    public static class Program
    {
        /// <summary>
        /// CloudServer port loginName password [loginName password ...]
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 3 || args.Length % 2 == 0 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: CloudServer <port> <loginName> <password> [<loginName> <password> ...]");
                return 2;
            }
            Dictionary<string, string> accounts = new Dictionary<string, string>();
            for (int i = 1; i < args.Length; i += 2)
            {
                accounts[args[i]] = args[i + 1];
            }
            CloudApiServer server = new CloudApiServer(accounts, 1800).Start(port);
            Console.WriteLine("Cloud server listening on " + server.Url);
            server.WaitForShutdown();
            return 0;
        }
    }
}
