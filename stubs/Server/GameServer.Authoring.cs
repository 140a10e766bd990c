// Stand-in game server: authoring (uploads, collaborators, moderation).
using System;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public partial class GameServer
    {
        // The authoring answer to a method, or null when the method is not an authoring one.
        IResult Authoring(HttpContext context, string method, Func<string, string> F, Account user) => null;
    }
}
