/*
 * Tests sorting layers, dialogs, object pools, audio and the settings dialog, on GameObjects built
 * in code. Each test calls TestSupport.Begin first and then builds only the pieces it uses. Sorted
 * and Orders let the layer tests state sort orders as flat arrays. The dialog and settings tests
 * drive behaviour by stepping frames with Engine, pressing buttons and holding keys, and then
 * assert on what the managers report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Dialogs, sorting layers, object pools and audio, on stand-in GameObjects as a scene would hold them.</summary>
    public class DialogAndLayerTests
    {
        // A layer-managed object whose renderers were authored at the given orders.
        static GameObject Sorted(string name, params int[] authoredOrders)
        {
            // One child per authored order, each with a SpriteRenderer.
            var go = new GameObject(name);
            foreach (int order in authoredOrders)
                WorldStage.Node(go.transform, name + order, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sortingOrder = order;
            // The LayerSortingHelper is added last, once the renderers exist.
            go.AddComponent<LayerSortingHelper>();
            return go;
        }

        static int[] Orders(params GameObject[] objects)
        {
            // Includes inactive renderers, and keeps the order of the objects passed in, so each
            // expected array reads object by object.
            return objects.SelectMany(o => o.GetComponentsInChildren<Renderer>(true)).Select(r => r.sortingOrder).ToArray();
        }

        [Fact]
        public void LayerManager_GivesRangesInOrder_InsertsReorder_RemovalClosesGap()
        {
            TestSupport.Begin();
            // Sorting layer names are set first so NameToID can resolve them.
            SortingLayer.layerNames = new[] { "Default", "World", "UI" };
            int world = SortingLayer.NameToID("World"), ui = SortingLayer.NameToID("UI");
            var layers = new GameObject("Layers").AddComponent<LayerManager>();
            GameObject a = Sorted("A", 4), b = Sorted("B", 0, 2), c = Sorted("C", 7), d = Sorted("D", 1);

            layers.AddObject(a, ui);
            layers.AddObject(b, ui);
            layers.AddObject(c, ui, true);
            // a takes 0; b's authored 0 and 2 shift to 1 and 3; c follows at 4.
            Assert.Equal(new[] { 0, 1, 3, 4 }, Orders(a, b, c));   // b spans 3 orders (authored 0..2)
            Assert.All(new[] { a, b, c }.SelectMany(o => o.GetComponentsInChildren<Renderer>()), r => Assert.Equal(ui, r.sortingLayerID));

            layers.InsertAfter(a, c, true);
            // Moving c after a gives a 0, c 1, and b at 2 and 4.
            Assert.Equal(new[] { 0, 1, 2, 4 }, Orders(a, c, b));
            layers.InsertBefore(d, a, true);                       // a new object takes the layer of the one it goes before
            // d goes in before a at 0, and every object after it shifts up by one.
            Assert.Equal(new[] { 0, 1, 2, 3, 5 }, Orders(d, a, c, b));
            Assert.True(layers.IsBefore(d, b));
            Assert.Same(d, layers.GetObjectBefore(a));
            Assert.Equal(ui, layers.GetLayerId(d));

            layers.RemoveObject(c);
            layers.UpdateLayer(ui);
            // After c is removed, updating the layer moves b down from 3 and 5 to 2 and 4.
            Assert.Equal(new[] { 0, 1, 2, 4 }, Orders(d, a, b));
            Assert.False(layers.GetIsManaged(c));

            layers.AddObject(b, world, true);                      // moving to another layer starts it there
            layers.UpdateLayer(a);
            // b restarts at 0 and 2 in World, while d and a stay at 0 and 1 in UI.
            Assert.Equal(new[] { 0, 1, 0, 2 }, Orders(d, a, b));
            Assert.All(b.GetComponentsInChildren<Renderer>(), r => Assert.Equal(world, r.sortingLayerID));
        }

        [Fact]
        public void LayerManager_RefusesUnmanagedAndUnsortableObjects_SkipsDestroyedOnes()
        {
            TestSupport.Begin();
            var layers = new GameObject("Layers").AddComponent<LayerManager>();
            GameObject a = Sorted("A", 0), b = Sorted("B", 0), loose = Sorted("Loose", 0);
            layers.AddObject(a, 0);
            layers.AddObject(b, 0, true);

            // Inserting or removing an object that is not managed throws, as does adding one
            // without a LayerSortingHelper.
            Assert.Throws<Exception>(() => layers.InsertAfter(loose, a));
            Assert.Throws<Exception>(() => layers.InsertBefore(a, loose));
            Assert.Throws<Exception>(() => layers.RemoveObject(loose));
            Assert.Throws<Exception>(() => layers.AddObject(new GameObject("NoHelper"), 0));
            // Unlike RemoveObject, this does not throw for an unmanaged object.
            layers.RemoveIfManaged(loose);

            var errors = new List<string>();
            // Errors are collected only for this block; the handler is detached in finally so
            // later tests do not feed it.
            Application.LogCallback log = (msg, stack, type) => { if (type == LogType.Error) errors.Add(msg); };
            Application.logMessageReceived += log;
            try
            {
                Object.DestroyImmediate(a);
                layers.UpdateLayer(0);
            }
            finally { Application.logMessageReceived -= log; }
            // Updating past the destroyed object logs a single error, and b takes order 0.
            Assert.Equal(new[] { 0 }, Orders(b));
            Assert.Single(errors);
        }

        [Fact]
        public void DialogManager_ModalDialogsStackAboveBlocker_ClosingPopsThem_OptionsCallBack()
        {
            TestSupport.Begin();
            // Registers the two dialog types and returns the stage whose matchHeight holds the
            // dialogs.
            var stage = WorldStage.Dialogs(new[] { typeof(SimpleDialog), typeof(BetaWelcomeDialog) });
            var blocker = DialogManager.instance.modalBlockerGameObject;
            Assert.False(DialogManager.isShowingModalDialog);

            var welcome = DialogManager.ShowDialog<BetaWelcomeDialog>();
            // Attached above the welcome dialog, as LevelInfoDialog's dragon is: it stays above it as the dialogs reorder.
            var attached = new GameObject("Attached", typeof(Canvas), typeof(LayerSortingHelper));
            LayerManager.instance.InsertAfter(welcome.gameObject, attached, true);
            DialogManager.instance.AttachToDialog(attached, welcome.gameObject);
            var simple = DialogManager.ShowDialog<SimpleDialog>();
            simple.SetMessage("Are you sure?", "Title");
            string picked = null;
            simple.AddOption("Yes", () => picked = "yes");
            simple.AddOption("No", () => picked = "no");
            // One frame lets the shown dialogs and options settle before the checks.
            Engine.Frame();

            Assert.True(DialogManager.isShowingModalDialog);
            Assert.True(blocker.activeSelf);
            Assert.True(DialogManager.HasModalDialog<BetaWelcomeDialog>());
            Assert.Same(simple.gameObject, DialogManager.GetModalDialog<SimpleDialog>());
            Assert.Same(stage.matchHeight, simple.transform.parent);
            // Only the topmost dialog sits above the blocker: welcome, blocker, simple.
            Assert.True(LayerManager.instance.IsBefore(welcome.gameObject, blocker));
            Assert.True(LayerManager.instance.IsBefore(blocker, simple.gameObject));
            Assert.True(welcome.GetComponent<Canvas>().sortingOrder < blocker.GetComponent<Canvas>().sortingOrder);
            Assert.True(blocker.GetComponent<Canvas>().sortingOrder < simple.GetComponent<Canvas>().sortingOrder);

            // Only active buttons count as options.
            var options = simple.GetComponentsInChildren<Button>().Where(x => x.gameObject.activeSelf).ToArray();
            Assert.Equal(new[] { "Yes", "No" }, options.Select(x => x.GetComponentInChildren<TextMeshProUGUI>().text));
            Assert.All(options, x => Assert.NotNull(x.GetComponent<PlaySoundButtonHelper>()));
            // Index 1 is "No".
            options[1].onClick.Invoke();
            Engine.Frame();
            // Closing takes effect over these two frames.
            Engine.Frame();

            Assert.Equal("no", picked);
            // Unity's null comparison, so a destroyed dialog compares equal to null.
            Assert.True(simple == null);
            Assert.False(DialogManager.HasModalDialog<SimpleDialog>());
            Assert.Same(welcome.gameObject, DialogManager.GetModalDialog<BetaWelcomeDialog>());
            Assert.True(LayerManager.instance.IsBefore(blocker, welcome.gameObject));   // the one left is on top again
            Assert.True(LayerManager.instance.IsBefore(welcome.gameObject, attached));

            bool closed = false;
            welcome.onClose = () => closed = true;
            // Invoked directly, the way the close button would invoke it.
            welcome.onClosePressed();
            Engine.Frame();
            Engine.Frame();
            Assert.True(closed);
            Assert.False(DialogManager.isShowingModalDialog);
            Assert.False(blocker.activeSelf);
        }

        [Fact]
        public void DialogManager_BackButtonGoesToTopModal_OrGlobalHandler_NonModalNotLayered()
        {
            TestSupport.Begin();
            // SettingsDialog is registered as modal; SimpleDialog is passed apart from it.
            WorldStage.Dialogs(new[] { typeof(SettingsDialog) }, typeof(SimpleDialog));
            WorldStage.MakeMain(WorldStage.Audio(new string[0], new string[0]));
            int global = 0;
            DialogManager.onBackButtonPressed = () => global++;
            try
            {
                // The key stays down every frame until finally clears it.
                Input.keysDown.Add(KeyCode.Escape);
                Engine.Frame();
                // With no dialog open, the press goes to the global handler.
                Assert.Equal(1, global);

                var modal = DialogManager.ShowDialog<SettingsDialog>();   // closes on the back button
                // The dialog's references are blank, so Fill gives it objects before its first
                // frame.
                GameScene.Fill(modal, modal.gameObject, 0);
                Engine.Frame();
                Assert.True(modal == null);
                Assert.Equal(1, global);
                Engine.Frame();                                      // the closed dialog still takes this press, then is dropped
                Assert.Equal(1, global);
                Assert.False(DialogManager.isShowingModalDialog);
                Assert.False(DialogManager.instance.modalBlockerGameObject.activeSelf);

                var simple = DialogManager.ShowDialog<SimpleDialog>();   // registered non-modal here
                Engine.Frame();
                // A non-modal dialog does not take the press, so it reaches the global handler.
                Assert.Equal(2, global);
                Assert.False(LayerManager.instance.GetIsManaged(simple.gameObject));
                Assert.False(DialogManager.isShowingModalDialog);

                // Not registered in this test, unlike the name lookup below, which throws
                // KeyNotFoundException.
                Assert.Throws<InvalidOperationException>(() => DialogManager.ShowDialog<BetaWelcomeDialog>());
                Assert.Throws<KeyNotFoundException>(() => DialogManager.ShowDialog("Missing"));
                Assert.NotNull(DialogManager.ShowDialog("SimpleDialog").GetComponent<SimpleDialog>());
            }
            finally
            {
                Input.keysDown.Clear();
                DialogManager.onBackButtonPressed = null;
            }
        }

        [Fact]
        public void GameObjectPooler_HandsOutInactiveObjects_GrowsWhenAllInUse()
        {
            TestSupport.Begin();
            var pooler = new GameObject("Pooler").AddComponent<GameObjectPooler>();
            var prefab = Engine.CreatePrefab("Coin", typeof(SpriteRenderer));
            // Creates two inactive copies inside the pool's container.
            var pool = pooler.CreatePool("POOL_Coins", prefab, 2);
            Assert.Equal(2, pool.container.childCount);
            Assert.All(pool.container.Cast<Transform>(), t => Assert.False(t.gameObject.activeSelf));

            var first = pooler.GetObject("POOL_Coins");
            var second = pooler.GetObject("POOL_Coins");
            // With both copies in use, the third request adds a new one, so the container grows to
            // three.
            var third = pooler.GetObject("POOL_Coins");
            Assert.Equal(3, new[] { first, second, third }.Distinct().Count());
            Assert.Equal(3, pool.container.childCount);
            Assert.True(third.activeSelf);

            second.SetActive(false);                         // handing an object back
            Assert.Same(second, pooler.GetObject("POOL_Coins"));
            first.transform.SetParent(null);
            // Reclaiming puts stray objects back under the container and deactivates every object.
            pool.ReclaimObjects();
            Assert.Same(pool.container, first.transform.parent);
            Assert.All(new[] { first, second, third }, o => Assert.False(o.activeSelf));

            // A second pool with the same name throws.
            Assert.Throws<Exception>(() => pooler.CreatePool("POOL_Coins", prefab, 1));
            pooler.DestroyPool("POOL_Coins");
            // Destruction completes only after a frame.
            Engine.Frame();
            Assert.True(first == null);
            Assert.Throws<Exception>(() => pooler.GetObject("POOL_Coins"));
            pooler.DestroyPool(pool);                        // a second destroy only warns
        }

        [Fact]
        public void AudioManager_PlaysNamedTriggerCue_VolumesGoToMixerAndAreSaved()
        {
            string persistent = TestSupport.Begin();
            var audio = WorldStage.Audio(new[] { "ui_button_tap", "world_levelnode_unlock" }, new[] { "HatchStart", "HatchEnd" });
            WorldStage.MakeMain(audio);
            string savePath = Path.Combine(persistent, "save.json");
            PersistentStore.instance.Initialize(new LocalPersistenceService(savePath));
            // The audio settings are saved under the "audio" key, which the final check reads
            // back.
            PersistentStore.instance.RegisterObject("audio", audio.audioSettings);

            audio.PlaySound("world_levelnode_unlock", 1);    // Provided: index 1 of the cue's clips
            audio.PlaySound("world_levelnode_unlock", 0);    // a second start in the same frame is dropped
            Engine.Frame();
            // Clip names are the cue name followed by the clip index.
            Assert.Equal(new[] { "world_levelnode_unlock1" }, Playing(audio));
            Engine.Run(70);                                  // clips last one second
            Assert.Empty(Playing(audio));
            audio.PlaySound("ui_button_tap");
            Engine.Frame();
            Assert.Equal(new[] { "ui_button_tap0" }, Playing(audio));
            // An unknown trigger name throws.
            Assert.Throws<KeyNotFoundException>(() => audio.PlaySound("nope"));

            audio.PlayMusic("HatchStart");
            Engine.Frame();
            Assert.Contains("HatchStart", Playing(audio));
            audio.PlayMusic("HatchEnd");                     // music stops before the next plays
            Engine.Frame();
            Assert.DoesNotContain("HatchStart", Playing(audio));
            Assert.Contains("HatchEnd", Playing(audio));

            audio.musicVolume = 0.5f;
            float db;
            Assert.True(TestSupport.Get<AudioMixer>(audio, "_audioMixer").GetFloat("MusicVolume", out db));
            // A music volume of 0.5 sets the mixer's MusicVolume parameter to -40 dB.
            Assert.Equal(-40f, db);

            // The saved settings file holds the new volume.
            Assert.Equal(0.5f, TestSupport.Saved(savePath, "audio", new AudioManager.AudioSettingsState()).musicVolume);
        }

        // The settings dialog: its switches show the volumes and set the AudioManager's, which are saved; its reset-save
        // option, confirmed, closes it and resets the progress (Main.ResetProgress empties the save).
        [Fact]
        public void SettingsDialog_SoundAndMusicSwitchesSetAndSaveTheVolumes_ConfirmedResetSaveResetsProgress()
        {
            string persistent = TestSupport.Begin(), savePath = Path.Combine(persistent, "save.json");
            // GameScene's handler is still attached, so its list is cleared here and checked at
            // the end.
            GameScene.Errors.Clear();
            WorldStage.Content(persistent, 1, new string[0], new string[0]);   // what the reload reads
            var audio = WorldStage.Audio(new string[0], new string[0]);
            var local = new LocalPersistenceService(savePath);
            var main = ServicesScene.NewMain(BackendTestBase.Settings("http://127.0.0.1:1", "secret"));   // offline
            var splash = TestSupport.Get<SplashScreen>(main, "_splashScreen");
            // The splash screen's references are blank until filled.
            GameScene.Fill(splash, splash.gameObject, 0);
            // Main's audio and persistence services are replaced by the ones built here.
            GameScene.Set(main, "_audioManager", audio, "_localService", local, "_backendService", new BackendPersistenceService());
            TestSupport.Set(main.backendManager, "_currentIdentifier", BackendUserIdentifier.FromPlatform());
            PersistentStore.instance.Initialize(local);
            PersistentStore.instance.RegisterObject("audio", audio.audioSettings);
            WorldStage.Dialogs(new[] { typeof(SettingsDialog), typeof(SimpleDialog) });
            var settings = DialogManager.ShowDialog<SettingsDialog>();
            GameScene.Fill(settings, settings.gameObject, 0);
            var sound = TestSupport.Get<SwitchButton>(settings, "_soundButton");
            var music = TestSupport.Get<SwitchButton>(settings, "_musicButton");
            sound.onToggle.AddListener(settings.HandleSoundToggle);   // as the prefab wires them
            music.onToggle.AddListener(settings.HandleMusicToggle);
            Engine.Frame();
            // Both switches start on.
            Assert.True(sound.isOn && music.isOn);

            // Each switch is saved before the next: two saves on pool threads may land in either order.
            Func<float, float, bool> saved = (soundVolume, musicVolume) =>
            {
                var state = TestSupport.Saved(savePath, "audio", new AudioManager.AudioSettingsState());
                return state.soundVolume == soundVolume && state.musicVolume == musicVolume;
            };
            music.GetComponent<Button>().onClick.Invoke();
            // Turning music off leaves sound at 1.
            Assert.Equal(new[] { 1f, 0f }, new[] { audio.soundVolume, audio.musicVolume });
            // Waits up to 20 frames for the save to show these values.
            Assert.True(Engine.RunUntil(() => saved(1, 0), 20));
            sound.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(new[] { 0f, 0f }, new[] { audio.soundVolume, audio.musicVolume });
            Assert.True(Engine.RunUntil(() => saved(0, 0), 20));

            main.HideSplashScreen();   // the game is on screen
            settings.HandleResetSavePressed();
            // Confirms the reset in the SimpleDialog that asks.
            ServicesScene.PressOption(DialogManager.GetModalDialog<SimpleDialog>().GetComponent<SimpleDialog>());
            Func<string> json = () => BackendTestBase.SaveJson(File.ReadAllText(savePath));
            // Waits up to 1000 steps, sleeping 1 ms each, until the splash is back and the save
            // file is non-empty but has no "audio" entry.
            Assert.True(Engine.RunUntil(() => { Thread.Sleep(1); return splash.gameObject.activeSelf && json() != "" && !json().Contains("audio"); }, 1000));   // the save emptied, the game reloads
            Assert.True(settings == null);
            Assert.Empty(GameScene.Errors);
        }

        static string[] Playing(AudioManager audio)
        {
            // Names of clips on AudioSources that are playing now.
            return audio.GetComponents<AudioSource>().Where(s => s.isPlaying).Select(s => s.clip.name).ToArray();
        }
    }
}
