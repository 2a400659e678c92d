// Plain stand-in of the servers the game talks to, in one app that keeps its state in memory:
// the game's backend (accounts, rooms, tables, moves, charts), the game-services site (the other
// games), and Facebook's Graph API and dialogs, with one stand-in Facebook user.
// The game reaches it through STANDIN_SERVER, keeping each request's path and query.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

public static class StandInServer
{
    public static void Main(string[] args)
    {
        Build(args).Run();
    }

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var backend = new Backend();
        var facebook = new Graph();

        // Graph and dialog paths may carry a version (/v2.2/me): it is dropped.
        app.Use((context, next) =>
        {
            var m = Regex.Match(context.Request.Path.Value ?? "", @"^/v\d+\.\d+(/.*)$");
            if (m.Success) context.Request.Path = m.Groups[1].Value;
            return next(context);
        });
        app.UseRouting();
        backend.Map(app, facebook);
        facebook.Map(app);

        var games = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "games.json"));
        app.MapGet("/api/Platforms/{id:int}", (int id) => id == 4 ? Results.Text(games, "application/json") : Results.NotFound());
        app.MapGet("/Image/Index/{id:int}", (int id) => Png(64, 64));
        return app;
    }

    /// <summary>A blank PNG image of the given size.</summary>
    public static IResult Png(int width, int height)
    {
        using var image = new Image<Rgba32>(Math.Clamp(width, 1, 2048), Math.Clamp(height, 1, 2048), new Rgba32(200, 200, 200, 255));
        var ms = new MemoryStream();
        image.SaveAsPng(ms);
        return Results.Bytes(ms.ToArray(), "image/png");
    }

    public static string Form(this HttpRequest request, string key)
    {
        return request.HasFormContentType ? request.Form[key].FirstOrDefault() : null;
    }
}
