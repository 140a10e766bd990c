// The start: builds the game's first scene, starts the stand-in server (unless SIM_SERVER_REDIRECT
// is given), runs frames and reads one typed action a line from standard input.
using System;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var game = args.Length > 0 ? args[0] : "pharmacy";
            if (game != "pharmacy" && game != "hospital")
            {
                Console.WriteLine("Usage: dotnet run --project host -- pharmacy|hospital");
                return 1;
            }
            var server = Environment.GetEnvironmentVariable("SIM_SERVER_REDIRECT") == null ? Scenes.StartServer() : null;
            if (server != null) Console.WriteLine("Stand-in game server on " + server.Url);
            Scenes.Load(game);
            var actions = new Actions();
            actions.Settle(1f);
            string line;
            while (!Application.quitRequested && (line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                try { Console.Write(actions.Run(line)); }
                catch (Exception e) { Console.WriteLine("! " + e.Message); }
            }
            server?.Stop();
            return 0;
        }
    }
}
