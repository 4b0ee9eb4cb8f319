/*
 * Registers in-game developer console commands when this component wakes, and routes each command
 * to a private handler that finds the right game manager or scene object and acts on it. The
 * handlers cover the job flow, quests, money, audio checks, car paint statistics, scene loading,
 * teleporting, rendering toggles and debug windows. Many handlers first get a manager through
 * GameplayManager.TryGetManager and do nothing when it is missing, so those commands are silent
 * no-ops outside gameplay. The job commands all work on the jobs manager's single garaged job.
 * SpawnJob runs as a coroutine on this component because it has to wait for the old job to clear,
 * and JobSkipTo chains other handlers in a fixed order.
 */
using System.Collections;
using System.Text;
using Dalmelix.Interactables;
using Dalmelix.Jobs;
using Dalmelix.Managers;
using Dalmelix.Quests;
using Dalmelix.Quests.Conditions;
using Dalmelix.Quests.Descriptors;
using Dalmelix.Vehicles;
using IngameDebugConsole;
using MELRALIX;
using MELRALIX.Audio;
using MELRALIX.Saving;
using PolymindGames;
using PolymindGames.MovementSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Splines;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace Dalmelix.Debugging
{
    /// <summary>
    /// Must sit on an active object in a loaded scene: Awake does the registering, and SpawnJob's
    /// coroutine runs on this component.
    /// </summary>
    public class CommandsManager : MonoBehaviour
    {
        private void Awake()
        {
            // The generic arguments of AddCommand set the parameter types the console parses the
            // typed arguments into before it calls the handler.
            DebugLogConsole.AddCommand("job_accept", "Allows accept currently spawned job", AcceptJob);
            DebugLogConsole.AddCommand("job_complete", "Force current job complete", CompleteJob);
            DebugLogConsole.AddCommand("job_reject", "Reject currently spawned job or cancel if jobs is already accepted", RejectJob);
            DebugLogConsole.AddCommand<int>("job_lock_spawn", "Block spawning next job, [1 - lock, 0 - unlock]", BlockJobSpawning);
            DebugLogConsole.AddCommand<string>("job_spawn", "Spawn job with id IN GARAGE from the parameter, if job is spawned or accepted will be canceled/rejected", SpawnJob);
            DebugLogConsole.AddCommand<int>("job_skip_to", "Skips current job towards set stage", JobSkipTo);
            // Both values go to the jobs manager unchecked, so a min above max is passed on as
            // typed.
            DebugLogConsole.AddCommand<int, int>("job_spawn_delay", "Sets delay range for spawning jobs", SetJobSpawnDelay);
            DebugLogConsole.AddCommand("audio_sources", "Counting Audio sources on scene", CountAudioSources);
            DebugLogConsole.AddCommand("audio_mixers", "Printing Current Mixers Volume", PrintAudioMixers);
            DebugLogConsole.AddCommand<string>("audio_mixer", "Printing Game Object Audio Mixer", GetAudioMixer);
            DebugLogConsole.AddCommand<int>("add_money", "Add money for player", AddMoney);
            DebugLogConsole.AddCommand<int>("consume_money", "Remove money from player", ConsumeMoney);
            DebugLogConsole.AddCommand("body_info", "Print current job body info", PrintJobBodyInfo);
            // The console trims the name, so this is the one-argument overload of "body_info";
            // the console picks between the two by the number of arguments given.
            DebugLogConsole.AddCommand<string>("body_info ", "Print target car body info", PrintCarBodyInfo);
            DebugLogConsole.AddCommand("colors_info", "Print current job car paint colors amount", PrintGaragedJobColorsInfo);
            // Same name as the zero-argument command above; this form picks cars by name instead
            // of using the garaged job.
            DebugLogConsole.AddCommand<string>("colors_info", "Print target car paint colors amount", PrintCarColorsInfo);
            DebugLogConsole.AddCommand("quest_stage_skip", "Allows to skip current active stage", SkipStage);
            DebugLogConsole.AddCommand<string>("quest_activate", "Activate quest with id", ActivateQuest);

            DebugLogConsole.AddCommand<string>("ls", "Load scene with name", LoadScene); 
            DebugLogConsole.AddCommand<string>("tp", "Teleport to position", Teleport);
            DebugLogConsole.AddCommand<bool>("car_debug", "Showing panel with car info", ShowCarDebug);

            DebugLogConsole.AddCommand("test_performance", "Testing performance, do not press nothing while active", TestPerformance);
            DebugLogConsole.AddCommand("kill_npcs", "Kill all NPCs in scene", KillAllNpcs);
            DebugLogConsole.AddCommand<float>("set_speed_modifier", "Modify player speed by velocity*value", SetMovementModifier);

            DebugLogConsole.AddCommand("spawn_quest_debug_items", "If possible enable debug items for active quest", SpawnQuestDebugItems);
            DebugLogConsole.AddCommand("show_save_lockers", "Printing all lockers preventing saving", ShowSaveLockers);

            DebugLogConsole.AddCommand("clear_memory", "Clearing memory fron unused assets", ClearMemory);
            DebugLogConsole.AddCommand<int>("set_fps", "Set target fps", SetFps); 
            DebugLogConsole.AddCommand("auto_save_remaining_cooldown", "Prints is auto save had cooldown or just waiting for trigger", RemainingCooldownAutoSave);
            DebugLogConsole.AddCommand<bool>("objects_debug", "Showing panel with disabling objects", ShowDisableObject);
            DebugLogConsole.AddCommand<bool>("set_clouds", "Set if clouds should be visible", SetClouds);
            
            DebugLogConsole.AddCommand("rr", "Restarting current scene", RestartScene); 
        }

        private void RestartScene()
        {
            // Reloads whatever scene the loader reports as current, through the same loader that
            // other scene changes use.
            Game.Instance.SceneLoader.LoadScene(Game.Instance.SceneLoader.Current);
        }

        private void SetClouds(bool state)
        {
            Volume[] volumes = FindObjectsByType<Volume>(FindObjectsSortMode.None);
            
            foreach (Volume volume in volumes)
            {
                // Local volumes are skipped, so only global profiles get their clouds switched.
                if (!volume.isGlobal)
                    continue;
                
                // Profiles without a CloudLayer override are left unchanged.
                if (volume.profile.TryGet(out CloudLayer clouds))
                {
                    clouds.active = state;
                }
            }
        }

        private void SetFps(int fps)
        {
            // Unity ignores targetFrameRate while vSyncCount is non-zero, so vSync is switched off
            // first; this command does not turn it back on.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = fps;
        }
        
        private void ShowCarDebug(bool visible)
        {
            CarsInfoDebugWindow debugWindow = FindAnyObjectByType<CarsInfoDebugWindow>();

            // With no window in the scene the command does nothing.
            if (debugWindow == null)
                return;
            
            debugWindow.Show(visible);
        }

        private void Teleport(string pos)
        {
            // Expects "x,y,z": "10.5,2,-3" splits into three parts and becomes (10.5, 2, -3),
            // while "1,,2" leaves two parts after empty entries are removed and is ignored.
            string[] str = pos.Split(",", System.StringSplitOptions.RemoveEmptyEntries);

            if (str.Length != 3)
                return;

            // Invariant culture means the decimal mark must be a dot, and NumberStyles.Float
            // accepts surrounding whitespace, so "1, 2, 3" also parses; if any part fails, nothing
            // moves.
            if (float.TryParse(str[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var x) &&
                float.TryParse(str[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var y) &&
                float.TryParse(str[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var z))
            {
                Vector3 point = new Vector3(x, y, z);

                // The player is placed with identity rotation, so their facing is reset as well as
                // their position.
                if(PolymindGames.Player.LocalPlayer)
                    PolymindGames.Player.LocalPlayer.GetModule<ICharacterMotor>().Teleport(point, Quaternion.identity);
            }
        }

        /// <summary>
        /// Loads any scene of the build by name, loaded or not.
        /// </summary>
        private void LoadScene(string sceneName)
        {
            // Names that cannot be loaded are ignored without any message.
            if (Application.CanStreamedLevelBeLoaded(sceneName))
            {
                Game.Instance.SceneLoader.LoadSceneHidden(sceneName);
            }
        }
        
        /// <summary>
        /// The match is a case-insensitive substring, so "sed" matches "Sedan_01", and an empty
        /// argument matches every car that has an Identifier; every match is printed.
        /// </summary>
        private void PrintCarColorsInfo(string identifier)
        {
            Car[] cars = FindObjectsByType<Car>(FindObjectsSortMode.None);

            foreach (var car in cars)
            {
                if (car.Identifier == null)
                    continue;

                if (car.Identifier.name.Contains(identifier, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    PrintCarColorsInfo(car);
                }
            }
        }

        private void PrintGaragedJobColorsInfo()
        {
            // Only an active (accepted) garaged job is printed; a job that is still waiting is
            // skipped.
            if (GameplayManager.TryGetManager(out IJobsManager jobsManager) &&
                jobsManager.IsGaragedJobActive)
            {
                JobData jobData = jobsManager.GetGaragedJob();

                PrintCarColorsInfo(jobData.Car);
            }
        }

        private void PrintCarColorsInfo(Car car)
        {
            // Both the body module and the colors manager are needed, otherwise nothing is logged.
            if (car.TryGetModule(out ICarBodyModule carBody) && GameplayManager.TryGetManager(out IColorsManager colorsManager))
            {
                Debug.Log("********** COLORS INFO FOR: " + car.gameObject.name + " ************");

                // One line per color the colors manager knows, with that color's painted pixel
                // count and progress from the body module.
                foreach (PaintColorData paintColorData in colorsManager.Colors)
                {
                    long pixels = carBody.GetPaintPixels(paintColorData);
                    float progress = carBody.CalculateTotalPaintProgress(paintColorData);

                    Debug.Log($"For color: {paintColorData.ColorName} painted pixels: {pixels} and progress: {progress}");
                }

                Debug.Log("********** END COLORS INFO ************");
            }
        }

        private void PrintCarBodyInfo(string identifier)
        {
            Car[] cars = FindObjectsByType<Car>(FindObjectsSortMode.None);

            foreach (var car in cars)
            {
                if(car.Identifier == null)
                    continue;
                
                // Same matching rules as the colors command: case-insensitive substring, every
                // match printed.
                if (car.Identifier.name.Contains(identifier, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    PrintCarBodyInfo(car);
                }
            }
        }
        
        private void PrintJobBodyInfo()
        {
            if (GameplayManager.TryGetManager(out IJobsManager jobsManager) &&
                jobsManager.IsGaragedJobActive)
            {
                JobData jobData = jobsManager.GetGaragedJob();

                PrintCarBodyInfo(jobData.Car);
            }
        }
        
        private void PrintCarBodyInfo(Car car)
        {
            if (car.TryGetModule(out ICarBodyModule carBody))
            {
                Debug.Log("********** BODY INFO FOR: " + car.gameObject.name + " ************");

                // Logs pixel count and normalized amount for every value of the PaintableProperty
                // enum.
                foreach (var type in System.Enum.GetValues(typeof(PaintableProperty)))
                {
                    PaintableProperty property = (PaintableProperty)type;

                    long pixels = carBody.CalculatePixels(property);
                    float progress = carBody.CalculateNormalizedAmount(property);

                    Debug.Log($"For: {type} pixels is: {pixels} and progress: {progress}");
                }

                Debug.Log("********** END BODY INFO ************");
            }
        }

        private void PrintAudioMixers()
        {
            // Collected into one string so the console shows a single entry with one line per
            // mixer channel.
            StringBuilder builder = new StringBuilder();
            
            foreach (var type in System.Enum.GetValues(typeof(MixerChannel)))
            {
                MixerChannel c = (MixerChannel)type;
                
                builder.AppendLine($"{c}: {Game.Instance.AudioController.GetVolume(c)}");
            }

            // ReceivedLog writes straight into the console with no stack trace, not through
            // Debug.Log.
            DebugLogManager.Instance.ReceivedLog(builder.ToString(), null, LogType.Log);
        }

        private void GetAudioMixer(string go)
        {
            // Inactive sources are included, so a disabled object can still be looked up.
            AudioSource[] audioSources = FindObjectsByType<AudioSource>(FindObjectsInactive.Include, FindObjectsSortMode.None);

            // The name must match exactly, case included; when several sources share it, only the
            // first one found is reported.
            AudioSource source = System.Array.Find(audioSources, x => x.name == go);

            if (!source)
            {
                DebugLogManager.Instance.ReceivedLog($"Object Not Found: {go}", null, LogType.Log);
                return;
            }

            string name = source.outputAudioMixerGroup ? source.outputAudioMixerGroup.name : "Non";
            
            DebugLogManager.Instance.ReceivedLog($"For object: {go} mixer group is: {name}", null, LogType.Log);
        }

        private void CountAudioSources()
        {
            // This overload leaves out inactive objects, so the count covers only active sources.
            AudioSource[] audioSources = FindObjectsByType<AudioSource>(FindObjectsSortMode.None);
            int sourcesCount = audioSources.Length;

            DebugLogManager.Instance.ReceivedLog($"Total Audio Sources: {sourcesCount}", null, LogType.Log);
        }

        private void SpawnJob(string jobID)
        {
            // The job id must resolve to a Job asset in the database and a jobs manager must
            // exist, otherwise nothing happens.
            if (GameplayManager.TryGetManager(out IJobsManager jobsManager) &&
                Game.Instance.Database.Scriptables.TryGet(jobID, out Job job))
            {
                StartCoroutine(SpawnJobEnumerator(jobsManager, job));
            }
        }

        private IEnumerator SpawnJobEnumerator(IJobsManager jobsManager, Job job)
        {
            // A job still waiting is rejected and an accepted one is cancelled, so the garage can
            // be emptied in either state.
            if (jobsManager.IsGaragedJobWaiting)
            {
                jobsManager.RejectJob(jobsManager.GetGaragedJob());
            }
            else if (jobsManager.IsGaragedJobActive)
            {
                jobsManager.CancelJob(jobsManager.GetGaragedJob());
            }

            // Spawns only after the old garaged job is fully gone, then flags the new one as
            // garaged so it lands in the garage.
            yield return new WaitWhile(() => jobsManager.IsGarageJobExists);
            
            jobsManager.SpawnJob(new JobSpawnConfig() { Job = job, IsGaragedJob = true });
        }

        private void AcceptJob()
        {
            if (!GameplayManager.IsInitialized)
                return;
            
            if (GameplayManager.TryGetManager(out IJobsManager jobsManager))
            {
                // An already accepted job is left alone; only a waiting job is accepted.
                if (jobsManager.IsGaragedJobActive)
                    return;
                
                if (jobsManager.IsGaragedJobWaiting)
                {
                    JobData jobData = jobsManager.GetGaragedJob();
                    jobsManager.AcceptJob(jobData, true);
                }
            }
        }

        private void CompleteJob()
        {
            if (!GameplayManager.IsInitialized)
                return;
            
            if (GameplayManager.TryGetManager(out IJobsManager jobsManager))
            {
                if (!jobsManager.IsGaragedJobActive)
                    return;

                jobsManager.CompleteJob(jobsManager.GetGaragedJob(), new JobCompleteConfig(true, true, true));
            }
        }

        private void RejectJob()
        {
            // IsGarageJobExists is true for a waiting or an accepted job, so both get rejected
            // here.
            if (GameplayManager.TryGetManager(out IJobsManager jobsManager) && jobsManager.IsGarageJobExists)
            {
                jobsManager.RejectJob(jobsManager.GetGaragedJob());
            }
        }

        private void BlockJobSpawning(int spawnEnabled)
        {
            if (GameplayManager.TryGetManager(out IJobsManager jobsManager))
            {
                // Any value above 0 locks (5 locks) and anything else unlocks (0 or -1). The lock
                // is keyed by this component's GameObject, so unlocking passes the same key.
                if (spawnEnabled > 0)
                    jobsManager.SpawnLocker.AddLocker(gameObject);
                else
                    jobsManager.SpawnLocker.RemoveLocker(gameObject);
            }
        }

        private void JobSkipTo(int index)
        {
            if (!GameplayManager.IsInitialized)
                return;
            
            if (GameplayManager.TryGetManager(out IJobsManager jobsManager))
            {
                // Spawning stays locked from the forced completion until SetOrder has changed the
                // order; after unlocking, RejectJob discards a garaged job if one exists.
                BlockJobSpawning(1);
                CompleteJob();

                jobsManager.SetOrder(index);
                
                BlockJobSpawning(0);
                RejectJob();
            }
        }

        private void SetJobSpawnDelay(int min, int max)
        {
            if (!GameplayManager.IsInitialized)
                return;
            
            if (GameplayManager.TryGetManager(out IJobsManager jobsManager))
            {
                jobsManager.SetJobSpawnDelay(min, max);
            }
        }

        private void SkipStage()
        {
            if (!GameplayManager.IsInitialized)
                return;
            
            if (GameplayManager.TryGetManager(out IQuestsManager questsManager))
            {
                QuestProgressData quest = questsManager.GetTrackedQuest();

                // Nothing happens without a tracked quest or a current stage.
                if (quest != null && quest.Stage != null)
                {
                    // Requests completion of every condition of the current stage; what that does
                    // is left to the quests manager.
                    foreach (StageCondition condition in quest.Stage.Conditions)
                    {
                        questsManager.RequestQuestConditionCompleted(condition);
                    }
                }
            }
        }

        private void AddMoney(int money)
        {
            if (GameplayManager.TryGetManager(out ICurrencyManager currencyManager))
            {
                currencyManager.AddMoney(money);
            }
        }

        private void ConsumeMoney(int money)
        {
            if (GameplayManager.TryGetManager(out ICurrencyManager currencyManager))
            {
                currencyManager.ConsumeMoney(money);
            }
        }

        private void ActivateQuest(string questID)
        {
            // The id must resolve to a Quest asset in the database.
            if (Game.Instance.Database.Scriptables.TryGet(questID, out Quest quest) &&
                GameplayManager.TryGetManager(out IQuestsManager questsManager))
            {
                questsManager.RequestQuestActivation(quest);
            }
        }

        private void KillAllNpcs()
        {
            TEST_NPC_Killer.KillAllNPCS();

            // The message is logged after the kill call whatever it did.
            DebugLogManager.Instance.ReceivedLog($"All NPCs have been killed.", null, LogType.Log);
        }

        private void TestPerformance()
        {
            PerformanceTester testPerformance = FindAnyObjectByType<PerformanceTester>();
            
            if(testPerformance == null)
                return;
            
            testPerformance.Test();
        }
        
        private void SetMovementModifier(float movementSpeed)
        {
            if(PolymindGames.Player.LocalPlayer.TryGetModule(out IMovementController movementController))
            {
                movementController.VelocityModifier.Add(() => movementSpeed);
            }
        }

        private void SpawnQuestDebugItems()
        {
            // Works only on the tracked quest; without one no listener is touched.
            if (GameplayManager.TryGetManager(out IQuestsManager questsManager) && questsManager.GetTrackedQuest() != null)
            {
                Quest quest = questsManager.GetTrackedQuest().Quest;
                DebugQuestListener[] debugStandInstances = FindObjectsByType<DebugQuestListener>(FindObjectsSortMode.None);

                foreach (DebugQuestListener debugStand in debugStandInstances)
                {
                    // Each listener compares the quest itself and stays hidden when it belongs to
                    // another quest.
                    debugStand.TryEnable(quest);
                }
            }
        }

        private void ShowSaveLockers()
        {
            StringBuilder str = new StringBuilder();
            
            str.AppendLine("Save Lockers:");

            // With no lockers the log holds only the header line, meaning nothing is blocking
            // saving.
            foreach (string locker in Game.Instance.SaveManager.GetLockers())
            {
                str.AppendLine(locker);
            }
            
            Debug.Log(str.ToString());
        }

        private void ClearMemory()
        {
            Game.ClearMemory();
        }
        
        private void RemainingCooldownAutoSave()
        {
            AutoSave target = FindAnyObjectByType<AutoSave>();
            
            if (target)
            {
                float cooldown = target.RemainingCooldown;
                
                // A cooldown of about zero counts as ready; without an AutoSave in the scene
                // nothing is printed.
                Debug.Log(Mathf.Approximately(cooldown, 0f) ? "Auto Save is ready to save!" : $"Next Auto Save: {cooldown}");
            }
        }

        private void ShowDisableObject(bool state)
        {
            DisableObjectsDebugWindow debugWindow = FindAnyObjectByType<DisableObjectsDebugWindow>();

            if (debugWindow == null)
                return;
            
            debugWindow.Show(state);
        }
    }
}
