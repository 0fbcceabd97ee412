// Stand-in server program for the outside services the project calls (not rebuilt): the account
// web API (/v1/auth, /v1/users/{sid}, /v1/facebook_auth, /v1/google_auth, /v1/client_ip), the Azure
// Mobile Services custom APIs (/api/insertuser, registercomputer5, listcomputers,
// deleteusercomputers2, deleteusercomputer2), the remote command hub ProxyCommandHub (SignalR, under
// /signalr) and the UserVoice ticket API (/api/v1/tickets.json), all on one localhost port.
// It answers from the accounts, PCs and tickets it holds in memory (Store.cs), and has paths under
// /standin/ to read what it holds and to make the hub call a registered server.
//
//     mono ServiceStandIn.exe PORT [FILE]
//
// FILE holds accounts and PCs to start with, in the form /standin/state answers. It runs until Enter.
using System;
using System.IO;
using Microsoft.Owin.Hosting;
using Owin;

namespace ServiceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: ServiceStandIn.exe PORT [FILE]");
                return 2;
            }
            if (args.Length > 1)
                Store.Load(File.ReadAllText(args[1]));
            using (WebApp.Start<Startup>("http://localhost:" + port + "/"))
            {
                Console.WriteLine("Service stand-in on http://localhost:" + port + "/ until Enter");
                Console.ReadLine();
            }
            return 0;
        }
    }

    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            app.MapSignalR();
            app.Use<ServiceApi>();
        }
    }
}
