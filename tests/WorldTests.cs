/*
 * Exercises world objects of the game room: sound zones, radios, the fuse box, the mortar shell,
 * the ploughed field, audio components, the shovel, distance triggers, the guideway walker, slot
 * previews, signs, notes, washable doors and storage placement. Objects are found by path under
 * the room, driven through console lines or direct calls, and observed through public state,
 * events or the audio sources present in the scene. Private fields are read and written by
 * reflection where no other access is shown. Time-dependent behaviour is checked by stepping
 * TestGame.Seconds, which runs sixty frames per second plus one.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BlackboardSystem;
using Dalmelix.Interactables;
using Dalmelix.Managers;
using Gameplay.Audio;
using Gameplay.Helpers;
using MELRALIX.Audio;
using PolymindGames.InputSystem.Behaviours;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests
{
    public class WorldTests
    {
        private static PolymindGames.Player Player => PolymindGames.Player.LocalPlayer;

        /// <summary>
        /// Instantiates the prefab stored under the content key and returns its component of type
        /// T, or null when the prefab has none.
        /// </summary>
        private static T Spawn<T>(string key, Vector3 position = default) where T : Component =>
            Object.Instantiate(Content.Load<GameObject>(key), position, Quaternion.identity).GetComponent<T>();

        /// <summary>
        /// GameObject.Find returns null for a missing path, so a wrong path fails with
        /// NullReferenceException.
        /// </summary>
        private static T Room<T>(string path) => GameObject.Find("GameRoom/WorldObjects/" + path).GetComponent<T>();

        private static void Run(params string[] lines)
        {
            foreach (string line in lines)
                Host.Program.RunLine(line);
        }

        private static T Child<T>(Component root, string path) where T : Component => root.transform.Find(path).GetComponent<T>();

        /// <summary>
        /// Walks up the base types with DeclaredOnly because GetField does not return private
        /// fields declared on a base class; returns null when no type declares the name.
        /// </summary>
        private static object Field(object target, string name)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                    return info.GetValue(target);
            }
            return null;
        }

        /// <summary>
        /// Searches only the runtime type, so a private field declared on a base class is not found
        /// and SetValue fails on the null result.
        /// </summary>
        private static void Set(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        // The zone manager's looping background sounds, by clip name.
        private static string[] Backgrounds() => Object.FindObjectsByType<AudioPlayer>(FindObjectsSortMode.None)
            .Select(p => p.GetComponent<AudioSource>()).Where(s => s.loop && s.isPlaying).Select(s => s.clip.name).OrderBy(n => n).ToArray();

        [Fact]
        public void Zone_AfterTheDebounceCrossfadesTheBackgroundAndPlaysOneShotsAroundThePlayer()
        {
            TestGame.Start();
            var zone = Room<SoundZone>("WorkshopZone");
            Player.transform.position = new Vector3(1f, 0f, 1f);
            Assert.Equal(new[] { "Blank" }, Backgrounds());

            // After entering, nothing changes for the first second; at 1.7 seconds Wind has joined
            // Blank, and by 2.3 seconds only Wind remains, which is the crossfade.
            zone.EnterZone();
            TestGame.Seconds(1f);
            Assert.Equal(new[] { "Blank" }, Backgrounds());
            TestGame.Seconds(0.7f);
            Assert.Equal(new[] { "Blank", "Wind" }, Backgrounds());
            TestGame.Seconds(0.6f);
            Assert.Equal(new[] { "Wind" }, Backgrounds());

            TestGame.Seconds(1.2f);
            // Exactly one non-looping player exists at this point: the one-shot, placed four units
            // from the player at the player's height and at half volume.
            var shot = Object.FindObjectsByType<AudioPlayer>(FindObjectsSortMode.None).Single(p => !p.GetComponent<AudioSource>().loop);
            Vector3 offset = shot.transform.position - Player.transform.position;
            Assert.Equal(4f, offset.magnitude, 3);
            Assert.Equal(0f, offset.y, 3);
            Assert.Equal(0.5f, shot.GetComponent<AudioSource>().volume, 3);
        }

        [Fact]
        public void Zone_OnlyAZoneStillHighestAfterTheDebounceWins()
        {
            TestGame.Start();
            var workshop = Room<SoundZone>("WorkshopZone");
            // A second zone, of the yard, which the room does not hold.
            var yard = Spawn<SoundZone>("World/Sound/WorkshopZoneArea");
            yard.zoneProfile = Content.Load<SoundZoneProfile>("World/Sound/YardZone");

            workshop.EnterZone();
            TestGame.Seconds(1f);
            // Leaving after one second, before the debounce elapses, leaves the background at
            // Blank.
            workshop.ExitZone();
            TestGame.Seconds(2f);
            Assert.Equal(new[] { "Blank" }, Backgrounds());

            yard.EnterZone();
            // Entered after the yard, the workshop zone is the one still highest when the debounce
            // ends, so its Wind plays.
            workshop.EnterZone();
            TestGame.Seconds(2.5f);
            Assert.Equal(new[] { "Wind" }, Backgrounds());
        }

        [Fact]
        public void Radio_PlaysTheRadioFolderFilesAndPausesWhileTheGameIsPaused()
        {
            TestGame.Start();
            Directory.CreateDirectory(MusicPlayerBehaviour.STREAMING_PATH);
            string file = Path.Combine(MusicPlayerBehaviour.STREAMING_PATH, "song.wav");
            var wav = new byte[1044];
            "RIFF"u8.ToArray().CopyTo(wav, 0);
            System.BitConverter.GetBytes(100).CopyTo(wav, 28);
            File.WriteAllBytes(file, wav);
            // The .txt copy holds the same bytes; the clip named "song" shows the radio played the
            // .wav rather than it.
            File.WriteAllBytes(file + ".txt", wav);
            try
            {
                TestGame.Start(); // the room's radio lists its folder when the room loads
                var radio = Room<Radio>("Shelf/Radio");
                var source = radio.GetComponent<AudioSource>();

                Run("tp 8,0,0", "look GameRoom/WorldObjects/Shelf/Radio", "interact");
                Assert.True(radio.IsActive && radio.IsPlaying);
                Assert.Equal("song", source.clip.name);
                Assert.Equal(10f, source.clip.length, 3);
                Assert.True(source.isPlaying);

                var bus = GameplayManager.GetManager<IEventBus>();
                // Three seconds of stepping pass while paused so the stop is seen over time; on
                // unpause the source plays again at once.
                bus.Rise(new PauseChangedEvent(true));
                TestGame.Seconds(3f);
                Assert.False(source.isPlaying);
                bus.Rise(new PauseChangedEvent(false));
                Assert.True(source.isPlaying);

                // A second interaction stops the radio and its source together.
                Run("interact");
                Assert.False(radio.IsPlaying || source.isPlaying);
            }
            finally
            {
                File.Delete(file);
                File.Delete(file + ".txt");
            }
        }

        [Fact]
        public void CarRadio_TheDriversInputsSwitchTheCarsRadioAndStepItsVolume_AndTheCarPanelShowsTheirHints()
        {
            TestGame.Start();
            var radio = Room<Radio>("Parking/DrivableCar/Radio");
            string Hint(string name) => GameObject.Find("GameRoom/Screens/Vehicle/Car/" + name).GetComponent<TMPro.TMP_Text>().text;

            Run("look GameRoom/WorldObjects/Parking/DrivableCar/Seat", "interact", "press Player/Input/Radio");
            Assert.True(radio.IsActive && radio.IsPlaying);
            // One scroll step down leaves the volume at 0.95.
            Run("press Player/Input/Volume 0 -1");
            Assert.Equal(0.95f, radio.Volume, 3);
            Run("press Player/Input/Radio");
            Assert.False(radio.IsActive || radio.IsPlaying);

            Assert.Equal(("F", "Scroll"), (Hint("Radio"), Hint("Volume")));
        }

        /// <summary>
        /// The counters live in an array captured by the listeners and handed out, so the caller
        /// sees later raises; index 0 counts completions and index 1 failures.
        /// </summary>
        private static FuseBox FuseBoxWithPowerOff(out int[] results)
        {
            var box = Room<FuseBox>("Wall/FuseBox");
            var counts = new int[2];
            box.OnCompleted.AddListener(() => counts[0]++);
            box.OnFailed.AddListener(() => counts[1]++);
            results = counts;
            // One frame lets the box start with every cable disabled before the handle is used.
            TestGame.Frames(1);
            Assert.All(box.Cables, c => Assert.False(c.InteractionEnabled));
            box.Handle.OnInteract(Player);
            Assert.All(box.Cables, c => Assert.True(c.InteractionEnabled));
            return box;
        }

        [Fact]
        public void FuseBox_OpenedAtTheStart_CablesConnectedInOrderBeforeTheCountdownRestorePower()
        {
            TestGame.Start();
            var box = Room<FuseBox>("Wall/FuseBox");
            var panel = box.GetComponentInChildren<PolymindGames.UISystem.PanelUI>();
            int completed = 0;
            box.OnCompleted.AddListener(() => completed++);
            Run("tp 8,0,0");
            // Opening the doors, pulling the handle and connecting the first two cables shows the
            // panel without completing it.
            foreach (string part in new[] { "Doors", "Handle", "Cable1", "Cable2" })
                Run("look GameRoom/WorldObjects/Wall/FuseBox/" + part, "interact");
            Assert.True(panel.IsVisible);
            Assert.False(box.IsCompleted);

            // The third cable in order completes the box once, closes the panel and disables the
            // handle.
            Run("look GameRoom/WorldObjects/Wall/FuseBox/Cable3", "interact");
            Assert.True(box.IsCompleted);
            Assert.Equal(1, completed);
            Assert.False(panel.IsVisible);
            Assert.False(box.Handle.InteractionEnabled);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FuseBox_FailsOnACableOutOfOrderOrOnTimeOut(bool timeOut)
        {
            TestGame.Start();
            var box = FuseBoxWithPowerOff(out var results);
            box.Cables[0].OnInteract(Player);
            // Either waiting out the countdown, 20.2 seconds or 1213 frames, or skipping straight
            // to the third cable must raise exactly one failure.
            if (timeOut)
                TestGame.Seconds(20.2f);
            else
                box.Cables[2].OnInteract(Player);

            Assert.Equal(new[] { 0, 1 }, results);
            Assert.False(box.IsCompleted);
            Assert.All(box.Cables, c => Assert.False(c.IsActive || c.InteractionEnabled));
            // After a failure the cables are shut off and the handle can be used again to retry.
            Assert.True(box.Handle.IsActive && box.Handle.InteractionEnabled);
        }

        [Fact]
        public void MortarShell_DroppedFromTheHandsExplodes_TheGameReturnsToTheQuickSave()
        {
            TestGame.Start();
            int money = GameplayManager.GetManager<ICurrencyManager>().Money;
            var shell = GameObject.Find("GameRoom/World/Events/MortarShell/Shell").GetComponent<MortarShell>();

            // Lifted to the view's height and let go, it falls onto the ground.
            Run("wait 10", "add_money 50", "tp 3,0,4", "look GameRoom/World/Events/MortarShell/Shell", "hold Player/Input/Primary", "look GameRoom/World/Tap", "release Player/Input/Primary");

            // The room is loaded again from the quick save made when the welcome quest started, and the
            // player has the controls and the HUD back.
            Assert.True(shell == null);
            // The 50 added before the drop is gone, since the room was restored from the earlier
            // quick save.
            Assert.Equal(money, GameplayManager.GetManager<ICurrencyManager>().Money);
            // A new shell found at the same path is active after the reload.
            Assert.True(GameObject.Find("GameRoom/World/Events/MortarShell/Shell").GetComponent<MortarShell>().IsActive);
            Vector3 start = Player.transform.position;
            // Moving and opening the journal show that input and the HUD work again after the
            // reload.
            Run("press Player/Input/Move 1 0,1", "press Screens/Input/Journal");
            Assert.True(Vector3.Distance(start, Player.transform.position) > 2f);
            Assert.True(Dalmelix.UI.GeneralPanelUI.IsVisible);
            Assert.True(PolymindGames.UISystem.PlayerUIManager.IsUIEnabled);
        }

        [Fact]
        public void Field_TheTractorDrivenOverItPloughsItAndItsProgressSumsEveryCounter()
        {
            TestGame.Start();
            // Seeds UnityEngine.Random so the ploughing and potato spawns repeat from run to run.
            Random.InitState(7);
            var field = Room<CultivatedField>("Yard/Field");
            // The driving input's private move action is fetched by reflection so forward input
            // can be fired on it directly.
            var move = ((UnityEngine.InputSystem.InputActionReference)Field(Player.GetComponent<Dalmelix.Vehicles.DrivingInput>(), "_moveInput")).action;
            int updates = 0;
            field.Updated += () => updates++;
            Assert.Equal(0f, field.GetCoverProgress());

            Run("tp 19,0,-1", "look GameRoom/WorldObjects/Tractor/Seat", "interact");
            move.Fire(UnityEngine.InputSystem.InputActionPhase.Performed, new Vector2(0f, 1f));
            TestGame.Seconds(0.6f);
            move.Fire(UnityEngine.InputSystem.InputActionPhase.Canceled);
            Run("press Player/Input/Leave");

            var counters = field.GetComponentsInChildren<PaintCore.CwChannelCounter>();
            Assert.All(counters, c => Assert.True(c.CountA > 0));
            // Progress is summed over all counters rather than averaged: counts of 30/100 and
            // 10/50 give 40/150 ≈ 0.267, not the 0.25 mean of the ratios.
            float expected = (float)counters.Sum(c => c.CountA) / counters.Sum(c => c.Total);
            Assert.Equal(expected, field.GetCoverProgress(), 5);
            // Between 0.1 and 0.9 means part of the field was ploughed, but not all of it.
            Assert.InRange(expected, 0.1f, 0.9f);
            Assert.True(updates > 0);
            // Potatoes come up only where the plough went over the field, none on the road before it.
            var potatoes = Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None).Where(r => r.name.StartsWith("Potato")).ToList();
            Bounds bounds = field.GetComponent<Collider>().bounds;
            Assert.NotEmpty(potatoes);
            Assert.All(potatoes, p => Assert.InRange(p.position.z, bounds.min.z, bounds.max.z));
        }

        [Theory]
        [InlineData("Interactable")]
        [InlineData("Holdable")]
        [InlineData("Cow")]
        [InlineData("Storage")]
        public void AudioComponent_PlaysItsReferenceOnItsObjectsEvent(string component)
        {
            TestGame.Start();
            var probe = new AudioReference();
            // The probe clip has 44100 samples on one channel at 44100 Hz, one second long, and
            // its name identifies it among the scene's sources.
            Set(probe, "_clips", new[] { AudioClip.Create("Probe", 44100, 1, 44100, false) });
            if (component == "Interactable")
            {
                var radio = Room<Radio>("Shelf/Radio");
                Set(radio.gameObject.AddComponent<Dalmelix.Audio.InteractableAudio>(), "_interactAudio", probe);
                radio.OnInteract(Player);
            }
            else if (component == "Holdable")
            {
                var shovel = Room<ShovelTool>("Corner/Shovel");
                // The holdable audio's pickup reference is a private field, replaced with the
                // probe and enabled.
                var pickup = (Dalmelix.ToggableAudioReference)Field(shovel.GetComponent<Dalmelix.Audio.HoldableAudio>(), "m_PickupAudio");
                pickup.Set(probe);
                pickup.Enable(true);
                shovel.OnInteract(Player);
            }
            else if (component == "Storage")
            {
                var storage = Object.FindAnyObjectByType<Dalmelix.Gameplay.Storage.StorageBehaviour>();
                // The object is deactivated before the component is added, so its fields are set
                // before Unity runs its enable logic on reactivation.
                storage.gameObject.SetActive(false);
                var audio = storage.gameObject.AddComponent<Dalmelix.Audio.StorageAudio>();
                Set(audio, "_storage", storage);
                Set(audio, "_insertAudio", probe);
                storage.gameObject.SetActive(true);
                Assert.True(storage.TryToInsertObject(new GameObject("Item")));
            }
            else
            {
                var cow = new GameObject("Cow");
                cow.SetActive(false);
                var audio = cow.AddComponent<Dalmelix.Audio.CowAudio>();
                Set(audio, "_cowAudio", probe);
                // A fixed 0.2 second delay: nothing plays after one frame, and the clip has
                // started after 0.3 seconds.
                Set(audio, "_audioDelay", new Vector2(0.2f, 0.2f));
                cow.SetActive(true);
                TestGame.Frames(1);
                Assert.DoesNotContain(Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None), s => s.clip?.name == "Probe");
                TestGame.Seconds(0.3f);
            }
            TestGame.Frames(1);
            // Each branch passes if any source in the scene is playing the probe clip.
            Assert.Contains(Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None), s => s.clip?.name == "Probe" && s.isPlaying);
        }

        [Fact]
        public void Shovel_DigsFromAPileAndThrowsBackOnlyOntoItsMaterial()
        {
            TestGame.Start();
            var pile = Room<DiggableMaterialPile>("SandPile");
            var shovel = Room<ShovelTool>("Corner/Shovel");
            int sounds = Object.FindObjectsByType<AudioPlayer>(FindObjectsSortMode.None).Length;

            Assert.True(pile.Use(shovel, UseAction.Use));
            Assert.True(shovel.HasMaterial);
            Assert.True(shovel.transform.Find("Sand").gameObject.activeSelf);
            // Digging takes the pile from 3 down to 2, and throwing back below restores 3.
            Assert.Equal(2, pile.GetAmount());
            // Each dig adds exactly one audio player.
            Assert.Equal(sounds + 1, Object.FindObjectsByType<AudioPlayer>(FindObjectsSortMode.None).Length);

            var sand = pile.Material;
            // A freshly created material config differs from the pile's own, so the loaded shovel
            // is refused.
            Set(pile, "_material", ScriptableObject.CreateInstance<DiggingMaterialConfig>());
            Assert.False(pile.Use(shovel, UseAction.Use));

            Set(pile, "_material", sand);
            Assert.True(pile.Use(shovel, UseAction.Use));
            Assert.False(shovel.HasMaterial);
            Assert.Equal(3, pile.GetAmount());
        }

        [Fact]
        public void DistanceTrigger_FiresOnCrossingItsRadius()
        {
            TestGame.Start();
            var trigger = Room<PlayerDistanceTrigger>("WorkshopZone");
            // Ten units away, nothing fires.
            trigger.transform.position = Player.transform.position + new Vector3(10f, 0f, 0f);
            int entered = 0, exited = 0;
            ((UnityEvent)Field(trigger, "_onEnter")).AddListener(() => entered++);
            ((UnityEvent)Field(trigger, "_onExit")).AddListener(() => exited++);
            TestGame.Seconds(1.1f);
            Assert.Equal((0, 0), (entered, exited));

            // At 5.9 units the enter event fires once; at 6.0 the player counts as outside and
            // exit fires.
            trigger.transform.position = Player.transform.position + new Vector3(5.9f, 0f, 0f);
            TestGame.Seconds(2.1f);
            Assert.Equal((1, 0), (entered, exited));

            trigger.transform.position = Player.transform.position + new Vector3(6f, 0f, 0f);
            TestGame.Seconds(1.1f);
            Assert.Equal((1, 1), (entered, exited));
        }

        [Fact]
        public void Walker_WalksItsGuidewayToTheEnd()
        {
            TestGame.Start();
            var cart = Room<GuidewayWalker>("Rails/Walker/Cart");
            // The cart starts somewhere along x between 0 and 3.9 at z = 30, and after four
            // seconds rests exactly at the guideway's end.
            Assert.InRange(cart.transform.position.x, 0f, 3.9f);
            Assert.Equal(30f, cart.transform.position.z, 3);

            TestGame.Seconds(4f);
            Assert.Equal(new Vector3(4f, 0f, 33f), cart.transform.position);
        }

        [Fact]
        public void SlotView_ShowsThePreviewWithTheBlackboardsMaterials()
        {
            TestGame.Start();
            var view = GameObject.Find("GameRoom/Fluids/Bench/MixingStation/Slot").GetComponent<SlotView>();
            var ghost = Child<MeshRenderer>(view, "Ghost");
            // The ghost renderer starts hidden.
            Assert.False(ghost.enabled);

            view.SetState(true);
            Assert.True(ghost.enabled);
            Assert.Same(Content.Load<Material>("World/Objects/SlotDefault"), ghost.sharedMaterial);
            view.MarkHovered(true);
            Assert.Same(Content.Load<Material>("World/Objects/SlotHovered"), ghost.sharedMaterial);
            view.MarkHovered(false);
            view.SetState(false);
            // The quest mark shows the ghost with its own material even after SetState(false).
            view.MarkQuest(true);
            Assert.True(ghost.enabled);
            Assert.Same(Content.Load<Material>("World/Objects/SlotQuest"), ghost.sharedMaterial);
        }
        [Fact]
        public void Sign_OpensSignUIAndKeepsTheSavedTextAndColour()
        {
            TestGame.Start();
            var sign = Room<InteractableSign>("Door/Sign");
            int completed = 0;
            sign.EditionCompleted.AddListener(() => completed++);

            Run("tp 8,0,0", "look GameRoom/WorldObjects/Door/Sign", "interact");
            Assert.Equal("OPEN", GameObject.Find("GameRoom/Screens/Sign/Text").GetComponent<TMPro.TMP_InputField>().text);
            // Types the new text, picks the indexed colour button and saves; the saved colour is
            // (0.9, 0.2, 0.2).
            Run("type GameRoom/Screens/Sign/Text CLOSED", "click GameRoom/Screens/Sign/Colors/ColorPicker(Clone)[1]", "click GameRoom/Screens/Sign/Save");

            Assert.Equal(("CLOSED", new Color(0.9f, 0.2f, 0.2f, 1f)), (sign.Text, sign.Color));
            Assert.Equal(1, completed);
        }

        [Fact]
        public void Note_OpensItsReadableAndRaisesReadingFinishedOnClose()
        {
            TestGame.Start();
            var note = Room<ReadingInteractable>("Desk/Note");
            int finished = 0;
            note.ReadingFinished += () => finished++;

            Run("tp 8,0,0", "look GameRoom/WorldObjects/Desk/Note", "interact");
            Assert.StartsWith("Gone", Object.FindAnyObjectByType<Dalmelix.UI.ReadableContentUI>().GetComponent<TMPro.TMP_Text>().text);
            // The first escape does not raise ReadingFinished; only the second does, once.
            Run("escape");
            Assert.Equal(0, finished);
            Run("escape");
            Assert.Equal(1, finished);
        }

        [Fact]
        public void Doors_HosingWashesThemAndReportsTheProgress()
        {
            TestGame.Start();
            var doors = Room<WashableDoors>("Gate/WashableDoors");
            int updates = 0;
            doors.Updated += () => updates++;
            // Two frames let the doors report full progress before washing starts.
            TestGame.Frames(2);
            Assert.Equal(1f, doors.GetCoverProgress());

            // Pressing primary for 0.1 seconds with the hose aimed at the doors lowers progress
            // into the range 0.5 to 0.99.
            Run("tp 8,0,2.5", "look GameRoom/Body/Hose", "interact", "look GameRoom/WorldObjects/Gate/WashableDoors", "press Player/Input/Primary 0.1");

            Assert.InRange(doors.GetCoverProgress(), 0.5f, 0.99f);
            Assert.True(updates > 0);
        }

        [Fact]
        public void Shelf_StoresAPartReleasedInFrontOfIt()
        {
            TestGame.Start();
            var shelf = Object.FindAnyObjectByType<Dalmelix.Gameplay.Storage.StorageBehaviour>();
            var part = GameObject.Find("GameRoom/Hands/SpareHood");

            // The part is held with primary, carried to the shelf and released while looking at
            // it.
            Run("tp 11,0,2", "look GameRoom/Hands/SpareHood", "hold Player/Input/Primary", "tp 3,0,0", "look GameRoom/Shop/Shelf", "release Player/Input/Primary");

            Assert.Contains(shelf.StoredItems, x => x.Item == part);
        }

        [Fact]
        public void Storage_TakenItemIsPlacedClearOfAnObstacle()
        {
            TestGame.Start();
            var shelf = Object.FindAnyObjectByType<Dalmelix.Gameplay.Storage.StorageBehaviour>();
            var item = new GameObject("Box");
            item.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.4f, 0.4f);
            Assert.True(shelf.TryToInsertObject(item));
            // The obstacle sits halfway between shelf and player, 1.5 units above the player's
            // feet.
            Vector3 point = Vector3.Lerp(shelf.transform.position, Player.transform.position, 0.5f);
            point.y = Player.transform.position.y + 1.5f;
            var obstacle = new GameObject("Obstacle").AddComponent<BoxCollider>();
            obstacle.transform.position = point;

            shelf.TryToRetrieveObject(0);

            Vector3 moved = item.transform.position - point;
            // The default unit BoxCollider reaches 0.5 above the obstacle's centre and the 0.4 box
            // has half-height 0.2, so the box is lifted straight up by 0.5 + 0.2 = 0.7 with no
            // horizontal shift.
            Assert.Equal(0.7f, moved.y, 3);
            Assert.Equal(0f, new Vector2(moved.x, moved.z).magnitude, 3);
        }
    }
}
