// Stand-in game server: the pharmacy product databases and drug forms.
using System;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public partial class GameServer
    {
        // The products' answer to a method, or null when the method is not a product one.
        IResult Products(HttpContext context, string method, Func<string, string> F, Account user)
        {
            switch (method)
            {
                case "products/manifest":
                    return Results.Text("<databases></databases>", "text/xml");
                case "products/forms_version":
                    return Json(new { version = 0 });
                case "products/forms":
                    return Results.Text("<forms version=\"0\"></forms>", "text/xml");
            }
            return null;
        }
    }
}
