// Stand-in for the game's server, run on its own: starts GameServer.Server on 127.0.0.1 until Ctrl+C.
// Settings (command line, else environment, else default):
//   --port N      GAMESERVER_PORT     8085
//   --content DIR GAMESERVER_CONTENT  none (no content offered)
//   --secret S    GAMESERVER_SECRET   "secret"  (must equal BackendSettings' _secretKey)
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = int.Parse(Setting(args, "--port", "GAMESERVER_PORT", "8085"));
            var content = Setting(args, "--content", "GAMESERVER_CONTENT", null);
            var secret = Setting(args, "--secret", "GAMESERVER_SECRET", "secret");

            var server = new Server();
            server.Start(port, content, secret);
            Console.WriteLine("GameServer: listening on " + server.Url + ", content from " + (content ?? "(none)"));

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
        }

        /// <summary>The value after option on the command line, else the environment variable, else the default.</summary>
        public static string Setting(string[] args, string option, string environmentVariable, string defaultValue)
        {
            var index = Array.IndexOf(args, option);
            if (index >= 0 && index + 1 < args.Length) return args[index + 1];
            return Environment.GetEnvironmentVariable(environmentVariable) ?? defaultValue;
        }
    }
}
