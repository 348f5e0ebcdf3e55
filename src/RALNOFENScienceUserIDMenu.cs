/*
 * Lists the local users other than Admin, lets one be selected and started, and creates new users
 * from server data. Starting or creating a user logs them in, loads their protocol through
 * PrepareProtocol, and then LoadUser either launches at once or first runs DownloadRequirements.
 * DownloadRequirements fetches batteries, then shared assessments, then stimulus modules, and it
 * launches only when all three stages succeed. The selected button, lastErrorMessage and the
 * status panel are shared across these steps. A failed download stage shows a dialog, logs the
 * user out and stops the chain, while Launch offers to resume a partial session or runs the next
 * protocol element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LightJson;
using LightJson.Serialization;
using Serialization;
using Stimuli.DichoticSentences;
using Stimuli.DigitSequence;
using Stimuli.PreBuiltNoise;
using Stimuli.SpatialRelease;
using Study;
using BGC.IO;
using BGC.UI;
using BGC.Study;
using BGC.Users;
using BGC.UI.Panels;

using UnityEngine;
using UnityEngine.UI;
using BGC.UI.Dialogs;

/// <summary>
/// ModePanel focus callbacks drive the list: FocusAcquired rebuilds it each time the panel is
/// shown, and FocusLost clears the selection.
/// </summary>
public class RALNOFENScienceUserIDMenu : ModePanel
{
    [Header("UserID Menu Elements")]
    [SerializeField] private GameObject userButtonPanel;
    [SerializeField] private Button createNewUserButton;
    [SerializeField] private Button startButton;
    /// <summary>
    /// Visible only while the global data reports the device as not locked; UpdateUI sets it.
    /// </summary>
    [SerializeField] private GameObject deviceUnlockedText;
    /// <summary>
    /// Shared progress display for user creation and the three download stages; every failure path
    /// and the success path of DownloadRequirements hide it again.
    /// </summary>
    [SerializeField] private StatusPanel statusPanel;

    [Header("Prefabs")]
    [SerializeField] private GameObject userButtonTemplate;
    [SerializeField] private GameObject userEntrySeparatorTemplate;
    /// <summary>
    /// Null when nothing is selected. The Start button is interactable only while this is non-null,
    /// which StartButtonPressed relies on when it reads the user name.
    /// </summary>
    private OnlineUserButton selectedUserButton;

    private void Awake()
    {
        // Listeners are added once in Awake rather than on each focus, so showing the panel
        // repeatedly does not stack duplicate handlers.
        createNewUserButton.onClick.AddListener(CreateUserButtonPressed);
        startButton.onClick.AddListener(StartButtonPressed);
    }

    public override void FocusAcquired()
    {
        // Unity defers Destroy to the end of the frame, so the old entries still exist while the
        // new ones are added, but they are gone before the list is drawn.
        foreach (Transform child in userButtonPanel.transform)
        {
            Destroy(child.gameObject);
        }

        // Guarantees an Admin account with the AdminAccess flag, created with an empty logging
        // name; Admin is then filtered out of the visible list below.
        if (!PlayerData.GetUserNames().Contains("Admin"))
        {
            PlayerData.AddUser("Admin", "");

            var data = new UserData("Admin", "");
            // Deserialize runs before SetBool so the Serialize that follows writes back any
            // existing contents along with the new flag.
            data.Deserialize();
            data.SetBool("AdminAccess", true);
            data.Serialize();
        }

        // Holds the most recently created separator so the trailing one can be removed after the
        // loop. Users are ordered by GetStudyFinished first and then by GetLockoutRelease.
        GameObject separator = null;
        //update buttons status
        foreach (UserData data in PlayerData.GetAllUserData()
            .Where(x => x.UserName != "Admin")
            .OrderBy(x => RALNOFENScience.GetStudyFinished(x))
            .ThenBy(x => RALNOFENScience.GetLockoutRelease(x)))
        {
            if (data.UserName != "Admin")
            {
                // Each user gets a button followed by a separator; clicks on the button are
                // reported through UpdateSelectedUserButton.
                var userButton = Instantiate(userButtonTemplate);
                userButton.transform.SetParent(userButtonPanel.transform, false);
                userButton.GetComponent<OnlineUserButton>().Initialize(data, UpdateSelectedUserButton);

                separator = Instantiate(userEntrySeparatorTemplate);
                separator.transform.SetParent(userButtonPanel.transform, false);
            }
        }

        // Removes the separator after the last user, so separators only sit between entries. With
        // no users, separator stays null and nothing is destroyed.
        if (separator)
        {
            Destroy(separator);
        }

        // Refreshes the unlocked text and the Start button's state for the new list.
        UpdateUI();
    }

    public override void FocusLost()
    {
        // The next focus therefore starts with nothing selected and Start disabled; the old
        // buttons are destroyed on the next FocusAcquired.
        selectedUserButton = null;
    }

    /// <summary>
    /// Toggles the selection. For example, with A selected, clicking B unhighlights A and
    /// highlights B. Clicking B again unhighlights it and leaves the selection null, which disables
    /// Start.
    /// </summary>
    private void UpdateSelectedUserButton(OnlineUserButton newSelectedButton)
    {
        if (selectedUserButton != null)
        {
            selectedUserButton.SetHighlighted(false);
        }

        if (selectedUserButton == newSelectedButton)
        {
            selectedUserButton = null;
        }
        else
        {
            selectedUserButton = newSelectedButton;
        }
        
        if (selectedUserButton != null)
        {
            selectedUserButton.SetHighlighted(true);
        }
        UpdateUI();
    }

    /// <summary>
    /// Refreshes the UI so the unlocked indicator follows a change in the global lock state.
    /// </summary>
    public void LockStateChanged()
    {
        UpdateUI();
    }

    private void CreateUserButtonPressed()
    {
        // CreateUserMenu gathers the name and server response, then calls AddServerUser; the bool
        // it returns reports whether creation succeeded.
        CreateUserMenu.OnlineOnly(statusPanel, RALNOFENServer.GameName, AddServerUser);
    }

    /// <summary>
    /// Shared by every download error callback; the final retry exception includes whichever error
    /// was recorded last.
    /// </summary>
    string lastErrorMessage = "";
    private bool AddServerUser(string newName, JsonObject serverData)
    {
        // Reads the bucket, upload directory, logging name and condition from the server response.
        // The condition is a JSON string that is parsed into an object, and its entries become
        // user settings.
        var organization = (string)serverData["bucket"];
        var study = (string)serverData["uploadDirectory"];
        var loggingName = (string)serverData["loggingName"];
        // The condition is parsed before any user is added, so a parse failure throws before user
        // data exists.
        var config = (JsonObject)JsonReader.Parse((string)serverData["condition"]);

        //Add, login, and setup new user data
        if (!PlayerData.AddUser(newName, loggingName)
            || !PlayerData.LogIn(newName, LogManager.ClearAllLogs))
        {
            // Reached when AddUser fails or, after a successful add, when LogIn fails; the dialog
            // text treats both cases as an existing user. The status panel is hidden so the dialog
            // is visible.
            statusPanel.gameObject.SetActive(false);
            ModalDialog.ShowSimpleModal(
                ModalDialog.Mode.Dismissable,
                "User Creation Error",
                $"Failed to create user {newName}.\n\n" +
                $"User already exists. Please select user <color=#66ff00>{newName}</color> from the list of available users.\n\n" +
                $"If you have any questions, please contact <color=yellow>support@studyhelp.example</color>");
            return false;
        }

        //Set protocol if one is defined
        if (serverData.ContainsKey("protocol") && !string.IsNullOrEmpty((string)serverData["protocol"]))
        {
            // Writes the server's protocol string, parsed as JSON, to Protocols/<name>.json. If
            // the write fails, the just-created user data is deleted and creation stops.
            if (!FileWriter.WriteJson(
                DataManagement.PathForDataFile("Protocols", newName + ".json"),
                () => (JsonObject)JsonReader.Parse((string)serverData["protocol"])))
            {
                //cleanup and early out
                PlayerData.DeleteUserData(newName);
                ModalDialog.ShowSimpleModal(
                    ModalDialog.Mode.Dismissable,
                    "User Creation Error",
                    $"Failed to create {DataManagement.PathForDataFile("Protocols", newName + ".json")}");

                return false;
            }

            // Sets the protocol set to the user's name, matching the file just written;
            // PrepareProtocol passes this value to TryUpdateProtocol.
            RALNOFENScience.ProtocolSet = newName;
        }

        // Runs after the successful LogIn, so each condition entry is stored in the new user's
        // data.
        foreach (var kvp in config)
        {
            PlayerData.SetJsonValue(kvp.Key, kvp.Value);
        }

        // These are set before the first Save so they persist with the user.
        RALNOFENScience.PushLogs = true;
        RALNOFENScience.Organization = organization;
        RALNOFENScience.Study = study;
        PlayerData.Save();

        // On failure PrepareProtocol has already shown its own dialog, so this Load Failed dialog
        // appears as a second one.
        if (!PrepareProtocol(newName))
        {
            ModalDialog.ShowSimpleModal(
                ModalDialog.Mode.Dismissable,
                "Load Failed",
                "Unable to load protocol for user " + newName);
            return false;
        }

        // Must follow PrepareProtocol because it reads the protocol that call loaded; the count is
        // saved again just below.
        RALNOFENScience.SessionCount = ProtocolManager.currentProtocol.sessions.Count;

        PlayerData.Save();

        // LoadUser may start downloads that run asynchronously, so AddServerUser returns true
        // without waiting for them to finish.
        LoadUser(newName);

        return true;
    }

    /// <summary>
    /// Because it is async void, callers cannot await it, so each stage catches its own exception
    /// and turns it into a dialog, a log entry and a logout. A stage runs only if the one before it
    /// succeeded, and the callback runs only after all three.
    /// </summary>
    async private void DownloadRequirements(Action callback)
    {
        statusPanel.gameObject.SetActive(true);
        
        // Every stage reads ProtocolManager.currentProtocol, so a missing protocol stops before
        // any download starts.
        if (ProtocolManager.currentProtocol == null)
        {
            ModalDialog.ShowSimpleModal(
                ModalDialog.Mode.Dismissable,
                "Download Error",
                "No protocol was loaded");
            Debug.LogError("Battery Download Error: No protocol was loaded");
            statusPanel.gameObject.SetActive(false);
            PlayerData.LogOut();
            return;
        }

        statusPanel.Title = "Downloading";
        try
        {
            statusPanel.Status = "Stage 1/3:\nAcquiring Batteries";
            await DownloadBatteries();
        }
        catch (Exception e)
        {
            ModalDialog.ShowSimpleModal(
                ModalDialog.Mode.Dismissable,
                "Download Error",
                e.Message);
            Debug.LogError("Battery Download Error: " + e.Message);
            statusPanel.gameObject.SetActive(false);
            PlayerData.LogOut();
            return;
        }

        try
        {
            statusPanel.Status = "Stage 2/3:\nAcquiring Assessments";
            await DownloadAssessments();
        }
        catch (Exception e)
        {
            ModalDialog.ShowSimpleModal(
                ModalDialog.Mode.Dismissable,
                "Download Error",
                e.Message);
            Debug.LogError("Assessment Download Error: " + e.Message);
            statusPanel.gameObject.SetActive(false);
            PlayerData.LogOut();
            return;
        }
        
        try
        {
            statusPanel.Status = "Stage 3/3:\nDownloading Stimuli";
            // Progress<T> posts its reports to the synchronization context current when it is
            // constructed, here the one this method runs on, and those reports update the status
            // text.
            var progressUpdater = new Progress<string>(UpdateDownloadStatus);
            await DownloadStimuli(progressUpdater);
        }
        catch (Exception e)
        {
            ModalDialog.ShowSimpleModal(
                ModalDialog.Mode.Dismissable,
                "Download Error",
                e.Message);
            Debug.LogError("Stimulus Download Error: " + e.Message);
            statusPanel.gameObject.SetActive(false);
            PlayerData.LogOut();
            return;
        }

        // Setting this flag makes later LoadUser calls launch directly without downloading again.
        RALNOFENScience.AllDownloaded = true;
        statusPanel.gameObject.SetActive(false);
        callback?.Invoke();
    }

    void UpdateDownloadStatus(string progress)
    {
        statusPanel.Status = $"Stage 3/3:\nDownloading Stimuli\n{progress}";
    }

    /// <summary>
    /// Gathers battery names from the protocol. Only the first session with each session id is
    /// used, and within it only the first element with each element id.
    /// </summary>
    async private Task DownloadBatteries()
    {
        var currentProtocol = ProtocolManager.currentProtocol;
        
        var batteries = new HashSet<string>(currentProtocol.sessions
            .GroupBy(x => x.id)
            .Select(x => x.First().Session.sessionElements)
            .SelectMany(x => x.GroupBy(y => y.id))
            .Select(x => x.First().Element)
            .OfType<BatterySessionElement>()
            .Select(x => x.batteryName));

        if (batteries.Count == 0)
        {
            return;
        }

        // A 200 ms poll for up to 60000 ms gives at most 300 polls per download pass.
        const int PollingPeriod_ms = 200;
        const int PollingSpan_ms = 60000;
        const int RetryCount = 5;

        int erroredAttempts = 0;
        Queue<string> missingBatteriesQueue;
        HashSet<string> missingBatteriesSet;
        // Each pass walks the battery tree again from the whole set, including sub-batteries found
        // earlier. For example, if A is present and lists a missing sub-battery B, pass one
        // downloads B, and pass two finds B present, adds its new sub-battery C and downloads C.
        do
        {
            missingBatteriesQueue = new Queue<string>(batteries);
            missingBatteriesSet = new HashSet<string>();
            while (missingBatteriesQueue.Count > 0)
            {
                string batteryName = missingBatteriesQueue.Dequeue();

                if (BatterySerialization.HasBattery(batteryName))
                {
                    string[] subBatteries = BatterySerialization.GetSubBatteries(batteryName);
                    foreach (string subBattery in subBatteries)
                    {
                        // Add returns false for a name already known, so a sub-battery shared by
                        // several parents, or referenced in a cycle, is queued only once.
                        if (batteries.Add(subBattery))
                        {
                            missingBatteriesQueue.Enqueue(subBattery);
                        }
                    }
                }
                else
                {
                    missingBatteriesSet.Add(batteryName);
                }
            }

            // Success exit: every battery in the tree is present locally.
            if (missingBatteriesSet.Count == 0)
            {
                return;
            }

            bool activeDownloads = true;
            // Every error report increments erroredAttempts. Passes that report no errors do not
            // count toward the limit, and the loop repeats until nothing is missing or the count
            // passes RetryCount.
            BatterySerialization.DownloadBatteries(
                missingBatteriesSet.Select(BatterySerialization.GetSanitizedBatteryFilename),
                () => activeDownloads = false,
                (code, error) =>
                {
                    lastErrorMessage = error;
                    ++erroredAttempts;
                });

            // Waits until the completion callback clears activeDownloads or until 60 s have
            // passed.
            for (int cumulativeWait = 0; activeDownloads && cumulativeWait < PollingSpan_ms; cumulativeWait += PollingPeriod_ms)
            {
                await Task.Delay(PollingPeriod_ms);
            }

            // Loads whatever arrived, even after a timeout, before the timeout exception is
            // thrown.
            BatterySerialization.DeserializeAll();

            if (activeDownloads)
            {
                throw new Exception($"Battery Downloads failed to finish within a minute");
            }
        } while (erroredAttempts <= RetryCount);

        // Reached once more than RetryCount errors have been recorded, that is at 6 errors with
        // RetryCount 5.
        throw new Exception($"Downloads failed to finish without errors over {erroredAttempts} attempts. Last Error:\n{lastErrorMessage}");
    }

    /// <summary>
    /// Throws instead of downloading when a battery is missing, so it depends on DownloadBatteries
    /// having run first.
    /// </summary>
    async private Task DownloadAssessments()
    {
        var currentProtocol = ProtocolManager.currentProtocol;
        var availableBatteries = new HashSet<string>(currentProtocol.sessions
            .GroupBy(x => x.id)
            .Select(x => x.First().Session.sessionElements)
            .SelectMany(x => x.GroupBy(y => y.id))
            .Select(x => x.First().Element)
            .OfType<BatterySessionElement>()
            .Select(x => x.batteryName));
        var batteriesToParse = new Queue<string>(availableBatteries);
        while (batteriesToParse.Count > 0)
        {
            string batteryName = batteriesToParse.Dequeue();
            if (!BatterySerialization.HasBattery(batteryName))
            {
                throw new Exception($"Missing battery when download assessments: {batteryName}");
            }

            string[] subBatteries = BatterySerialization.GetSubBatteries(batteryName);
            foreach (string subBattery in subBatteries)
            {
                if (availableBatteries.Add(subBattery))
                {
                    batteriesToParse.Enqueue(subBattery);
                }
            }
        }

        const int PollingPeriod_ms = 200;
        const int PollingSpan_ms = 60000;
        const int RetryCount = 5;

        // Shared assessments are deduplicated across all batteries in the tree; none means nothing
        // to download.
        var sharedAssessments = availableBatteries
            .SelectMany(BatterySerialization.GetSharedAssessments)
            .Distinct()
            .ToArray();

        if (sharedAssessments.Length == 0) return;

        int erroredAttempts = 0;
        string[] missingAssessments;
        do
        {
            // Recomputed on each pass, so assessments that arrived earlier are not requested
            // again.
            missingAssessments = sharedAssessments.Where(x => !AssessmentSerialization.HasAssessment(x)).ToArray();
            if (missingAssessments.Length == 0)
            {
                return;
            }

            bool activeDownloads = true;
            AssessmentSerialization.DownloadAssessments(
                missingAssessments.Select(AssessmentSerialization.GetSanitizedAssessmentFilename),
                () => activeDownloads = false,
                (code, error) =>
                {
                    lastErrorMessage = error;
                    ++erroredAttempts;
                });

            for (int cumulativeWait = 0; activeDownloads && cumulativeWait < PollingSpan_ms; cumulativeWait += PollingPeriod_ms)
            {
                await Task.Delay(PollingPeriod_ms);
            }

            AssessmentSerialization.DeserializeAll();

            if (activeDownloads)
            {
                throw new Exception($"Assessment Downloads failed to finish within a minute");
            }
        } while (erroredAttempts <= RetryCount);

        throw new Exception($"Downloads failed to finish without errors over {erroredAttempts} attempts. Last Error:\n{lastErrorMessage}");
    }

    /// <summary>
    /// Walks the same battery tree as DownloadAssessments, collects the stimulus modules the
    /// batteries depend on, asks for consent if any are missing, then downloads them one at a time.
    /// </summary>
    async private Task DownloadStimuli(IProgress<string> progressUpdater)
    {
        var currentProtocol = ProtocolManager.currentProtocol;
        var availableBatteries = new HashSet<string>(currentProtocol.sessions
            .GroupBy(x => x.id)
            .Select(x => x.First().Session.sessionElements)
            .SelectMany(x => x.GroupBy(y => y.id))
            .Select(x => x.First().Element)
            .OfType<BatterySessionElement>()
            .Select(x => x.batteryName));
        var batteriesToParse = new Queue<string>(availableBatteries);
        while (batteriesToParse.Count > 0)
        {
            string batteryName = batteriesToParse.Dequeue();
            if (!BatterySerialization.HasBattery(batteryName))
            {
                throw new Exception($"Missing battery when download assessments: {batteryName}");
            }

            string[] subBatteries = BatterySerialization.GetSubBatteries(batteryName);
            foreach (string subBattery in subBatteries)
            {
                if (availableBatteries.Add(subBattery))
                {
                    batteriesToParse.Enqueue(subBattery);
                }
            }
        }

        // GetBatteryDependencies adds to the set passed in, so a module needed by several
        // batteries appears once.
        var requiredModules = new HashSet<ModuleType>();
        foreach (string batteryName in availableBatteries)
        {
            BatterySerialization.GetBatteryDependencies(batteryName, requiredModules);
        }

        const int PollingPeriod_ms = 200;
        // 300000 ms is five minutes per module, the limit named in the timeout message.
        const int PollingSpan_ms = 300000;
        const int MaxAttempts = 6;

        int attempts = 0;
        // Ask user for consent to download
        ModuleType[] requiredDownloads = requiredModules.Where(GetDownloadRequired).ToArray();
        // Consent is asked only when at least one module is missing. The size is the sum of the
        // per-module estimates in MB; for example, two talkers and TENoise give 30 + 30 + 50 =
        // 110.
        if (requiredDownloads.Length != 0)
        {
            int requiredDownloadSize = requiredDownloads.Select(GetDownloadSize).Sum();

            var response = ModalDialog.Response.None;
            ModalDialog.ShowSimpleModal(
                ModalDialog.Mode.YesNo,
                "Download required",
                $"To proceed with this study, you will need to download {requiredDownloadSize} MB of stimuli used in the experiment.",
                modalResponse => response = modalResponse);
            
            // None marks an unanswered dialog; this polls every 16 ms until the dialog callback
            // stores the answer.
            while (response == ModalDialog.Response.None)
            {
                await Task.Delay(16);
            }

            switch (response)
            {
                case ModalDialog.Response.Yes:
                    break;
                case ModalDialog.Response.No:
                    // Declining throws, and DownloadRequirements turns that into a dialog and a
                    // logout.
                    throw new Exception($"Download Cancelled.");
                default:
                    Debug.LogError($"Unexpected modalResponse: {response}");
                    throw new Exception($"Download Cancelled.");
            }
        }

        // Download Required Modules
        while (true)
        {
            // The missing list is recomputed before the limit check, so a pass that finds
            // everything present breaks out. With MaxAttempts 6, at most five passes download, and
            // the sixth only checks.
            ++attempts;
            requiredDownloads = requiredModules.Where(GetDownloadRequired).ToArray();
            
            if (requiredDownloads.Length == 0)
            {
                break;
            }

            if (attempts == MaxAttempts)
            {
                throw new Exception($"Module downloads failed to finish within {MaxAttempts - 1} attempts.");
            }

            // Modules are downloaded in sequence, each waited on before the next starts.
            for (int i = 0; i < requiredDownloads.Length; ++i)
            {
                if (attempts == 1)
                {
                    // Shows, for example, "2 / 3" on the first pass and "Attempt 2: 1 / 2" on
                    // later passes.
                    progressUpdater.Report($"{i + 1} / {requiredDownloads.Length}");
                }
                else
                {
                    progressUpdater.Report($"Attempt {attempts}: {i + 1} / {requiredDownloads.Length}");
                }

                bool activeDownload = true;
                // The error callback only records the message. A failed module does not throw
                // here; if it is still missing on the next pass, it is requested again.
                DownloadModule(requiredDownloads[i], () => activeDownload = false, result => lastErrorMessage = result);

                for (int cumulativeWait = 0; activeDownload && cumulativeWait < PollingSpan_ms; cumulativeWait += PollingPeriod_ms)
                {
                    await Task.Delay(PollingPeriod_ms);
                }

                if (activeDownload)
                {
                    // A timeout throws at once without another attempt.
                    throw new Exception($"{requiredDownloads[i]} failed to finish within 5 minutes.");
                }
            }
        }
    }

    /// <summary>
    /// Maps a module to its library download. Every branch calls successCallback first, whatever
    /// the outcome, which ends the caller's polling; errors are then reported through
    /// errorCallback.
    /// </summary>
    static void DownloadModule(ModuleType moduleType, Action successCallback, Action<string> errorCallback)
    {
        switch (moduleType)
        {
            // CoordinateResponse_0 through CoordinateResponse_7 map to Talker by offset; for
            // example, CoordinateResponse_3 becomes (Talker)3.
            case var coordinateResponse when (coordinateResponse >= ModuleType.CoordinateResponse_0) && (coordinateResponse <= ModuleType.CoordinateResponse_7):
                SpatialReleaseLibrary.DownloadCRMTalker((Talker)(coordinateResponse - ModuleType.CoordinateResponse_0), (s, e) =>
                {
                    successCallback();
                    if (e.Error != null)
                    {
                        errorCallback(e.Error.Message);
                        // After an error the talker's assets are deleted; the downloaded talker is
                        // loaded only on success.
                        SpatialReleaseLibrary.DeleteAssets((Talker)(coordinateResponse - ModuleType.CoordinateResponse_0));
                    }
                    else
                    {
                        SpatialReleaseLibrary.LoadDownloadedTalkerAsync((Talker)(coordinateResponse - ModuleType.CoordinateResponse_0));
                    }
                });
                break;
            case ModuleType.DichoticSentences:
                DichoticSentencesLibrary.DownloadDichoticSentences((s, e) =>
                {
                    successCallback();
                    if (e.Error != null)
                    {
                        errorCallback(e.Error.Message);
                        DichoticSentencesLibrary.DeleteAssets();
                    }
                    else
                    {
                        DichoticSentencesLibrary.LoadDownloadedSentencesAsync();
                    }
                });
                break;
            case ModuleType.Digits:
                DigitSequenceLibrary.DownloadDigits((s, e) =>
                {
                    successCallback();
                    if (e.Error != null)
                    {
                        errorCallback(e.Error.Message);
                        DigitSequenceLibrary.DeleteAssets();
                    }
                    else
                    {
                        DigitSequenceLibrary.LoadDownloadedDigits();
                    }
                });
                break;
            // TENoise has no load step after a successful download; only a failure triggers
            // cleanup.
            case ModuleType.TENoise:
                PreBuiltNoiseLibrary.DownloadTEN((s, e) =>
                {
                    successCallback();
                    if (e.Error != null)
                    {
                        errorCallback(e.Error.Message);
                        PreBuiltNoiseLibrary.DeleteFailedStub();
                    }
                });
                break;
            default:
                // The same types throw first in GetDownloadRequired, which is called before any
                // download.
                throw new NotImplementedException($"ModuleType download not implemented: {moduleType}");
        }
    }

    /// <summary>
    /// True when the module's assets are not available locally; DownloadStimuli uses it both to
    /// build the download list and to check each pass.
    /// </summary>
    static bool GetDownloadRequired(ModuleType module)
    {
        switch (module)
        {
            case var coordinateResponse when (coordinateResponse >= ModuleType.CoordinateResponse_0) && (coordinateResponse <= ModuleType.CoordinateResponse_7):
                return !SpatialReleaseLibrary.GetCRMTalkerAvailable((Talker)(coordinateResponse - ModuleType.CoordinateResponse_0));
            case ModuleType.DichoticSentences:
                return !DichoticSentencesLibrary.GetDichoticSentencesAvailable();
            case ModuleType.Digits:
                return !DigitSequenceLibrary.GetDigitsAvailable();
            case ModuleType.TENoise:
                return !PreBuiltNoiseLibrary.GetTENAvailable();
            default:
                throw new NotImplementedException($"ModuleType not implemented: {module}");
        }
    }

    /// <summary>
    /// Fixed estimates in MB, used only for the total shown in the consent dialog.
    /// </summary>
    static int GetDownloadSize(ModuleType module)
    {
        switch (module)
        {
            case var coordinateResponse when (coordinateResponse >= ModuleType.CoordinateResponse_0) && (coordinateResponse <= ModuleType.CoordinateResponse_7):
                return 30;
            case ModuleType.DichoticSentences:
                return 1;
            case ModuleType.Digits:
                return 1;
            case ModuleType.TENoise:
                return 50;
            default:
                throw new NotImplementedException($"ModuleType not implemented: {module}");
        }
    }

    /// <summary>
    /// Returns true when the protocol is loaded (Normal or Finished, after moving past exhausted
    /// sessions). The error statuses show a dialog and return false, so loading stops.
    /// </summary>
    public bool PrepareProtocol(string userName)
    {
        //Initiate Protocol
        var protocolStatus = ProtocolManager.TryUpdateProtocol(
            RALNOFENScience.ProtocolSet,
            RALNOFENScience.ProtocolKey,
            ProtocolManager.SessionNumber,
            ProtocolManager.ElementNumber);

        switch (protocolStatus)
        {
            case ProtocolStatus.Normal:
            case ProtocolStatus.Finished:
                return true;

            case ProtocolStatus.Uninitialized:
                Debug.LogError("Uninitialized");
                //Directory or set file cannot be found
                ModalDialog.ShowSimpleModal(
                    ModalDialog.Mode.Dismissable,
                    "Protocol Failure",
                    $"Failed to load or locate protocol set \"{RALNOFENScience.ProtocolSet}\".\n\n" +
                    $"Change to valid value, like \"DefaultSet\", before proceeding."
                );
                return false;

            case ProtocolStatus.InvalidProtocol:
                Debug.LogError("Invalid Protocol");

                //protocol does not exist
                ModalDialog.ShowSimpleModal(
                    ModalDialog.Mode.Dismissable,
                    "Protocol Failure",
                    $"Invalid protocolKey \"{RALNOFENScience.ProtocolKey}\".\n\n" +
                    $"Change to a valid value before proceeding."
                );
                return false;

            case ProtocolStatus.SessionElementLimitExceeded:
                Debug.LogError("Session Element Limit Exceeded");
                // Moves to the start of the next session and tries again. For example, an exceeded
                // limit at session 2 sets session 3, element 0, and this repeats until another
                // status comes back.
                ProtocolManager.SessionNumber++;
                ProtocolManager.ElementNumber = 0;
                return PrepareProtocol(userName);

            default:
                Debug.LogError($"Unexpected ProtocolStatus: {protocolStatus}");
                ModalDialog.ShowSimpleModal(
                    ModalDialog.Mode.Dismissable,
                    "Load user error",
                    $"There was an error - unable to Initiate Study.  Error code: {protocolStatus}");
                return false;
        }
    }

    private void UpdateUI()
    {
        // Shows the unlocked text while the global data is not locked, and enables Start only when
        // a user is selected.
        deviceUnlockedText.SetActive(!PlayerData.GlobalData.IsLocked);
        startButton.interactable = selectedUserButton != null;
    }

    /// <summary>
    /// Always returns true, even while downloads are still running.
    /// </summary>
    private bool LoadUser(string userName)
    {
        if (RALNOFENScience.AllDownloaded)
        {
            Launch();
        }
        else
        {
            // Launch is passed as the callback, so it runs only if all three download stages
            // succeed.
            DownloadRequirements(Launch);
        }

        return true;
    }

    private void Launch()
    {
        // A partially completed session prompts for resume; the session number is shown one-based.
        if (ProtocolManager.SessionInProgress)
        {
            ModalDialog.ShowSimpleModal(
               ModalDialog.Mode.YesNo,
               "Resume Session",
               $"Session {ProtocolManager.SessionNumber + 1} was partially-completed.\n\n" +
               $"Would you like to resume now?",
               ResumeSessionCallback);
        }
        else
        {
            StartStudy(false);
        }
    }

    private void ResumeSessionCallback(ModalDialog.Response response)
    {
        switch (response)
        {
            case ModalDialog.Response.Yes:
                // Saves after starting so the resumed state persists. Answering No leaves the user
                // logged in without starting.
                StartStudy(true);
                PlayerData.Save();
                break;

            case ModalDialog.Response.No:
                break;

            default:
                Debug.LogError($"Unexpected ModalDialog.Response: {response}");
                break;
        }
    }

    private void StartStudy(bool resuming)
    {
        // execute the session
        var currentProtocolStatus = ProtocolManager.ExecuteNextElement(resuming);
        // ExecuteNextElement runs the next protocol element, passing on whether the session is
        // being resumed.
        switch (currentProtocolStatus)
        {
            case ProtocolStatus.Finished:
                Debug.Log("Finished");
                ModalDialog.ShowSimpleModal(
                    ModalDialog.Mode.OK,
                    "Study Finished",
                    $"You are finished with the study.");
                break;
            // A finished session element is not expected right at start, so it is only logged.
            case ProtocolStatus.SessionElementFinished:
                Debug.LogError("Received session finished message on start");
                break;

            case ProtocolStatus.Normal:
                break;

            default:
                Debug.LogError($"Unexpected ProtocolStatus: {currentProtocolStatus}");
                break;
        }
    }

    private void StartButtonPressed()
    {
        // selectedUserButton is non-null here because UpdateUI makes Start interactable only while
        // a button is selected.
        var userName = selectedUserButton.UserName;

        // LogIn receives LogManager.ClearAllLogs as its second argument; on failure, loading stops
        // before any protocol work.
        if (!PlayerData.LogIn(userName, LogManager.ClearAllLogs))
        {
            ModalDialog.ShowSimpleModal(
                ModalDialog.Mode.Dismissable,
                "Load Failed",
                "Unable to load user " + userName);
            return;
        }

        // On failure PrepareProtocol has already shown a dialog, and this one follows it.
        if (!PrepareProtocol(userName))
        {
            ModalDialog.ShowSimpleModal(
                ModalDialog.Mode.Dismissable,
                "Load Failed",
                "Unable to load user " + userName);
            return;
        }

        LoadUser(userName);
    }
}
