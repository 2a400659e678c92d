using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A new start of the engine stand-in for each test: no objects, empty PlayerPrefs in a folder of
/// the test run's own, and a fixed random seed.
/// </summary>
static class Fresh
{
    static Fresh()
    {
        Environment.SetEnvironmentVariable("STANDIN_DATA", Path.Combine(Path.GetTempPath(), "scopa-tests-" + Guid.NewGuid().ToString("N")));
    }

    static Microsoft.AspNetCore.Builder.WebApplication server;

    /// <summary>Starts the stand-in server once, on a free loopback port, and points STANDIN_SERVER at it.</summary>
    public static string Online()
    {
        if (server == null)
        {
            Environment.SetEnvironmentVariable("STANDIN_SEED", "7");
            server = StandInServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
            server.StartAsync().Wait();
            Environment.SetEnvironmentVariable("STANDIN_SERVER", server.Urls.First());
        }
        return server.Urls.First();
    }

    /// <summary>Runs the steps with every request going to the given base URL instead of the stand-in server.</summary>
    public static void Against(string server, Action steps)
    {
        var online = Environment.GetEnvironmentVariable("STANDIN_SERVER");
        Environment.SetEnvironmentVariable("STANDIN_SERVER", server);
        try { steps(); }
        finally { Environment.SetEnvironmentVariable("STANDIN_SERVER", online); }
    }

    /// <summary>A base URL where nothing listens: the device is offline.</summary>
    public const string Offline = "http://127.0.0.1:1";

    /// <summary>What the stand-in printed since the last start.</summary>
    public static readonly List<string> Printed = new List<string>();

    public static void Start()
    {
        StandIn.Output = Printed.Add;
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        Restart();
        UnityEngine.Random.InitState(7);
    }

    /// <summary>A new start of the application: what is in memory is gone, the saved prefs stay.</summary>
    public static void Restart()
    {
        StandIn.Reset();
        Facebook.FB.Logout();
        FBC.Core.FBCross.Dispose();
        Common.ScopaAsso = Common.Scientifico = false;
        Common.numberOfPlayers = 2;
        Common.GameMode = GameModes.SINGLEPLAYER;
        typeof(DordaNixUniversalServerScript).GetField("token", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        typeof(FacebookHandler).GetField("_isInitialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        PlayerPrefs.Reload();
        Settings.InitializeSettings();
        Printed.Clear();
    }

    /// <summary>Starts the host at the scene, then runs its commands.</summary>
    public static void Host(string scene, params string[] commands)
    {
        global::Host.Start(scene);
        Run(commands);
    }

    public static void Run(params string[] commands)
    {
        foreach (var c in commands) global::Host.Command(c);
    }

    public static bool Saw(string line) { return Printed.Contains(line); }
    public static int Count(string line) { return Printed.Count(l => l == line); }
}
