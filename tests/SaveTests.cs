/*
 * Drives the running game through save and load round trips and checks that each kind of state
 * comes back as it was. Each test starts a game with TestGame.Start and changes state in one of
 * three ways: debug console commands, scripted input through Host.Program.RunLine, or direct calls
 * on scene components. It then saves into a numbered slot and loads it, and WaitForLoad steps
 * frames until the load is done. After the load every object is looked up again, because the load
 * rebuilds the room and earlier references point at objects that are gone. The helpers reach the
 * shared SaveManager through Game.Instance, pick slots by SlotID, and find room objects under the
 * active "GameRoom" object.
 */
using System.IO;
using System.Linq;
using Dalmelix.Gameplay.NPC;
using Dalmelix.Interactables;
using Dalmelix.Managers;
using Dalmelix.Vehicles;
using ES3Internal;
using IngameDebugConsole;
using MELRALIX;
using MELRALIX.Saving;
using System.Collections.Generic;
using Dalmelix.Gameplay.Actions;
using Dalmelix.Quests;
using Dalmelix.UI;
using PolymindGames.UISystem;
using Simplicity.SaveSystem.UI;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class SaveTests
    {
        /// <summary>
        /// Expression-bodied, so every access reads Game.Instance again. After the new-run test
        /// replaces the Game instance, all helpers switch to the new manager.
        /// </summary>
        private static SaveManager Saves => Game.Instance.SaveManager;

        /// <summary>
        /// OfType skips entries in SavesData that are not SaveSlotData, and First throws if no slot
        /// has the id. The id is not the displayed number: the assertions expect slot 0 titled
        /// "Save 1" and slot 4 shown as "Save 5".
        /// </summary>
        private static SaveSlotData Slot(int id) => Saves.SavesData.OfType<SaveSlotData>().First(x => x.SlotID == id);

        /// <summary>
        /// Blocks until a requested load has finished. It steps frames while the scene loader is
        /// busy or GameplayManager is not yet initialized. The do-while makes at least one frame
        /// pass, so a load requested just before the call gets a chance to begin. ++frames stops
        /// the loop once it reaches 3000, so it runs at most 3000 frames. There is no exception on
        /// timeout: the test simply carries on, and its assertions report the failure.
        /// </summary>
        private static void WaitForLoad()
        {
            int frames = 0;
            do
                TestGame.Frames(1);
            while ((Game.Instance.SceneLoader.IsLoading || !GameplayManager.IsInitialized) && ++frames < 3000);
            // One extra frame passes after the load conditions are met and before SetupNewGame
            // runs.
            TestGame.Frames(1);
            // The next test's room starts a new game.
            Saves.SetupNewGame();
        }

        /// <summary>
        /// Writes a private instance field through reflection and returns the same object, so a
        /// call can be chained, as in Field(...).Invoke(). GetType().GetField only sees fields
        /// declared on the runtime type itself, not private fields of base classes. An unknown name
        /// makes GetField return null, and SetValue then throws NullReferenceException.
        /// </summary>
        private static T Field<T>(T target, string name, object value)
        {
            target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
            return target;
        }

        [Fact]
        public void SaveToSlot_ListsItThenLoadBringsMoneyAndQuestBack()
        {
            TestGame.Start();
            // Records the order of the save events. The handlers stay attached to the manager
            // after the test, which is why only the first two entries are checked later.
            var events = new List<string>();
            Saves.SaveStarted += _ => events.Add("started");
            Saves.SaveCompleted += _ => events.Add("completed");
            var currency = GameplayManager.GetManager<ICurrencyManager>();
            var quests = GameplayManager.GetManager<IQuestsManager>();
            var quest = Game.Instance.Database.Scriptables.Get<Quest>("quest_first_job");
            DebugLogConsole.ExecuteCommand("add_money 250");
            quests.StartQuest(quest);
            QuestStage stage = quests.GetAcceptedQuests().First(x => x.Quest == quest).Stage;
            // The extra data goes onto the first condition of the accepted quest and must read
            // back as 40 after the load.
            quests.SetQuestAdditionalData(quests.GetAcceptedQuests().First(x => x.Quest == quest).Conditions.First(), "additional_money", 40);
            // Read after add_money and StartQuest but before Save, so this is exactly the amount
            // written to the slot.
            int saved = currency.Money;
            SaveSlotData slot = Slot(0);

            Saves.Save(slot);
            // Spending 100 after the save means the equality check after loading can only pass if
            // the load restored the saved amount. An untouched value would not pass.
            DebugLogConsole.ExecuteCommand("consume_money 100");
            var phases = new List<string>();
            // Runs when the loaded scene arrives. It first records whether GameplayManager reports
            // loading, then subscribes to the three loading events so that phases captures the
            // order they fire in. The expected sequence is "loading True", objects, after,
            // finished.
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) =>
            {
                phases.Add("loading " + GameplayManager.IsLoading);
                GameplayManager.LoadingObjectsState += () => phases.Add("objects");
                GameplayManager.AfterObjectsStateLoaded += () => phases.Add("after");
                GameplayManager.LoadingFinished += () => phases.Add("finished");
            };
            // Subscribed before Load so the handler is in place when the new scene's sceneLoaded
            // fires.
            SceneManager.sceneLoaded += onLoaded;
            Saves.Load(slot);
            WaitForLoad();
            // Detached once loading is over so scene loads in later tests no longer run this
            // handler.
            SceneManager.sceneLoaded -= onLoaded;

            // Take(2) checks only the first two entries, so any later save events recorded by the
            // still-attached handlers do not fail the check.
            Assert.Equal(new[] { "started", "completed" }, events.Take(2));
            Assert.Equal("Save 1", slot.Title);
            Assert.True(slot.PlayTime >= 0 && slot.SaveDate.Length > 0);
            // The state file name carries the slot id, here save_0.sav under
            // persistentDataPath/Saves.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Saves", "save_0.sav")));
            Assert.Equal(new[] { "loading True", "objects", "after", "finished" }, phases);
            Assert.False(GameplayManager.IsLoading);
            Assert.Equal(saved, GameplayManager.GetManager<ICurrencyManager>().Money);
            // The quests manager is fetched again instead of reusing the earlier reference, so the
            // values come from the manager that exists after the load.
            QuestProgressData loaded = GameplayManager.GetManager<IQuestsManager>().GetAcceptedQuests().First(x => x.Quest == quest);
            Assert.Equal(stage, loaded.Stage);
            Assert.Equal(40, loaded.AdditionalData["additional_money"]);
        }

        [Fact]
        public void HeldLocker_StopsQuickSaveUntilReleased_ThenQuickLoadRestoresAndDestroyedStaysDestroyed()
        {
            TestGame.Start();
            // Clearing the quick save slot first makes the HasData check below meaningful, since
            // no earlier test can have left data there.
            Saves.Clear(Saves.QuickSaveSlot);
            var locker = new GameObject("Crane");
            // Field sets the private _locker to the "Crane" object, and Invoke then registers it.
            // That is why GetLockers is expected to contain "Crane".
            Field(new SetSaveLocker(), "_locker", locker).Invoke();
            var save = Object.FindAnyObjectByType<AutoSave>().gameObject;
            // Object.Destroy takes effect at the end of the frame. The single frame that follows
            // lets the AutoSave object disappear before any saving happens.
            Object.Destroy(save);
            TestGame.Frames(1);

            // The quick save is requested while the locker is held. Two frames later the slot must
            // still be empty and saving must be reported as not allowed.
            new QuickSaveGameAction().Invoke();
            TestGame.Frames(2);
            Assert.False(Saves.IsSavingAllowed);
            Assert.Contains("Crane", Saves.GetLockers());
            Assert.False(Saves.QuickSaveSlot.HasData);
            // No second quick save is requested after the lock is released. The slot filling
            // within two frames shows the held request is carried out once the locker is gone.
            Field(new RemoveSaveLocker(), "_locker", locker).Invoke();
            TestGame.Frames(2);
            Assert.True(Saves.QuickSaveSlot.HasData);

            new LoadQuickSaveAction().Invoke();
            WaitForLoad();
            // AutoSave was destroyed before the quick save, so it must stay absent after the quick
            // load rather than being rebuilt from the scene.
            Assert.Null(Object.FindAnyObjectByType<AutoSave>());
        }

        [Fact]
        public void QuickSave_IsMadeWhenTheWelcomeQuestStarts_ContinueBringsTheQuestBack()
        {
            TestGame.Start();
            // The test relies on the game making a quick save during this wait. The check below
            // requires the quick save slot to be the newest filled slot.
            Host.Program.RunLine("wait 12");
            Host.Program.RunLine("ls MainMenu");
            Host.Program.RunLine("click MainMenu/Menu/Continue");
            WaitForLoad();

            // Orders filled slots by SaveTime, newest first, and takes the first. Assert.Same then
            // requires that slot to be the QuickSaveSlot object itself. First throws if no slot
            // has data.
            Assert.Same(Saves.QuickSaveSlot, Saves.SavesData.OfType<SaveSlotData>().Where(x => x.HasData).OrderByDescending(x => x.SaveTime).First());
            Assert.Contains("quest_welcome", GameplayManager.GetManager<IQuestsManager>().GetAcceptedQuests().Select(x => x.Quest.name));
        }

        [Fact]
        public void SaveWhileARandomJobWaits_LoadedBringsTheSameNextJob()
        {
            TestGame.Start();
            // Slot 3 is cleared first so the slot in the save window shows its Empty view. The
            // scripted click below targets "Empty/Select".
            Saves.Clear(Slot(3));
            var spawned = new List<string>();
            // The script sets the spawn delay to zero, runs and completes jobs, then sets the
            // delay to 40 before the last completion. It then saves through the pause menu into
            // slot 3 and closes the menus, all before any spawn is recorded.
            foreach (string line in new[] { "job_spawn_delay 0 0", "wait 35", "job_accept", "job_complete", "wait 15", "job_accept",
                "job_spawn_delay 40 40", "job_complete", "escape", "click GameRoom/Pause/Menu/Save",
                "click GameRoom/Save/SaveWindow/List/Container/SaveSlot(Clone)[3]/Empty/Select", "escape", "escape" })
                Host.Program.RunLine(line);
            // Subscribed only after the save, so the list records just the job spawned during the
            // following 40 seconds.
            GameplayManager.GetManager<IJobsManager>().OnJobSpawned += d => spawned.Add(d.Job.name);
            Host.Program.RunLine("wait 40");

            // The slot now holds data, so the load path clicks its "Save/Select" button instead of
            // the Empty one.
            foreach (string line in new[] { "escape", "click GameRoom/Pause/Menu/Load", "click GameRoom/Pause/LoadWindow/List/Container/SaveSlot(Clone)[3]/Save/Select" })
                Host.Program.RunLine(line);
            WaitForLoad();
            // Subscribed again on the manager obtained after the load. The expected count of two
            // needs one spawn in each 40-second window, and the equality check needs both spawns
            // to be the same job.
            GameplayManager.GetManager<IJobsManager>().OnJobSpawned += d => spawned.Add(d.Job.name);
            Host.Program.RunLine("wait 40");
            Assert.Equal(2, spawned.Count);
            Assert.Equal(spawned[0], spawned[1]);
        }

        [Fact]
        public void ClearedSlot_IsEmptyAndMissingStateFile_StartsNewGame()
        {
            TestGame.Start();
            Saves.Save(Slot(2));
            Saves.Save(Slot(3));
            // HasAnySave must report true once both slots have been written.
            Assert.True(Saves.HasAnySave());

            Saves.Clear(Slot(2));
            // Slot 3 keeps its slot entry, but its state file is removed from disk before it is
            // loaded.
            File.Delete(Path.Combine(Application.persistentDataPath, "Saves", "save_3.sav"));
            // The cleared slot is loaded, and SaveData is checked right away, before any frame
            // passes. It must be null, meaning no save data was handed to the game's
            // initialization.
            Saves.Load(Slot(2));
            Assert.Null(Game.Instance.GameInitializationData.SaveData);
            // Loading slot 3, whose state file is gone, must still end with GameplayManager
            // initialized and not loading. The test waits for that.
            Saves.Load(Slot(3));
            WaitForLoad();

            Assert.False(Slot(2).HasData);
            // The check looks for save_2.json, a different extension from the .sav files checked
            // in other tests.
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "Saves", "save_2.json")));
            Assert.True(GameplayManager.IsInitialized);
            Assert.False(GameplayManager.IsLoading);
        }

        [Fact]
        public void JobInProgress_RoundTrip_CarAndPartsComeBack_ThenCompletingItAutoSaves()
        {
            TestGame.Start();
            DebugLogConsole.ExecuteCommand("job_spawn job_battery");
            // Each console command is followed by three seconds of game time before the next step.
            TestGame.Seconds(3);
            DebugLogConsole.ExecuteCommand("job_accept");
            TestGame.Seconds(3);
            JobData job = GameplayManager.GetManager<IJobsManager>().GetTrackedJob();
            // The mirror slot and the car position are captured before saving so they can be
            // compared with the loaded car.
            CarPartSlot mirror = job.Car.GetComponentsInChildren<CarPartSlot>().First(x => x.name == "Mirror");
            Vector3 position = job.Car.transform.position;

            Saves.Save(Slot(1));
            // Load follows Save directly, so the loaded state must match what was just written.
            Saves.Load(Slot(1));
            WaitForLoad();

            JobData loaded = GameplayManager.GetManager<IJobsManager>().GetTrackedJob();
            Assert.NotNull(loaded);
            Assert.Equal(job.Job, loaded.Job);
            Assert.True(loaded.IsAccepted);
            Assert.Equal(position, loaded.Car.transform.position);
            // The predicate form of Assert.Single requires exactly one Car with the tracked car's
            // identifier. A second copy from the scene plus the save would fail.
            Assert.Single(Object.FindObjectsByType<Car>(FindObjectsSortMode.None), c => c.Identifier == loaded.Car.Identifier);
            CarPartSlot[] slots = loaded.Car.GetComponentsInChildren<CarPartSlot>();
            // The battery slot must come back empty, while the mirror must come back as the
            // original part with the same quality.
            Assert.False(slots.First(x => x.name == "Battery").IsOccupied);
            CarPartSlot loadedMirror = slots.First(x => x.name == "Mirror");
            Assert.True(loadedMirror.IsAttachedPartOriginal);
            Assert.Equal(mirror.CarPart.Quality, loadedMirror.CarPart.Quality);
            // Exactly one CarPartBehaviour in the scene may match the loaded car's identifier.
            Assert.Single(Object.FindObjectsByType<CarPartBehaviour>(FindObjectsSortMode.None), p => p.Part.IsCarMatching(loaded.Car.Identifier));

            DebugLogConsole.ExecuteCommand("job_complete");
            // Completing the job must fill the auto save slot within two frames and leave the
            // AutoSave cooldown running.
            TestGame.Frames(2);
            Assert.True(Saves.AutoSaveSlot.HasData);
            Assert.True(Object.FindAnyObjectByType<AutoSave>().RemainingCooldown > 0f);
        }
    

        [Fact]
        public void SavedGame_ComesBackInANewRunOfTheProgram_WithTheRoomsWrenchInHand()
        {
            TestGame.Start();
            DebugLogConsole.ExecuteCommand("job_spawn job_battery");
            TestGame.Seconds(3);
            DebugLogConsole.ExecuteCommand("job_accept");
            TestGame.Seconds(3);
            DebugLogConsole.ExecuteCommand("add_money 75");
            var quest = Game.Instance.Database.Scriptables.Get<Quest>("quest_first_job");
            GameplayManager.GetManager<IQuestsManager>().StartQuest(quest);
            int money = GameplayManager.GetManager<ICurrencyManager>().Money;
            // The stage is kept by name, and quests are compared by name after the reboot, so the
            // checks do not depend on object identity across the new run.
            string stage = GameplayManager.GetManager<IQuestsManager>().GetAcceptedQuests().First(x => x.Quest == quest).Stage.name;
            // Teleports next to the wrench, looks at it and interacts, so the player is holding
            // the wrench when the save is made.
            foreach (string line in new[] { "tp 10,0,2.8", "look GameRoom/Hands/Wrench", "interact" })
                Host.Program.RunLine(line);
            Saves.Save(Slot(4));

            // A new run: the engine and the game's service root start again over the same data folder.
            EngineLoop.Reset();
            // Clears Game's private static _instance through reflection, so the previous run's
            // object is no longer stored there when Boot runs.
            typeof(Game).GetField("_instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            Host.Program.Boot(TestGame.DataPath);
            Saves.Load(Slot(4));
            WaitForLoad();

            // Every value is read from managers reached after the reboot and load. The money,
            // quest stage and held wrench must match what was captured before the save.
            JobData job = GameplayManager.GetManager<IJobsManager>().GetTrackedJob();
            Assert.Equal("job_battery", job.Job.UniqueID.Identifier);
            Assert.Equal(2, job.Car.GetComponentsInChildren<CarPartSlot>().Length);
            Assert.Equal(money, GameplayManager.GetManager<ICurrencyManager>().Money);
            Assert.Equal(stage, GameplayManager.GetManager<IQuestsManager>().GetAcceptedQuests().First(x => x.Quest.name == quest.name).Stage.name);
            // Assert.Same requires the player's held object to be exactly the ToolWrench under
            // Player/View/Hands/Wrench in the reloaded room.
            Assert.Same(Room.Find("Player/View/Hands/Wrench").GetComponent<ToolWrench>(), PolymindGames.Player.LocalPlayer.GetModule<Dalmelix.Player.HoldingModule>().Holding);
        }

        /// <summary>
        /// Loads the main menu scene and steps frames until the scene loader is idle. The do-while
        /// always steps at least one frame. Unlike WaitForLoad there is no frame cap. Returns the
        /// first MainMenuUI found, or null if there is none.
        /// </summary>
        private static MainMenuUI OpenMainMenu()
        {
            Game.Instance.SceneLoader.LoadScene(Game.Instance.Database.Scenes.MainMenu);
            do
                TestGame.Frames(1);
            while (Game.Instance.SceneLoader.IsLoading);
            return Object.FindAnyObjectByType<MainMenuUI>();
        }

        /// <summary>
        /// Calls the Button's onClick listeners directly, so the button's interactable state and
        /// any input are bypassed. Find throws NullReferenceException further on when the child
        /// path is missing.
        /// </summary>
        private static void Click(Transform slot, string button) => slot.Find(button).GetComponent<Button>().onClick.Invoke();

        [Fact]
        public void MainMenu_ButtonsFollowSaves_ContinueClickAndLoadWindowSlotLoadTheSave_NewGameStartsFresh()
        {
            TestGame.Start();
            var money = GameplayManager.GetManager<ICurrencyManager>();
            // The money of a freshly started game is the baseline for the later checks, expected
            // as fresh + 300 after loading and as fresh again after New Game.
            int fresh = money.Money;
            // Every filled slot is cleared, so the menu must show ContinueDisabled active and hide
            // Continue.
            foreach (SaveSlotData slot in Saves.SavesData.OfType<SaveSlotData>().Where(s => s.HasData))
                Saves.Clear(slot);
            MainMenuUI menu = OpenMainMenu();
            Assert.True(menu.transform.Find("ContinueDisabled").gameObject.activeSelf);
            Assert.False(menu.transform.Find("Continue").gameObject.activeSelf);

            // A new game is started again because the main menu replaced the room. The 300 added
            // here is what both loads must bring back.
            TestGame.Start();
            DebugLogConsole.ExecuteCommand("add_money 300");
            Saves.Save(Slot(4));
            menu = OpenMainMenu();
            Assert.True(menu.transform.Find("Continue").gameObject.activeSelf);
            // The scene's persistent call on the button runs MainMenuUI.OnContinue.
            Host.Program.RunLine("click MainMenu/Menu/Continue");
            WaitForLoad();
            Assert.Equal(fresh + 300, GameplayManager.GetManager<ICurrencyManager>().Money);

            menu = OpenMainMenu();
            // Opens the load window from the menu. It lists 8 slot entries, and the fifth entry,
            // index 4, shows the slot saved as "Save 5".
            menu.OnLoadGame();
            Transform slots = LoadGameWindowUI.Instance.transform.Find("List/Container");
            Assert.Equal(8, slots.childCount);
            Assert.Equal("Save 5", slots.GetChild(4).Find("Save/Title").GetComponent<TMPro.TMP_Text>().text);
            Click(slots.GetChild(4), "Save/Select");
            WaitForLoad();
            Assert.Equal(fresh + 300, GameplayManager.GetManager<ICurrencyManager>().Money);

            menu = OpenMainMenu();
            menu.OnNewGame();
            // After New Game the test waits two seconds, then fires the SkipIntro action's Started
            // phase to move past the intro and into a fresh game.
            var skip = Content.Load<UnityEngine.InputSystem.InputActionReference>("Screens/Input/SkipIntro").action;
            TestGame.Seconds(2f);
            skip.Fire(UnityEngine.InputSystem.InputActionPhase.Started);
            WaitForLoad();
            Assert.Equal(fresh, GameplayManager.GetManager<ICurrencyManager>().Money);
        }

        [Fact]
        public void SaveWindow_SlotButtonSavesWithIndicatorAndListsIt_RemoveConfirmClearsIt()
        {
            TestGame.Start();
            // Slot 5 is cleared so its entry in the save window starts in the Empty view that the
            // click targets.
            Saves.Clear(Slot(5));
            var indicator = Content.Load<UIContextGroup>("Save/SavingContext");
            var contexts = new List<UIContextGroup>();
            // Records which UI context is active at the moment SaveStarted fires. The saving
            // indicator context must be the only entry recorded.
            Saves.SaveStarted += _ => contexts.Add(PlayerUIManager.ActiveContext);
            SaveGameWindowUI.ShowPanel(new SaveGameWindowUI.Config(null));
            Transform window = SaveGameWindowUI.Instance.transform;
            Transform slot = window.Find("List/Container").GetChild(5);
            // The save window lists six slot entries, and entry 5 is displayed as "Save 6".
            Assert.Equal(6, window.Find("List/Container").childCount);

            // The save runs inside the click. The checks that follow use no frame steps, and they
            // expect the indicator context to be gone again by then.
            Click(slot, "Empty/Select");
            Assert.Equal(new[] { indicator }, contexts);
            Assert.NotEqual(indicator, PlayerUIManager.ActiveContext);
            Assert.True(slot.Find("Save").gameObject.activeSelf);
            Assert.Equal("Save 6", slot.Find("Save/Title").GetComponent<TMPro.TMP_Text>().text);
            Assert.Equal(Slot(5).SaveDate, slot.Find("Save/Date").GetComponent<TMPro.TMP_Text>().text);
            Assert.NotEmpty(slot.Find("Save/PlayTime").GetComponent<TMPro.TMP_Text>().text);

            // Remove first hides the list panel and leaves the data in place. Only Accept in
            // RemoveConfirm clears the slot, swaps back to the Empty view and removes the file.
            Click(slot, "Save/Remove");
            Assert.False(window.Find("List").GetComponent<PanelUI>().IsVisible);
            Assert.True(Slot(5).HasData);
            Click(window, "RemoveConfirm/Accept");
            Assert.False(Slot(5).HasData);
            Assert.True(slot.Find("Empty").gameObject.activeSelf);
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "Saves", "save_5.json")));
        }

        [Fact]
        public void SaveWindow_AFilledSlotAsksBeforeItIsOverwritten()
        {
            TestGame.Start();
            Saves.Save(Slot(0));
            // SaveTime is captured so the test can show the first click does not save and the
            // confirmed one does.
            System.DateTime saved = Slot(0).SaveTime;
            SaveGameWindowUI.ShowPanel(new SaveGameWindowUI.Config(null));

            Host.Program.RunLine("click GameRoom/Save/SaveWindow/List/Container/SaveSlot(Clone)/Save/Select");
            // Clicking a filled slot only opens the OverrideConfirm modal. SaveTime stays
            // unchanged until Accept is clicked.
            Assert.True(SaveGameWindowUI.Instance.transform.Find("OverrideConfirm").GetComponent<ModalWindowUI>().IsActive);
            Assert.Equal(saved, Slot(0).SaveTime);

            Host.Program.RunLine("click GameRoom/Save/SaveWindow/OverrideConfirm/Accept");
            // The strict greater-than check needs the clock to have moved between the two saves.
            Assert.True(Slot(0).SaveTime > saved);
        }

        [Fact]
        public void StorageShelf_RoundTrip_StoredCrateAndLockedInteractionComeBack()
        {
            TestGame.Start();
            var crate = Content.Load<Dalmelix.UI.Shop.ShopItem>("Shop/Items/Crate");
            var shelf = Object.FindAnyObjectByType<Dalmelix.Gameplay.Storage.StorageBehaviour>();
            // TryToInsertObject returns whether the spawned crate was taken into the shelf.
            Assert.True(shelf.TryToInsertObject(crate.SpawnPrefab(Vector3.zero, Quaternion.identity)));
            shelf.InteractionEnabled = false;

            Saves.Save(Slot(1));
            // A second crate is inserted after the save, so the load must drop it. Exactly one
            // ES3Prefab with id 4 is allowed afterwards.
            Assert.True(shelf.TryToInsertObject(crate.SpawnPrefab(Vector3.zero, Quaternion.identity)));
            Saves.Load(Slot(1));
            WaitForLoad();

            shelf = Object.FindAnyObjectByType<Dalmelix.Gameplay.Storage.StorageBehaviour>();
            ES3Prefab stored = Assert.Single(Object.FindObjectsByType<ES3Prefab>(FindObjectsSortMode.None), x => x.prefabId == 4);
            // The single occupied cell of the reloaded shelf must hold that same restored object.
            Assert.Same(stored.gameObject, Assert.Single(shelf.StoredItems, x => !x.IsFree).Item);
            Assert.False(shelf.InteractionEnabled);
        }

        [Fact]
        public void StorageShelf_RoundTrip_ACrateComesBackToItsCell()
        {
            TestGame.Start();
            var crate = Content.Load<Dalmelix.UI.Shop.ShopItem>("Shop/Items/Crate");
            var shelf = Object.FindAnyObjectByType<Dalmelix.Gameplay.Storage.StorageBehaviour>();
            shelf.TryToInsertObject(crate.SpawnPrefab(Vector3.zero, Quaternion.identity));
            shelf.TryToInsertObject(crate.SpawnPrefab(Vector3.zero, Quaternion.identity));
            // The expected result { 1 } after the load means the two inserts filled cells 0 and 1,
            // and retrieving cell 0 left only cell 1 occupied.
            shelf.TryToRetrieveObject(0);

            Saves.Save(Slot(1));
            Saves.Load(Slot(1));
            WaitForLoad();

            shelf = Object.FindAnyObjectByType<Dalmelix.Gameplay.Storage.StorageBehaviour>();
            Assert.Equal(new[] { 1 }, shelf.StoredItems.Where(x => !x.IsFree).Select(x => x.Id));
        }

        /// <summary>
        /// Looked up on every access, so after a load it finds the new room. GameObject.Find only
        /// returns active objects.
        /// </summary>
        private static Transform Room => GameObject.Find("GameRoom").transform;

        /// <summary>
        /// Rebuilt on each call so that, after a load, it returns the reloaded components. Only the
        /// Mechanic and Shopkeeper entries are NpcInteractionBehaviour. The other four are read
        /// through NpcInteractableBehaviour in InteractionEnabled.
        /// </summary>
        private static Component[] Npcs() => new Component[]
        {
            Room.Find("Quests/Mechanic").GetComponent<NpcInteractionBehaviour>(), Room.Find("Npcs/Shopkeeper").GetComponent<NpcInteractionBehaviour>(),
            Room.Find("Quests/Mechanic").GetComponent<NpcDialoguesBehaviour>(), Room.Find("Quests/Mechanic").GetComponent<NpcQuestsBehaviour>(),
            Room.Find("Npcs/Shopkeeper").GetComponent<NpcShopBehaviour>(), Room.Find("Npcs/Trader").GetComponent<Dalmelix.Gameplay.NPC.Trading.NpcTradingBehaviour>(),
        };

        /// <summary>
        /// A component that is neither NpcInteractionBehaviour nor NpcInteractableBehaviour throws
        /// InvalidCastException at the cast.
        /// </summary>
        private static bool InteractionEnabled(Component npc) => npc is NpcInteractionBehaviour interaction ? interaction.InteractionEnabled : ((NpcInteractableBehaviour)npc).InteractionEnabled;

        [Fact]
        public void Npcs_RoundTrip_InteractionsDialogueAndAnimatorComeBack()
        {
            TestGame.Start();
            // Turns interaction off on all six listed components, taking the same two branches as
            // InteractionEnabled.
            foreach (Component npc in Npcs())
            {
                if (npc is NpcInteractionBehaviour interaction)
                    interaction.InteractionEnabled = false;
                else
                    ((NpcInteractableBehaviour)npc).InteractionEnabled = false;
            }
            Room.Find("Quests/Mechanic").GetComponent<NpcDialogue>().DisableDialogue();
            var animator = Room.Find("Quests/Mechanic").GetComponent<NpcAnimatorController>();
            animator.ToggleTalking(true);
            animator.SetAnimationState(NpcAnimationState.Dazed);
            // SetCarSitting is expected to leave IsSitting true and InCar equal to the enum value
            // cast to int after the load.
            animator.SetCarSitting(NpcAnimationSitting.FIAT_126);

            Saves.Save(Slot(1));
            Saves.Load(Slot(1));
            WaitForLoad();

            Assert.All(Npcs(), x => Assert.False(InteractionEnabled(x)));
            // The Trader's NpcInteractionBehaviour is not in Npcs() and was never changed. It must
            // still be enabled, so the load restores only what the save holds.
            Assert.True(Room.Find("Npcs/Trader").GetComponent<NpcInteractionBehaviour>().InteractionEnabled);
            NpcDialogue dialogue = Room.Find("Quests/Mechanic").GetComponent<NpcDialogue>();
            // The dialogue must come back unregistered, while WasStartEnabled still reports true.
            Assert.False(dialogue.IsRegistered);
            Assert.True(dialogue.WasStartEnabled);
            Animator loaded = Room.Find("Quests/Mechanic").GetComponent<NpcAnimatorController>().Animator;
            Assert.True(loaded.GetBool(NpcAnimatorController.IsTalking) && loaded.GetBool(NpcAnimatorController.IsSitting));
            Assert.Equal((int)NpcAnimationSitting.FIAT_126, loaded.GetInteger(NpcAnimatorController.InCar));
            // The current state on layer 0 must be Dazed, compared by short name hash.
            Assert.Equal(NpcAnimatorController.Dazed, loaded.GetCurrentAnimatorStateInfo(0).shortNameHash);
        }

        private static Dalmelix.Quests.Conditions.BaseQuestConditionTrigger Trigger(string name) => Room.Find("Quests/Triggers/" + name).GetComponent<Dalmelix.Quests.Conditions.BaseQuestConditionTrigger>();

        [Fact]
        public void QuestTriggers_RoundTrip_MetOnesStayMetAndTheStagesUnmetOnesListenAgain()
        {
            TestGame.Start();
            DebugLogConsole.ExecuteCommand("quest_activate quest_chores");
            // Waits 1.5 seconds after activating the quest before the money is added and the crate
            // is bought.
            TestGame.Seconds(1.5f);
            DebugLogConsole.ExecuteCommand("add_money 100");
            var shop = GameplayManager.GetManager<IShopManager>();
            GameObject crate = null;
            // The handler fills crate during Buy. If ItemBought does not fire, crate stays null
            // when it is inserted.
            shop.ItemBought += (item, spawned) => crate = spawned;
            shop.Buy(Content.Load<Dalmelix.UI.Shop.ShopItem>("Shop/Items/Crate"), 1f, Vector3.zero, Quaternion.identity);
            Object.FindAnyObjectByType<Dalmelix.Gameplay.Storage.StorageBehaviour>().TryToInsertObject(crate);
            Assert.True(Trigger("ChoresBuy").IsConditionMeet && Trigger("ChoresStorage").IsConditionMeet);

            Saves.Save(Slot(1));
            Saves.Load(Slot(1));
            WaitForLoad();

            QuestProgressData chores = GameplayManager.GetManager<IQuestsManager>().GetAcceptedQuests().Single(x => x.Quest.name == "quest_chores");
            // Conditions met before the save must stay met and their triggers disabled, and both
            // must be gone from the quest's condition list.
            Assert.All(new[] { "ChoresBuy", "ChoresStorage" }, x => Assert.True(Trigger(x).IsConditionMeet && !Trigger(x).IsEnabled));
            Assert.DoesNotContain(chores.Conditions, x => x.name == "cond_chores_buy" || x.name == "cond_chores_storage");
            // The stage's unmet triggers must be enabled again and listening, and FirstJobSpawned
            // must stay disabled.
            Assert.All(new[] { "ChoresZoom", "ChoresGrab" }, x => Assert.True(!Trigger(x).IsConditionMeet && Trigger(x).IsEnabled));
            Assert.False(Trigger("FirstJobSpawned").IsEnabled);
        }

        [Fact]
        public void PlayerAndBike_RoundTrip_HeldCrateAlcoholSlurringAndLockedBikeComeBack()
        {
            TestGame.Start();
            var player = PolymindGames.Player.LocalPlayer;
            var crate = Content.Load<Dalmelix.UI.Shop.ShopItem>("Shop/Items/Crate").SpawnPrefab(Vector3.zero, Quaternion.identity);
            // Grab returns whether the player took the crate in hand.
            Assert.True(player.GetModule<Dalmelix.Player.HoldingModule>().Grab(crate.GetComponent<Dalmelix.Player.Holdable>()));
            player.GetModule<Dalmelix.Player.DrugsModule>().AddAlcohol(20f);
            player.GetModule<Dalmelix.Player.SlursModule>().IsActive = true;
            Room.Find("World/Bike").GetComponent<BicycleVehicle>().CanBePossessed = false;
            // Read after AddAlcohol, so the value includes the 20 just added.
            float alcohol = player.GetModule<Dalmelix.Player.DrugsModule>().AlcoholAmount;

            Saves.Save(Slot(1));
            Saves.Load(Slot(1));
            WaitForLoad();

            // LocalPlayer is read again because the load replaced the player.
            player = PolymindGames.Player.LocalPlayer;
            var holding = player.GetModule<Dalmelix.Player.HoldingModule>();
            Assert.Same(Assert.Single(Object.FindObjectsByType<ES3Prefab>(FindObjectsSortMode.None), x => x.prefabId == 4).gameObject, ((Component)holding.Holding).gameObject);
            // The range alcohol - 1 to alcohol allows the amount to drop a little while saving and
            // loading, but never to rise.
            Assert.InRange(player.GetModule<Dalmelix.Player.DrugsModule>().AlcoholAmount, alcohol - 1f, alcohol);
            Assert.True(player.GetModule<Dalmelix.Player.SlursModule>().IsActive);
            Assert.False(Room.Find("World/Bike").GetComponent<BicycleVehicle>().CanBePossessed);
        }

        /// <summary>
        /// Resolves a path under the current room on each call, so it keeps working after a load.
        /// </summary>
        private static T At<T>(string path) where T : Component => Room.Find(path).GetComponent<T>();

        [Fact]
        public void RoomObjects_RoundTrip_HeldWrenchRemovedHoodToolsFluidsCarsAndInteractablesComeBack()
        {
            TestGame.Start();
            // The script picks up the wrench, loosens the hood nut, drops the tool, drags the hood
            // off to the trunk area and takes the wrench again. The player ends holding the wrench
            // with the hood detached.
            foreach (string line in new[] { "tp 10,0,2.8", "look GameRoom/Hands/Wrench", "interact", "look GameRoom/Hands/HandsCar/HoodSlot/Hood/View/Nut", "press Player/Input/Secondary 1",
                "press Player/Input/Drop", "look GameRoom/Hands/HandsCar/HoodSlot/Hood", "hold Player/Input/Primary", "look GameRoom/Hands/Trunk", "release Player/Input/Primary", "look Wrench", "interact" })
                Host.Program.RunLine(line);
            // A leading slash makes GameObject.Find match only a root object, so the hood is
            // expected to sit at the scene root after coming off.
            Vector3 hood = GameObject.Find("/Hood").transform.position;
            // Turns interaction off on nine interactables. The first three are checked later
            // through their concrete types and the other six through the shared path list.
            foreach (string path in new[] { "Body/Filler", "Body/WD40", "Hands/ToolBoard/Bin", "WorldObjects/Shelf/Radio", "WorldObjects/Desk/Note", "WorldObjects/Door/Sign", "WorldObjects/Corner/Shovel", "WorldObjects/Phone", "World/Tap" })
                At<PolymindGames.Interactable>(path).InteractionEnabled = false;
            At<GrinderTool>("Body/Grinder").EquipDisc(At<GrinderDisc>("Body/RustDisc"));
            At<PaintSprayTool>("Body/RedSpray").SetSize(1.75f);

            // Builds a fluid of the given amount from the FluidData asset under Fluids/.
            Dalmelix.Fluids.Fluid Fluid(string key, float amount) => Content.Load<Dalmelix.Fluids.FluidData>("Fluids/" + key).GetFluid(amount);
            // Water 500 goes in before mash 1000. The barrel is later expected to list its
            // builders in that order and to total 1500.
            At<FluidContainerBehaviour>("Fluids/Corner/Barrel").Add(Fluid("Water", 500));
            At<FluidContainerBehaviour>("Fluids/Corner/Barrel").Add(Fluid("Mash", 1000));
            var station = At<FluidCreatingStation>("Fluids/Still/CreatingStation");
            // Mash and water are poured into the station and the process started, so it is still
            // creating when the save is made.
            station.PourIn(Fluid("Mash", 1000));
            station.PourIn(Fluid("Water", 500));
            station.StartProcess();
            var canister = At<FluidContainerTool>("Fluids/Rack/Canister");
            canister.Container.Add(Fluid("Water", 800));
            // The canister holds 800 water and sits in the mixing station's slot. After the load
            // the station's container must be this canister with that amount.
            At<HoldableSlot>("Fluids/Bench/MixingStation/Slot").InsertHoldable(canister);
            (canister.InteractionEnabled, At<FluidsHoseTool>("Fluids/Hook/Hose").InteractionEnabled) = (false, false);
            At<Dalmelix.Stations.FluidsMixingStation>("Fluids/Bench/MixingStation").Interactable = false;

            var jack = At<CarJackTool>("Hands/CarJack");
            At<CarJackToolSlot>("Hands/HandsCar/JackSlot").InsertHoldable(jack);
            At<Car>("Hands/HandsCar").GetModule<ICarJackModule>().ConnectJack(At<CarJackToolSlot>("Hands/HandsCar/JackSlot"));
            // The loop body calls Use ten times, and the iterator steps one frame after each call.
            // The resulting progress is compared after the load to three decimal places.
            for (int i = 0; i < 10; i++, TestGame.Frames(1))
                jack.Use(Dalmelix.Player.InteractionAction.Primary);
            float progress = jack.NormalizedProgress;
            // Destroying the wheel part must leave the slot empty and without HadOriginalPart
            // after the load.
            At<CarWheelSlot>("Hands/HandsCar/WheelSlot").DestroyPart();
            At<RegistrationPlate>("Hands/HandsCar/Plate").SetPlates(2);
            var drivable = At<Car>("WorldObjects/Parking/DrivableCar");
            drivable.GetModule<ICarJackModule>().SetJackRequirements(false);
            drivable.GetModule<ICarDrivingModule>().SetPossessionAvailability(false);
            var body = At<CarBodyModule>("Hands/HandsCar/Body");
            body.Paint(Content.Load<PaintColorData>("Colors/Blue").Color);
            // Rust decals go onto indexes 0 and 1. After 0.3 seconds the rust-removed pixel count
            // must be positive, and the same count must come back after the load.
            body.SpawnRust(new Dalmelix.Vehicles.Procedural.DecalConfig(new List<int> { 0, 1 }));
            TestGame.Seconds(0.3f);
            long rust = body.CalculatePixels(PaintableProperty.RustRemoved);
            Assert.True(rust > 0);

            var fuseBox = At<FuseBox>("WorldObjects/Wall/FuseBox");
            // The fuse box doors are enabled and opened, and both must hold after the load.
            fuseBox.Doors.InteractionEnabled = true;
            fuseBox.Doors.SetState(true);
            At<Radio>("WorldObjects/Shelf/Radio").SetState(true);
            At<Radio>("WorldObjects/Shelf/Radio").Volume = 0.4f;
            var sign = At<InteractableSign>("WorldObjects/Door/Sign");
            sign.transform.position = new Vector3(1f, 2f, 3f);
            sign.SetText("Open");
            sign.SetColor(Color.red);
            At<ShovelTool>("WorldObjects/Corner/Shovel").Fill(Content.Load<DiggingMaterialConfig>("World/Objects/Sand"));
            (At<DiggableMaterialPile>("WorldObjects/SandPile").WasUsed, At<SimpleToolInteractable>("Quests/Triggers/BenchTool/Bolt").WasUsed) = (true, true);
            At<DiggableMaterialPile>("WorldObjects/SandPile").SetAmount(4);
            At<SimpleToolInteractable>("Quests/Triggers/BenchTool/Bolt").InteractionEnabled = false;
            At<MortarShell>("World/Events/MortarShell/Shell").Damage(1000f);
            // Captured last, just before the save, so the later range left - 0.1 to left covers
            // only time spent saving and loading.
            float left = station.CreateTimeLeft;

            Saves.Save(Slot(1));
            Saves.Load(Slot(1));
            WaitForLoad();

            // Holding is cast to Component to read the held object's name.
            Assert.Equal("Wrench", ((Component)PolymindGames.Player.LocalPlayer.GetModule<Dalmelix.Player.HoldingModule>().Holding).name);
            Assert.Null(At<CarPartSlot>("Hands/HandsCar/HoodSlot").CarPart);
            Assert.Equal(hood, GameObject.Find("/Hood").transform.position);
            Assert.True(At<CarPartSlot>("Hands/HandsCar/CoverSlot").IsAttachedPartOriginal && At<CarPartSlot>("WorldObjects/Tractor/Plough").IsAttachedPartOriginal);
            Assert.All(new PolymindGames.Interactable[] { At<DurableDecalsPaintingTool>("Body/Filler"), At<WD40Tool>("Body/WD40"), At<Dalmelix.Interactables.Slots.DestroyHoldableSlot>("Hands/ToolBoard/Bin") },
                x => Assert.False(x.InteractionEnabled));
            GrinderDisc disc = At<GrinderTool>("Body/Grinder").Disc;
            Assert.True(disc.name == "RustDisc" && disc.GetComponentInParent<GrinderTool>() == At<GrinderTool>("Body/Grinder"));
            // Exactly three GrinderDisc objects must exist after the load.
            Assert.Equal(3, Object.FindObjectsByType<GrinderDisc>(FindObjectsSortMode.None).Length);
            Assert.Equal(1.75f, At<PaintSprayTool>("Body/RedSpray").Size);

            var barrel = At<FluidContainerBehaviour>("Fluids/Corner/Barrel").Fluid;
            Assert.Equal(new[] { ("Water", 500f), ("Mash", 1000f) }, barrel.Builders.Select(x => (x.FluidData.name, x.Amount)));
            Assert.Equal(1500f, barrel.Amount);
            station = At<FluidCreatingStation>("Fluids/Still/CreatingStation");
            Assert.True(station.IsCreating);
            Assert.InRange(station.CreateTimeLeft, left - 0.1f, left);
            var mixing = At<Dalmelix.Stations.FluidsMixingStation>("Fluids/Bench/MixingStation");
            // The cast throws if the station holds any container type other than
            // FluidContainerTool.
            canister = (FluidContainerTool)mixing.FluidContainer;
            Assert.True(canister.name == "Canister" && !mixing.Interactable && !canister.InteractionEnabled && !At<FluidsHoseTool>("Fluids/Hook/Hose").InteractionEnabled);
            Assert.Equal(800f, canister.Container.Amount);
            // Waiting the remaining time plus half a second must let the restored process finish.
            TestGame.Seconds(left + 0.5f);
            Assert.True(station.HasCreatedFluid);

            var jacks = At<Car>("Hands/HandsCar").GetModule<ICarJackModule>();
            Assert.Same(At<CarJackToolSlot>("Hands/HandsCar/JackSlot"), jacks.MountedCarJackSlot);
            // The only CarJackTool in the scene must be the one mounted in the car's jack slot.
            Assert.Same(Assert.Single(Object.FindObjectsByType<CarJackTool>(FindObjectsSortMode.None)), jacks.MountedCarJackSlot.CarJack);
            Assert.Equal(progress, jacks.MountedCarJackSlot.CarJack.NormalizedProgress, 3);
            Assert.False(At<CarWheelSlot>("Hands/HandsCar/WheelSlot").HadOriginalPart || At<CarWheelSlot>("Hands/HandsCar/WheelSlot").IsOccupied);
            Assert.Equal(2, At<RegistrationPlate>("Hands/HandsCar/Plate").ActiveRegistrationIndex);
            drivable = At<Car>("WorldObjects/Parking/DrivableCar");
            Assert.True(drivable.GetModule<ICarJackModule>().IsWheelInAir(WheelIdentifier.FL));
            Assert.False(drivable.GetModule<ICarDrivingModule>().CanBePossessed);
            body = At<CarBodyModule>("Hands/HandsCar/Body");
            TestGame.Seconds(0.3f);
            // Every body pixel must count as blue after the load. That is checked 0.3 seconds in,
            // matching the wait used before the rust count.
            Assert.Equal(body.GetTotalPixels(), body.GetPaintPixels(Content.Load<PaintColorData>("Colors/Blue")));
            Assert.Equal(rust, body.CalculatePixels(PaintableProperty.RustRemoved));

            Assert.True(At<FuseBox>("WorldObjects/Wall/FuseBox").Doors.InteractionEnabled && At<FuseBox>("WorldObjects/Wall/FuseBox").Doors.IsActive);
            Assert.True(At<Radio>("WorldObjects/Shelf/Radio").IsActive && At<Radio>("WorldObjects/Shelf/Radio").IsPlaying);
            Assert.Equal(0.4f, At<Radio>("WorldObjects/Shelf/Radio").Volume);
            sign = At<InteractableSign>("WorldObjects/Door/Sign");
            // Text, color and position are compared together as one tuple.
            Assert.Equal(("Open", Color.red, new Vector3(1f, 2f, 3f)), (sign.Text, sign.Color, sign.transform.position));
            Assert.True(At<ShovelTool>("WorldObjects/Corner/Shovel").HasMaterial);
            Assert.Equal(4, At<DiggableMaterialPile>("WorldObjects/SandPile").GetAmount());
            Assert.False(At<MortarShell>("World/Events/MortarShell/Shell").IsActive || At<MortarShell>("World/Events/MortarShell/Shell").IsGrabbable);
            Assert.All(new[] { "WorldObjects/Shelf/Radio", "WorldObjects/Desk/Note", "WorldObjects/Door/Sign", "WorldObjects/Corner/Shovel", "WorldObjects/Phone", "World/Tap" },
                x => Assert.False(At<PolymindGames.Interactable>(x).InteractionEnabled));
            var bolt = At<SimpleToolInteractable>("Quests/Triggers/BenchTool/Bolt");
            Assert.True(!bolt.InteractionEnabled && bolt.WasUsed && At<DiggableMaterialPile>("WorldObjects/SandPile").WasUsed);
        }

        /// <summary>
        /// Cast to the concrete JobsManager to reach Jobs and SpawnJob. It throws if the registered
        /// manager is another implementation.
        /// </summary>
        private static JobsManager JobsManager => (JobsManager)GameplayManager.GetManager<IJobsManager>();

        /// <summary>
        /// Returns jobs in the order of ids. Single throws if a job identifier matches no job or
        /// more than one.
        /// </summary>
        private static JobData[] Loaded(string[] ids) => ids.Select(id => JobsManager.Jobs.Single(x => x.Job.UniqueID.Identifier == id)).ToArray();

        // Each job is accepted at its own stop beside the garage, so that all are in progress at once.
        private static JobData[] SpawnAccepted(params string[] ids)
        {
            // Stops are spaced 5 units apart along x at z = 5, so four jobs stand at x = 10, 15,
            // 20 and 25.
            for (int i = 0; i < ids.Length; i++)
            {
                var stop = new GameObject("Stop").transform;
                stop.position = new Vector3(10f + 5f * i, 0f, 5f);
                // AutoAccept makes each job accepted on spawn, so every tracker is in progress at
                // once.
                JobsManager.SpawnJob(new JobSpawnConfig { Job = Game.Instance.Database.Scriptables.Get<Dalmelix.Jobs.Job>(ids[i]), SpawnTransform = stop, AutoAccept = true });
            }
            // One second of game time lets the spawned cars settle before the jobs are looked up.
            TestGame.Seconds(1);
            return Loaded(ids);
        }

        /// <summary>
        /// Delegates to JobsTests.States for the task states of one job.
        /// </summary>
        private static TaskState[] States(JobData data) => JobsTests.States(data);

        /// <summary>
        /// The bool result of TryGetSlot is ignored, so the caller gets whatever the out value
        /// holds when no slot matches.
        /// </summary>
        private static CarPartSlot PartSlot(JobData data, string slot)
        {
            data.Car.GetModule<ICarStructureModule>().TryGetSlot(Content.Load<CarSlotIdentifier>("Jobs/Cars/" + slot), out var found);
            return found;
        }

        [Fact]
        public void PartAndFluidJobs_RoundTrip_TrackersComeBackFailedWithThePartsOffTheOilDrainedAndTheRoomsHoseInTheOpenCap()
        {
            TestGame.Start();
            string[] ids = { "job_mirror", "job_oil", "job_tires", "job_parts" };
            JobData[] jobs = SpawnAccepted(ids);
            PartSlot(jobs[0], "MirrorSlot").Detach();
            PartSlot(jobs[2], "TireSlot").Detach();
            PartSlot(jobs[3], "MirrorSlot").Detach();
            // The oil drain is opened for 1.5 seconds and then closed. The container is expected
            // to read 0 after the load.
            var drain = jobs[1].Car.GetComponentInChildren<FlowingOutBehaviour>();
            drain.SetState(true);
            TestGame.Seconds(1.5f);
            drain.SetState(false);
            var oil = jobs[1].Car.GetComponentInChildren<CarFluidContainer>();
            oil.ChangeCapState(true);
            // The room's hose goes into the open oil cap. It must be the only FluidsHoseTool after
            // the load and be the cap's Tool.
            oil.InsertHoldable(At<FluidsHoseTool>("Fluids/Hook/Hose"));
            drain.InteractionEnabled = false;
            var states = jobs.Select(States).ToArray();
            // Rows follow ids: mirror Failed and InProgress, oil Failed twice, tires Failed, parts
            // InProgress and Failed.
            Assert.Equal(new[] { new[] { TaskState.Failed, TaskState.InProgress }, new[] { TaskState.Failed, TaskState.Failed }, new[] { TaskState.Failed }, new[] { TaskState.InProgress, TaskState.Failed } }, states);
            var positions = jobs.Select(x => x.Car.transform.position).ToArray();

            Saves.Save(Slot(1));
            Saves.Load(Slot(1));
            WaitForLoad();

            jobs = Loaded(ids);
            Assert.All(jobs, x => Assert.True(x.IsAccepted));
            // Car positions are compared job by job in the same id order.
            Assert.Equal(positions, jobs.Select(x => x.Car.transform.position));
            Assert.Equal(states, jobs.Select(States));
            Assert.False(PartSlot(jobs[0], "MirrorSlot").IsOccupied || PartSlot(jobs[2], "TireSlot").IsOccupied || PartSlot(jobs[3], "MirrorSlot").IsOccupied);
            // The change task counts the new oil only after a drain: a full pour now completes both.
            oil = jobs[1].Car.GetComponentInChildren<CarFluidContainer>();
            Assert.Equal(0f, oil.Container.Amount, 3);
            Assert.True(oil.IsCapOpen() && !jobs[1].Car.GetComponentInChildren<FlowingOutBehaviour>().InteractionEnabled);
            Assert.Same(Assert.Single(Object.FindObjectsByType<FluidsHoseTool>(FindObjectsSortMode.None)), oil.Tool);
            // The hose is taken in hand before the 3600 of engine oil is poured into the reloaded
            // container.
            PolymindGames.Player.LocalPlayer.GetModule<Dalmelix.Player.HoldingModule>().Grab(oil.Tool);
            oil.PourIn(Content.Load<Dalmelix.Fluids.FluidData>("Fluids/EngineOil").GetFluid(3600));
            Assert.Equal(new[] { TaskState.Completed, TaskState.Completed }, States(jobs[1]));
        }

        /// <summary>
        /// Delegates to JobsTests.Work, which applies the tool to the job with the given offset.
        /// </summary>
        private static void Work(JobData data, DecalsPaintingTool tool, float right) => JobsTests.Work(data, tool, right);

        [Fact]
        public void PaintAndWashJobs_RoundTrip_TrackersComeBackWithTheirLayersAndTheShapePreview()
        {
            TestGame.Start();
            string[] ids = { "job_wash", "job_paint", "job_paint_part", "job_paint_shape", "job_bodywork" };
            JobData[] jobs = SpawnAccepted(ids);
            Work(jobs[0], At<DecalsPaintingTool>("Body/Hose"), 0.05f);
            var red = At<DecalsPaintingTool>("Body/RedSpray");
            var white = At<DecalsPaintingTool>("Body/WhiteSpray");
            // Each offset, -0.25, 0.05 and 0.5 in that order, is applied to both the paint job and
            // the shape job.
            foreach (float right in new[] { -0.25f, 0.05f, 0.5f })
            {
                Work(jobs[1], red, right);
                Work(jobs[3], white, right);
            }
            var grinder = At<GrinderTool>("Body/Grinder");
            // The polish disc is used for the paint job's grinder pass. The rust disc is equipped
            // afterwards for the bodywork job.
            grinder.EquipDisc(At<GrinderDisc>("Body/PolishDisc"));
            Work(jobs[1], grinder, 0.25f);
            Work(jobs[2], red, -0.25f);
            Work(jobs[2], red, 0.05f);
            grinder.EquipDisc(At<GrinderDisc>("Body/RustDisc"));
            Work(jobs[4], grinder, 0.5f);
            Work(jobs[4], At<DecalsPaintingTool>("Body/Filler"), 0.05f);
            var states = jobs.Select(States).ToArray();
            // Rows follow ids: wash, paint, paint_part, paint_shape, bodywork. The bodywork job
            // keeps one task InProgress.
            Assert.Equal(new[] { new[] { TaskState.MessCompleted }, new[] { TaskState.Completed, TaskState.MessCompleted }, new[] { TaskState.MessCompleted }, new[] { TaskState.Completed },
                new[] { TaskState.Completed, TaskState.MessCompleted, TaskState.InProgress } }, states);
            // Measures red paint progress on the hood slot for every job, including those that
            // never used red, so each has a value to compare.
            float Painted(JobData data) => data.Car.GetModule<ICarBodyModule>().CalculatePartPaintProgress(Content.Load<CarSlotIdentifier>("Jobs/Cars/HoodSlot"), Content.Load<PaintColorData>("Colors/Red"));
            // The painted values are taken before the save, and each of the two half-second checks
            // after the load must reproduce them.
            float[] painted = jobs.Select(Painted).ToArray();

            Saves.Save(Slot(1));
            Saves.Load(Slot(1));
            WaitForLoad();

            jobs = Loaded(ids);
            Assert.All(jobs, x => Assert.True(x.IsAccepted));
            // The paint counts are taken on demand, at most once an interval; the paint trackers grade the loaded
            // paint again on the count after the one that follows the load.
            for (int i = 0; i < 2; i++)
            {
                TestGame.Seconds(0.5f);
                Assert.Equal(painted, jobs.Select(Painted));
            }
            // The states are compared only after both waits, once the trackers have graded the
            // loaded paint again.
            Assert.Equal(states, jobs.Select(States));
            // The shape job's hood must render with exactly the preview material and no other.
            Assert.Equal(new[] { Content.Load<Material>("Jobs/Shape/Preview") }, jobs[3].Car.transform.Find("Body/Hood").GetComponent<MeshRenderer>().sharedMaterials);
        }

        [Fact]
        public void Bucket_RoundTrip_GatheredPebbleFilledHopperAndSpawnerCountdownComeBack()
        {
            TestGame.Start();
            var player = PolymindGames.Player.LocalPlayer;
            var bucket = Object.FindAnyObjectByType<ContainerTool>();
            var spawner = Object.FindAnyObjectByType<CollectablesSpawner>();
            void Gather(Vector3 target)
            {
                // Puts the player so the view sits one unit behind the target along -z. For a
                // target at (0, 1, 0) and a view offset of (0, 1.6, 0), the player goes to (0,
                // -0.6, -1) and the view to (0, 1, -1). Subtracting localPosition gives the world
                // offset only while the player is unrotated and unscaled.
                player.transform.position = target - player.ViewTransform.localPosition - Vector3.forward;
                TestGame.Frames(2);
                bucket.Use(PolymindGames.WieldableSystem.UsePhase.Start, PolymindGames.InputSystem.Behaviours.UseAction.Primary);
                TestGame.Frames(1);
            }
            player.GetModule<Dalmelix.Player.IHoldingModule>().Grab(bucket);
            Gather(spawner.Spawned.transform.position);
            // The second gather aims at the hopper slot, emptying the bucket into it.
            Gather(Object.FindAnyObjectByType<ContainerToolSlot>().transform.position);
            // Raising timeScale makes the spawner's countdown run faster during the wait. It is
            // set back to 1 right after so later steps run at normal speed.
            Time.timeScale = 30f;
            TestGame.Seconds(2f);
            Time.timeScale = 1f;
            Gather(spawner.Spawned.transform.position);
            // Spawned being null shows the respawned item was gathered, leaving one item in the
            // bucket for the save.
            Assert.Null(spawner.Spawned);

            Saves.Save(Slot(1));
            Saves.Load(Slot(1));
            WaitForLoad();

            // The reloaded bucket must hold one item, and the hopper must show one inserted with
            // its Filled object active.
            Assert.Equal(1, Object.FindAnyObjectByType<ContainerTool>().Count);
            var hopper = Object.FindAnyObjectByType<ContainerToolSlot>();
            Assert.True(hopper.InsertedAmount == 1 && hopper.transform.Find("Filled").gameObject.activeSelf);
            spawner = Object.FindAnyObjectByType<CollectablesSpawner>();
            // The spawner comes back empty with its countdown still running, and another sped-up
            // wait must spawn a Collectable.
            Assert.Null(spawner.Spawned);
            Time.timeScale = 30f;
            TestGame.Seconds(2f);
            Time.timeScale = 1f;
            Assert.IsType<Collectable>(spawner.Spawned);
        }

        [Fact]
        public void Lockers_RoundTrip_TriggeredOnesDoNotApplyTheirDefaultAgainAfterALoad()
        {
            TestGame.Start();
            // The locker set is instantiated at run time, so after the load it is found as the one
            // ES3Prefab with id 11.
            Transform set = Object.Instantiate(Content.Load<GameObject>("Save/Lockers")).transform;
            // The local function captures the variable set, not its value. Once set is reassigned
            // to the reloaded instance, Get searches that instance.
            T Get<T>(string path) where T : Component => set.Find(path).GetComponent<T>();
            foreach (Dalmelix.Gameplay.Lockers.IStateLocker locker in set.GetComponentsInChildren<Dalmelix.Gameplay.Lockers.IStateLocker>())
            {
                // StartTriggered is set before Trigger on every locker in the set. The checks then
                // require that the loaded set keeps the triggered state instead of applying its
                // default again.
                locker.StartTriggered = true;
                locker.Trigger();
            }
            // Triggering the lockers must lock the jobs manager's SpawnLocker, and the lock must
            // still hold after the load.
            Assert.True(GameplayManager.GetManager<IJobsManager>().SpawnLocker.IsLocked);

            Saves.Save(Slot(1));
            Saves.Load(Slot(1));
            WaitForLoad();

            set = Assert.Single(Object.FindObjectsByType<ES3Prefab>(FindObjectsSortMode.None), x => x.prefabId == 11).transform;
            Assert.False(Get<Dalmelix.Stations.FluidsMixingStation>("MixingStation").Interactable);
            Assert.False(Get<MortarShell>("Shell").InteractionEnabled);
            Assert.True(GameplayManager.GetManager<IJobsManager>().SpawnLocker.IsLocked);
        }

        [Fact]
        public void SaversBikeTriggerAndPaintingTools_RoundTrip_TheirStatesComeBack()
        {
            TestGame.Start();
            Transform set = Object.Instantiate(Content.Load<GameObject>("Save/Savers")).transform;
            // As with the lockers, Get reads set when called, so it resolves paths in the reloaded
            // instance once set is reassigned.
            T Get<T>(string path) where T : Component => set.Find(path).GetComponent<T>();
            Get<Simplicity.SaveSystem.SaveBehaviourState>("Lamp").State = false;
            Get<Simplicity.SaveSystem.SaveSkinnedMeshBlendShapes>("Skin").SetBlendShapes(new List<float> { 0.25f, 0.75f });
            // Transform.Find also returns inactive children, so Objects/B can still be checked
            // after the load although it stays inactive.
            set.Find("Objects/B").gameObject.SetActive(false);
            Get<ParticleSystem>("Particles").Play();
            Get<Dalmelix.Vehicles.BikeVehicleController>("Bike").CanBePossessed = false;
            Get<PolymindGames.CharacterTriggerHandler>("Trigger").IsActive = false;
            Get<DecalsPaintingTool>("Decals").InteractionEnabled = false;
            var holding = PolymindGames.Player.LocalPlayer.GetModule<Dalmelix.Player.HoldingModule>();
            // The refillable tool is held when the container's interaction runs. The container
            // amount and tool durability must then read as the pair (30, 100) after the load.
            holding.Grab(Get<RefillableDecalsPaintingTool>("Refillable"));
            Get<RefillToolContainer>("Container").HandleInteraction(PolymindGames.Player.LocalPlayer);

            Saves.Save(Slot(1));
            Saves.Load(Slot(1));
            WaitForLoad();

            set = Assert.Single(Object.FindObjectsByType<ES3Prefab>(FindObjectsSortMode.None), x => x.prefabId == 12).transform;
            Assert.False(Get<Simplicity.SaveSystem.SaveBehaviourState>("Lamp").State);
            Assert.Equal(new List<float> { 0.25f, 0.75f }, Get<Simplicity.SaveSystem.SaveSkinnedMeshBlendShapes>("Skin").GetBlendShapes());
            Assert.True(set.Find("Objects/A").gameObject.activeSelf && !set.Find("Objects/B").gameObject.activeSelf);
            Assert.True(Get<ParticleSystem>("Particles").isPlaying);
            // With possession off, the bike's seat must also come back with interaction disabled.
            Assert.False(Get<Dalmelix.Vehicles.BikeVehicleController>("Bike").CanBePossessed || Get<ExtendedInteractable>("Bike/Seat").InteractionEnabled);
            Assert.False(Get<PolymindGames.CharacterTriggerHandler>("Trigger").IsActive);
            Assert.False(Get<DecalsPaintingTool>("Decals").InteractionEnabled);
            Assert.Equal((30f, 100f), (Get<RefillToolContainer>("Container").Amount, Object.FindAnyObjectByType<RefillableDecalsPaintingTool>().Durability));
        }
    }
}
