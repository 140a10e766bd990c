// Stand-in game server: the scenario library (manifest, stream_scenario, ratings, scores).
using System;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public partial class GameServer
    {
        // The library's answer to a method, or null when the method is not the library's.
        IResult Library(HttpContext context, string method, Func<string, string> F, Account user)
        {
            switch (method)
            {
                case "manifest":
                    return Results.Text("<scenarios></scenarios>", "text/xml");
            }
            return null;
        }
    }
}
