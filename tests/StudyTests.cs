/*
 * Tests of the login and user-creation screens against a study server run in-process, started once
 * for the class on a free loopback port. Static setup copies server data into a temporary folder,
 * starts the server and routes HTTP through it as a proxy. Each test gets its own app data path
 * and a rebuilt scene, reloads batteries and assessments, empties the module folders and clicks
 * past the first continue screen. The tests cover study-code checks, the outcomes of protocol
 * preparation, a full download and a failed one.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using BGC.Study;
using BGC.Users;
using LightJson.Serialization;
using Serialization;
using Stimuli.DichoticSentences;
using Stimuli.DigitSequence;
using Stimuli.PreBuiltNoise;
using Stimuli.SpatialRelease;
using UnityEngine;
using Xunit;

/// <summary>The login screen against the study server stand-in (stubs/Server), run in-process on a free loopback port.</summary>
public class StudyTests
{
    /// <summary>
    /// A new folder for each run, since File.Copy below throws if the file already exists.
    /// </summary>
    private static readonly string serverData = Path.Combine(Path.GetTempPath(), "study-server-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Static fields initialize in textual order, so serverData is set before StartServer reads it.
    /// </summary>
    private static readonly int port = StartServer();

    private readonly RALNOFENScienceUserIDMenu login;

    /// <summary>
    /// CallerFilePath fills here with this source file's path, so the server data is found relative
    /// to the tests.
    /// </summary>
    private static int StartServer([CallerFilePath] string here = "")
    {
        string source = Path.Combine(Path.GetDirectoryName(here), "..", "stubs", "Server", "data");
        foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(serverData, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }

        // Port 0 asks for any free port; the port actually bound is returned.
        int port = StudyServer.Start(0, serverData, Path.Combine(serverData, "storage"));
        // downloads.example goes through the stand-in as proxy; loopback addresses go straight.
        var proxy = new WebProxy($"http://127.0.0.1:{port}", true);
        // Both defaults are set so that either HTTP stack uses the proxy.
        HttpClient.DefaultProxy = proxy;
        WebRequest.DefaultWebProxy = proxy;
        return port;
    }

    public StudyTests()
    {
        // Login state carries over between tests in the process, so each test starts logged out.
        PlayerData.LogOut();
        Environment.SetEnvironmentVariable("APP_DATA_PATH", Path.Combine(Path.GetTempPath(), "study-tests-" + Guid.NewGuid().ToString("N")));
        Environment.SetEnvironmentVariable("STUDY_SERVER_URL", $"http://127.0.0.1:{port}");
        Player.Reset();
        MenuManager menuManager = Program.BuildScene();
        Player.Frame();
        BatterySerialization.DeserializeAll();
        AssessmentSerialization.DeserializeAll();
        // The libraries keep the module folders of the first data path: empty them.
        foreach (Type library in new[] { typeof(DigitSequenceLibrary), typeof(DichoticSentencesLibrary), typeof(SpatialReleaseLibrary), typeof(PreBuiltNoiseLibrary) })
        {
            // Delete then create leaves each folder present and empty.
            if (Directory.Exists(TestModules.Dir(library)))
            {
                Directory.Delete(TestModules.Dir(library), true);
            }
            Directory.CreateDirectory(TestModules.Dir(library));
        }
        WaitFor("continueButton");
        Player.Execute("click continueButton");
        // true includes inactive objects, since the login menu need not be active yet.
        login = menuManager.gameObject.GetComponentInChildren<RALNOFENScienceUserIDMenu>(true);
    }

    /// <summary>
    /// Polls the shown screen every 0.1 s of run time; past the limit it fails with the last
    /// screen, otherwise it returns the screen that matched.
    /// </summary>
    private static string WaitFor(string text, double seconds = 60)
    {
        string shown;
        for (double waited = 0; !(shown = Player.Execute("show")).Contains(text); waited += 0.1)
        {
            Assert.True(waited < seconds, $"\"{text}\" not shown in:\n{shown}");
            Player.RunFor(0.1);
        }
        return shown;
    }

    private static void CreateUser(string name, string code)
    {
        Player.Execute("click createNewUserButton");
        Player.Execute($"type userNameInput {name}");
        Player.Execute($"type studyCodeInput {code}");
        Player.Execute("click createButton");
    }

    [Fact]
    public void AddServerUserRefusesUnknownCodesAndExistingNames()
    {
        // An unknown code creates no user; primaryButton dismisses the error.
        CreateUser("Ann", "NOPE");
        WaitFor("Unknown study code");
        Assert.DoesNotContain("Ann", PlayerData.GetUserNames());
        Player.Execute("click primaryButton");

        // A study whose protocol key is not in its protocol set: the creation stops with an error.
        File.WriteAllText(Path.Combine(serverData, "Studies", "BAD.json"),
            File.ReadAllText(Path.Combine(serverData, "Studies", "DEMO.json")).Replace("\"ProtocolKey\": \"Demo\"", "\"ProtocolKey\": \"Nope\""));
        CreateUser("Eve", "BAD");
        WaitFor("Unable to load protocol for user Eve", 10);
        Player.Execute("click primaryButton");

        // The lowercase code is accepted; the protocol set takes the new user's name and the rest
        // comes from the study.
        CreateUser("Ann", "demo");
        Assert.Contains("MB of stimuli", WaitFor("Download required"));
        Assert.Equal("Ann", RALNOFENScience.ProtocolSet);
        Assert.Equal("Demo", RALNOFENScience.ProtocolKey);
        Assert.Equal("demo-lab", RALNOFENScience.Organization);
        Assert.Equal("DemoStudy", RALNOFENScience.Study);
        Assert.Equal(2, RALNOFENScience.SessionCount);
        Assert.True(File.Exists(BGC.IO.DataManagement.PathForDataFile("Protocols", "Ann.json")));
        // Cancelling the download logs the user out to GlobalData.
        Player.Execute("click secondaryButton");
        WaitFor("Download Cancelled");
        Assert.Equal("GlobalData", PlayerData.UserName);
        Player.Execute("click primaryButton");

        CreateUser("Ann", "DEMO");
        WaitFor("User already exists");
    }

    [Fact]
    public void PrepareProtocolReportsEachStatus()
    {
        PlayerData.AddUser("Bob", "bob");
        PlayerData.LogIn("Bob");
        File.WriteAllText(BGC.IO.DataManagement.PathForDataFile("Protocols", "Demo.json"),
            JsonReader.Parse(File.ReadAllText(Path.Combine(serverData, "Studies", "DEMO.json")))["protocol"].AsJsonObject.ToString(false));

        // Each bad setting makes PrepareProtocol return false and show its own message.
        RALNOFENScience.ProtocolSet = "Missing";
        Assert.False(login.PrepareProtocol("Bob"));
        Assert.Contains("Failed to load or locate protocol set", Player.Execute("show"));

        RALNOFENScience.ProtocolSet = "Demo";
        RALNOFENScience.ProtocolKey = "Other";
        Assert.False(login.PrepareProtocol("Bob"));
        Assert.Contains("Invalid protocolKey", Player.Execute("show"));

        RALNOFENScience.ProtocolKey = "Demo";
        // Element 3 set beforehand is reset to session 1, element 0 by a successful prepare.
        ProtocolManager.ElementNumber = 3;
        Assert.True(login.PrepareProtocol("Bob"));
        Assert.Equal((1, 0), (ProtocolManager.SessionNumber, ProtocolManager.ElementNumber));

        // Session 2 of a two-session study reports Finished, and preparing still succeeds.
        ProtocolManager.SessionNumber = 2;
        Assert.Equal(ProtocolStatus.Finished, ProtocolManager.TryUpdateProtocol("Demo", "Demo", 2, 0));
        Assert.True(login.PrepareProtocol("Bob"));
    }


    [Fact]
    public void DownloadRequirementsFetchesEveryStageThenStartsTheSession()
    {
        // As after a failed attempt: the module folders are gone.
        DigitSequenceLibrary.DeleteAssets();
        DichoticSentencesLibrary.DeleteAssets();
        CreateUser("Cy", "DEMO");
        // With the module folders gone, the download covers every stage's stimuli.
        Assert.Contains("download 292 MB", WaitFor("Download required"));
        Player.Execute("click primaryButton");
        WaitFor("Welcome");
        Assert.True(RALNOFENScience.AllDownloaded);
        Assert.True(AssessmentSerialization.HasAssessment("CRM"));
        Assert.True(DigitSequenceLibrary.GetDigitsAvailable() && DichoticSentencesLibrary.GetDichoticSentencesAvailable());
        Assert.True(SpatialReleaseLibrary.GetAllTalkersAvailable() && PreBuiltNoiseLibrary.GetTENAvailable());
    }

    [Fact]
    public void DownloadRequirementsEndsInTheErrorAndALogout()
    {
        // Moving Batteries away makes the downloads fail; finally moves it back, because
        // serverData is shared by every test in the class.
        Directory.Move(Path.Combine(serverData, "Batteries"), Path.Combine(serverData, "Gone"));
        try
        {
            CreateUser("Dee", "DEMO");
            WaitFor("Downloads failed to finish without errors");
            Assert.Equal("GlobalData", PlayerData.UserName);
        }
        finally
        {
            Directory.Move(Path.Combine(serverData, "Gone"), Path.Combine(serverData, "Batteries"));
        }
    }
}
