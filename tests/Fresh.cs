using System;
using System.IO;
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

    public static void Start()
    {
        StandIn.Output = line => { };
        StandIn.Reset();
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        PlayerPrefs.Reload();
        UnityEngine.Random.InitState(7);
    }

    /// <summary>A new start of the application: what is in memory is gone, the saved prefs stay.</summary>
    public static void Restart()
    {
        StandIn.Reset();
        PlayerPrefs.Reload();
    }
}
