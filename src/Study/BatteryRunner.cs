using System;
using System.Collections.Generic;
using BGC.Scripting;
using BGC.Study;
using BGC.Users;
using Serialization;
using UnityEngine;

namespace Study
{
    /// <summary>
    /// Runs stages one after another through MenuManager's Initiate calls. Every screen and engine
    /// calls StageFinished when it is done, and the next stage starts; after the last one the
    /// runner calls back whoever started it. Holds the session's script context, which carries
    /// input values to scripts and reports.
    /// </summary>
    public class BatteryRunner : MonoBehaviour
    {
        /// <summary>User setting holding the index of the running stage, so a battery resumes there.</summary>
        private const string StageNumberKey = "BatteryStageNumber";

        [SerializeField] private MenuManager menuManager = null;

        public static BatteryRunner Instance { get; private set; }

        private List<BatteryStage> stages = new List<BatteryStage>();
        private int stageNumber;
        private Action finished;
        private GlobalRuntimeContext sessionContext;

        /// <summary>The running session's script context, made when first asked for.</summary>
        public GlobalRuntimeContext SessionContext => sessionContext ??= new GlobalRuntimeContext();

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Runs the battery with its sub-batteries unfolded in place, from the stage the participant
        /// stopped at when resuming.
        /// </summary>
        public void RunBattery(string batteryName, bool resuming, Action finished)
        {
            var unfolded = new List<BatteryStage>();
            Unfold(batteryName, unfolded, new HashSet<string>());
            RunStages(unfolded, resuming ? PlayerData.GetInt(StageNumberKey) : 0, finished);
        }

        public void RunStages(List<BatteryStage> stages, int startStage, Action finished)
        {
            this.stages = stages;
            this.finished = finished;
            stageNumber = startStage - 1;
            StageFinished();
        }

        /// <summary>
        /// The running stage is done: starts the next, or calls back when none is left.
        /// </summary>
        public void StageFinished()
        {
            stageNumber++;
            if (stageNumber >= stages.Count)
            {
                stages = new List<BatteryStage>();
                Action callback = finished;
                finished = null;
                callback?.Invoke();
                return;
            }

            PlayerData.SetInt(StageNumberKey, stageNumber);
            PlayerData.Save();
            try
            {
                stages[stageNumber].Run(menuManager, SessionContext);
            }
            catch (Exception e)
            {
                // As for an unsupported task: the participant sees the error and may go on.
                Debug.LogException(e);
                menuManager.InitiateErrorBreak($"Unable to run stage {stages[stageNumber].Description}:\n{e.Message}", 6, false, true);
            }
        }

        /// <summary>
        /// The running session element is done: runs the next one. A session that runs out of
        /// elements without an end element goes back to the login.
        /// </summary>
        public void CompleteElement()
        {
            if (ProtocolManager.CompleteElement() == ProtocolStatus.Normal)
            {
                ProtocolManager.ExecuteNextElement(false);
                return;
            }

            sessionContext = null;
            PlayerData.LogOut();
            menuManager.SetWindowState(MenuManager.WindowState.Title);
        }

        /// <summary>
        /// Marks the rest of the session done, forgets its script context and shows the lockdown
        /// message, which has no way on.
        /// </summary>
        public void EndSession(string message)
        {
            while (ProtocolManager.CompleteElement() == ProtocolStatus.Normal)
            {
            }

            sessionContext = null;
            menuManager.InitiateLockdown(message);
        }

        private static void Unfold(string batteryName, List<BatteryStage> unfolded, HashSet<string> open)
        {
            // A battery that contains itself would never end; the inner use is left out.
            if (!open.Add(batteryName))
            {
                Debug.LogError($"Battery {batteryName} contains itself.");
                return;
            }

            foreach (BatteryStage stage in BatterySerialization.GetBattery(batteryName).Stages)
            {
                if (stage is SubBatteryStageInfo subBattery)
                {
                    Unfold(subBattery.BatteryName, unfolded, open);
                }
                else
                {
                    unfolded.Add(stage);
                }
            }

            open.Remove(batteryName);
        }
    }
}
