using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BGC.Audio;
using Stimuli.DichoticSentences;
using Stimuli.DigitSequence;
using Stimuli.SpatialRelease;
using UnityEngine;
using Xunit;

// The scene, the player and the module libraries are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Module audio for the tests. The module libraries keep the folder of the first data path they
/// see, so one data path is set for the whole run before any test, and files go to their folders.
/// </summary>
public static class TestModules
{
    [ModuleInitializer]
    internal static void Initialize()
    {
        Environment.SetEnvironmentVariable("APP_DATA_PATH", Path.Combine(Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString("N")));
        DigitSequenceLibrary.Initialize();
        DichoticSentencesLibrary.Initialize();
        SpatialReleaseLibrary.Initialize();
    }

    /// <summary>
    /// A new scene, as the start builds it, on a fresh data folder; the start-up version check
    /// goes to a closed local port, so it fails at once and stays on this machine.
    /// </summary>
    public static MenuManager NewScene(string name)
    {
        Environment.SetEnvironmentVariable("APP_DATA_PATH", Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N")));
        Environment.SetEnvironmentVariable("STUDY_SERVER_URL", "http://127.0.0.1:9");
        Player.Reset();
        MenuManager menuManager = Program.BuildScene();
        Player.Frame();
        return menuManager;
    }

    public static string Dir(Type library) =>
        (string)library.GetField("moduleDir", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    public const int ToneSamples = 4410;

    public static void WriteTone(string path, double frequency)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        float[] samples = Enumerable.Range(0, ToneSamples).Select(i => (float)(0.1 * Math.Sin(2 * Math.PI * frequency * i / 44100.0))).ToArray();
        WaveEncoding.SaveStream(path, new SimpleAudioClip(samples, 1), true);
    }

    /// <summary>A distinct tone per digit (no 7, as in the digit set) and per sentence.</summary>
    public static void WriteDigitsAndSentences()
    {
        foreach (int digit in new[] { 1, 2, 3, 4, 5, 6, 8, 9 })
        {
            WriteTone(Path.Combine(Dir(typeof(DigitSequenceLibrary)), $"Digit_{digit:D2}.wav"), 200 * digit);
        }
        for (int sentence = 1; sentence <= 6; sentence++)
        {
            WriteTone(Path.Combine(Dir(typeof(DichoticSentencesLibrary)), $"DSI_{sentence}.wav"), 300 * sentence);
        }
    }
}
