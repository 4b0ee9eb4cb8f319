/*
 * Covers the path from the main menu through the intro into the game room, then the typed console
 * input the host runs as if it were the player. The first case watches scene loads and the
 * gameplay manager's events to check their order, then reads back the encrypted preferences file.
 * The other cases drive jobs, holding and dropping purely through look, interact, click and press
 * lines.
 */
using System.Collections.Generic;
using System.IO;
using Dalmelix.Managers;
using Dalmelix.Player;
using PolymindGames;
using MELRALIX;
using MELRALIX.Encryption;
using MELRALIX.Progress;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_ShowsTheMainMenu_NewGamePlaysTheIntroIntoTheRoomWhoseManagersAreSetUpOnce()
        {
            TestGame.Start();
            Assert.Equal("MainMenu", TestGame.StartScene);
            var raised = new List<string>();
            // Records every scene loaded; only when the game room loads does it subscribe to
            // Initialized and SetupFinished, so those names follow GameRoom in the list.
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) =>
            {
                raised.Add(scene.name);
                if (scene.name != "GameRoom")
                    return;
                GameplayManager.Initialized += () => raised.Add("Initialized");
                GameplayManager.SetupFinished += () => raised.Add("SetupFinished");
            };
            Host.Program.RunLine("ls MainMenu");
            // Subscribed just before the click so only the loads caused by New Game are recorded,
            // and removed afterwards.
            SceneManager.sceneLoaded += onLoaded;
            Host.Program.RunLine("click MainMenu/Menu/NewGame");
            Host.Program.RunLine("wait 20");
            SceneManager.sceneLoaded -= onLoaded;

            Game game = Game.Instance;
            Assert.NotNull(game.SteamManager);
            Assert.NotNull(game.AudioController);
            Assert.NotNull(game.SceneLoader);
            Assert.NotNull(game.SaveManager);
            Assert.Equal("GameRoom", game.SceneLoader.Current.Name);
            // The intro loads first, then the room, and the manager initializes before its setup
            // finishes.
            Assert.Equal(new[] { "Intro", "GameRoom", "Initialized", "SetupFinished" }, raised);
            Assert.True(GameplayManager.IsInitialized);
            Assert.NotNull(GameplayManager.GetManager<ICurrencyManager>());

            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "userPreferences.dat")));
            // The preferences are stored encrypted, so they are read back through EncryptedFile
            // rather than as plain text.
            PlayerData saved = EncryptedFile.ReadFile<PlayerData>("userPreferences.dat");
            Assert.Equal(90, saved.Settings.Screen.FieldOfView);
            Assert.Equal("en", saved.Settings.Language);
            Assert.Equal(Screen.currentResolution.width, saved.Settings.Screen.Width);
        }

        [Fact]
        public void TypedInput_LooksInteractsClicksAndPressesAsThePlayer()
        {
            TestGame.Start();
            var holding = Player.LocalPlayer.GetModule<HoldingModule>();
            Host.Program.RunLine("job_spawn job_battery");
            // The spawned battery job is the one waiting in the garage, and accepting it through
            // the UI must flip IsAccepted.
            var job = GameplayManager.GetManager<IJobsManager>().GetGaragedJob();

            Host.Program.RunLine("look Hatchback(Clone)/Customer(Clone)");
            Host.Program.RunLine("interact");
            Host.Program.RunLine("click GameRoom/Jobs/JobInfoUI/Accept");
            Assert.True(job.IsAccepted);

            var bucket = GameObject.Find("GameRoom/Shop/Bucket").GetComponent<IHoldable>();
            Host.Program.RunLine("look GameRoom/Shop/Bucket");
            Host.Program.RunLine("interact");
            Assert.Same(bucket, holding.Holding);
            Host.Program.RunLine("press Player/Input/Drop");
            Assert.False(holding.IsHolding);
        }

        [Fact]
        public void TypedPath_AnIndexOnTheFirstNamePicksThatRootObjectOfTheName()
        {
            TestGame.Start();
            var hose = GameObject.Find("GameRoom/Fluids/Hook/Hose").GetComponent<IHoldable>();
            // Both hoses are picked up and dropped in turn, then "Hose[1]" is looked at; the
            // assert expects that index to select the hose that started under
            // GameRoom/Fluids/Hook.
            foreach (string line in new[] { "tp -10,0,0", "look GameRoom/Fluids/Hook/Hose", "interact", "press Player/Input/Drop",
                "tp 5,0,2.5", "look GameRoom/Body/Hose", "interact", "press Player/Input/Drop", "look Hose[1]", "interact" })
                Host.Program.RunLine(line);

            Assert.Same(hose, Player.LocalPlayer.GetModule<HoldingModule>().Holding);
        }
    }
}
