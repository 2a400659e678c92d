// Stand-in of Facebook's Graph API and dialogs, as far as the game and FBCross use them: one
// stand-in user, the tokens the login dialog grants (with their scopes), and the Graph calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public class Graph
{
    public const string UserId = "10001";
    public const int TokenSeconds = 5183999;

    public class Grant
    {
        public string AppId;
        public HashSet<string> Scopes;
        public DateTime Expires;
    }

    static readonly Dictionary<string, object> User = new Dictionary<string, object>
    {
        { "id", UserId }, { "name", "Mario Rossi" }, { "first_name", "Mario" }, { "last_name", "Rossi" },
        { "email", "mario.rossi@example.com" }, { "link", "https://www.facebook.com/app_scoped_user_id/10001/" },
        { "birthday", "05/14/1990" }, { "hometown", new { id = "115", name = "Napoli" } }, { "location", new { id = "116", name = "Roma" } },
    };

    static readonly object[] Friends =
    {
        new { id = "10002", uid = "10002", name = "Luca Bianchi", installed = true, pic_square = "https://graph.facebook.com/picture/10002" },
        new { id = "10003", uid = "10003", name = "Giulia Verdi", installed = true, pic_square = "https://graph.facebook.com/picture/10003" },
    };

    static readonly string[] FriendIds = { "10002", "10003" };

    readonly Dictionary<string, Grant> tokens = new Dictionary<string, Grant>();
    readonly Dictionary<string, HashSet<string>> granted = new Dictionary<string, HashSet<string>>();
    int posts;

    /// <summary>The grant of a live token, else null.</summary>
    public Grant Check(string token)
    {
        lock (tokens) return token != null && tokens.TryGetValue(token, out var g) && g.Expires > DateTime.UtcNow ? g : null;
    }

    string NewToken(string appId, IEnumerable<string> scopes, int seconds)
    {
        var token = "FB" + Guid.NewGuid().ToString("N");
        lock (tokens) tokens[token] = new Grant { AppId = appId, Scopes = new HashSet<string>(scopes), Expires = DateTime.UtcNow.AddSeconds(seconds) };
        return token;
    }

    static IResult Error(string message, int status = 400, int code = 190)
    {
        return Results.Json(new { error = new { message, type = "OAuthException", code } }, statusCode: status);
    }

    static string Redirect(string uri, string separator, string pairs) { return uri + separator + pairs; }

    public void Map(WebApplication app)
    {
        // the login dialog: grants the scope to the app (adding to what the user granted it before)
        app.MapGet("/dialog/oauth", (HttpRequest r) =>
        {
            string appId = r.Query["client_id"], redirect = r.Query["redirect_uri"];
            if (string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(redirect)) return Results.BadRequest("client_id and redirect_uri are needed");
            var scopes = ((string)r.Query["scope"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            HashSet<string> all;
            lock (granted)
            {
                if (!granted.TryGetValue(appId, out all)) granted[appId] = all = new HashSet<string> { "public_profile" };
                all.UnionWith(scopes);
            }
            // The dialog's token gets the full TokenSeconds lifetime here, the same as an
            // exchanged one, and every requested scope is granted with no way to decline, unlike
            // Facebook, whose login dialog gives a short-lived token for the scopes the user
            // accepts.
            var token = NewToken(appId, all, TokenSeconds);
            return Results.Redirect(Redirect(redirect, "#", "access_token=" + token + "&expires_in=" + TokenSeconds));
        });

        app.MapGet("/dialog/feed", (HttpRequest r) =>
            Results.Redirect(Redirect(r.Query["redirect_uri"], "?", "post_id=" + UserId + "_" + (++posts))));

        // The request always goes to both fixed friends, whatever recipients the game asked for,
        // unlike Facebook's dialog, where the user picks them or the app names them.
        app.MapGet("/dialog/apprequests", (HttpRequest r) =>
            Results.Redirect(Redirect(r.Query["redirect_uri"], "?", "request=" + (++posts + 5000) + "&" +
                string.Join("&", FriendIds.Select((f, i) => "to%5B" + i + "%5D=" + f)))));

        app.MapGet("/oauth/access_token", (HttpRequest r) =>
        {
            var grant = Check(r.Query["fb_exchange_token"]);
            // Any non-empty client_secret passes and client_id is not read, unlike Facebook, which
            // checks the secret against the app.
            if (r.Query["grant_type"] != "fb_exchange_token" || grant == null || string.IsNullOrEmpty(r.Query["client_secret"]))
                return Error("Invalid exchange request");
            return Results.Text("access_token=" + NewToken(grant.AppId, grant.Scopes, TokenSeconds) + "&expires=" + TokenSeconds);
        });

        app.MapGet("/me", (HttpRequest r) =>
        {
            if (Check(r.Query["access_token"]) == null) return Error("Invalid OAuth access token.");
            var fields = Fields(r.Query["fields"]);
            if (fields.Count == 0) fields = new List<string> { "id", "name", "first_name", "last_name", "link", "hometown", "location" };
            var answer = new Dictionary<string, object>();
            foreach (var f in fields)
            {
                var name = f.Split('.', '(')[0];
                // No field needs a permission here, unlike Facebook, which returns email, birthday
                // or friends only when the token holds the matching scope.
                if (name == "friends") answer[name] = new { data = Friends };
                else if (User.TryGetValue(name, out var v)) answer[name] = v;
            }
            answer["id"] = UserId;
            return Results.Json(answer);
        });

        app.MapGet("/me/permissions", (HttpRequest r) =>
        {
            var grant = Check(r.Query["access_token"]);
            if (grant == null) return Error("Invalid OAuth access token.");
            return Results.Json(new { data = grant.Scopes.Select(s => new { permission = s, status = "granted" }) });
        });

        app.MapGet("/{id}/picture", (string id, HttpRequest r) =>
        {
            if (Check(r.Query["access_token"]) == null) return Error("Invalid OAuth access token.");
            int.TryParse(r.Query["width"], out int w); int.TryParse(r.Query["height"], out int h);
            if (w == 0) w = 50; if (h == 0) h = 50;
            if (r.Query["redirect"] == "false")
                return Results.Json(new { data = new { url = "https://graph.facebook.com/picture/" + UserId + "?width=" + w + "&height=" + h, is_silhouette = false } });
            return StandInServer.Png(w, h);
        });

        app.MapGet("/picture/{id}", (string id, HttpRequest r) =>
        {
            int.TryParse(r.Query["width"], out int w); int.TryParse(r.Query["height"], out int h);
            return StandInServer.Png(w == 0 ? 50 : w, h == 0 ? 50 : h);
        });

        app.MapGet("/me/friends", (HttpRequest r) =>
        {
            var grant = Check(r.Query["access_token"]);
            if (grant == null) return Error("Invalid OAuth access token.");
            if (!grant.Scopes.Contains("user_friends")) return Error("Requires user_friends permission", 403, 200);
            return Results.Json(new { data = Friends });
        });

        app.MapGet("/me/invitable_friends", (HttpRequest r) =>
        {
            var grant = Check(r.Query["access_token"]);
            if (grant == null) return Error("Invalid OAuth access token.");
            int.TryParse(r.Query["limit"], out int limit);
            var invitable = Enumerable.Range(1, 30).Select(i => new { id = "inv" + i, name = "Invitable Friend " + i });
            return Results.Json(new { data = invitable.Take(limit > 0 ? limit : 25) });
        });

        app.MapPost("/me/feed", (HttpRequest r) => Post(r, !string.IsNullOrEmpty(r.Query["message"]) || !string.IsNullOrEmpty(r.Query["link"])));
        app.MapPost("/me/photos", async (HttpRequest r) =>
        {
            var form = r.HasFormContentType ? await r.ReadFormAsync() : null;
            return Post(r, form?.Files["source"]?.Length > 0);
        });
    }

    IResult Post(HttpRequest r, bool hasContent)
    {
        var grant = Check(r.Query["access_token"]);
        if (grant == null) return Error("Invalid OAuth access token.");
        if (!grant.Scopes.Contains("publish_actions")) return Error("Requires publish_actions permission", 403, 200);
        if (!hasContent) return Error("Nothing to post", 400, 100);
        int id = ++posts;
        return Results.Json(new { id = UserId + "_" + id, post_id = UserId + "_" + id });
    }

    /// <summary>The top-level names of a fields list: "a,b.limit(5).fields(c,d)" gives a and b.limit(5).fields(c,d).</summary>
    static List<string> Fields(string fields)
    {
        var result = new List<string>();
        if (string.IsNullOrEmpty(fields)) return result;
        int depth = 0, start = 0;
        for (int i = 0; i <= fields.Length; i++)
        {
            if (i == fields.Length || (fields[i] == ',' && depth == 0)) { result.Add(fields.Substring(start, i - start)); start = i + 1; }
            else if (fields[i] == '(') depth++;
            else if (fields[i] == ')') depth--;
        }
        return result;
    }

    /// <summary>The stand-in user's profile, for the backend's external logins.</summary>
    public static string Email { get { return (string)User["email"]; } }
    public static string Name { get { return (string)User["name"]; } }
}
