/*
 * Builds the world map's level nodes, its path and the roost screen by hand, wiring private fields
 * by reflection, over campaign, world, level and bundle files written to the test's persistent
 * folder, then checks animator states, positions, sprites and the dialogs a tap opens. Each test
 * calls TestSupport.Begin first, whose persistent path WorldStage.Content writes under. Content
 * also clears the process statics and initializes progress. WorldStage.Dialogs and
 * WorldStage.MakeMain set up the managers that the world code reads through their static
 * instances. WorldStage.Manifests can be called again during a test to change which bundles are on
 * the device or offered, without rebuilding the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SoltaVex.Services.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>World map nodes and path, and the roost screen, over content files the tests write.</summary>
    public class WorldTests
    {
        /// <summary>
        /// Makes a level node whose root carries the Animator and the LevelNode, and three star
        /// children. Each star has its own Animator, SpriteRenderer and StarDisplay, wired to the
        /// shared empty and filled sprites. The fields are set before the test calls Initialize on
        /// the node.
        /// </summary>
        static LevelNode Node(Sprite empty, Sprite filled)
        {
            var go = new GameObject("LevelNode", typeof(Animator));
            var node = go.AddComponent<LevelNode>();
            // Stars are named Star0 to Star2 in child order, which is also the order Filled
            // reports them in.
            var stars = Enumerable.Range(0, 3).Select(i =>
            {
                var star = WorldStage.Node(go.transform, "Star" + i, typeof(Animator), typeof(SpriteRenderer), typeof(StarDisplay)).GetComponent<StarDisplay>();
                GameScene.Set(star, "_empty", empty, "_filled", filled, "_anim", star.GetComponent<Animator>(), "_sprite", star.GetComponent<SpriteRenderer>());
                return star;
            }).ToArray();
            GameScene.Set(node, "_anim", go.GetComponent<Animator>(), "_stars", stars,
                "_levelNumberText", WorldStage.Node(go.transform, "Number", typeof(TextMeshPro)).GetComponent<TextMeshPro>(),
                "_peakIcon", WorldStage.Node(go.transform, "Peak"));
            return node;
        }

        /// <summary>
        /// One bool per SpriteRenderer under the node, inactive ones included, in hierarchy order.
        /// Only the three stars carry a renderer, so { true, false, false } means the first star
        /// shows the filled sprite. Sprites are compared by reference.
        /// </summary>
        static bool[] Filled(LevelNode node, Sprite filled)
        {
            return node.GetComponentsInChildren<SpriteRenderer>(true).Select(x => x.sprite == filled).ToArray();
        }

        [Fact]
        public void LevelNodes_TakeLockedUnlockedAndStarsFromProgress_FeedbackStepsToNewState()
        {
            // The returned folder is where Content writes the data files and bundles.
            string persistent = TestSupport.Begin();
            // Main is given sound triggers under these two names only, with no music and no asset
            // lookup.
            WorldStage.MakeMain(WorldStage.Audio(new[] { "world_levelnode_unlock", "world_levelnode_complete" }, new string[0]));
            // One world, so three ordinary levels plus its egg level; no bundle is on the device
            // or offered.
            WorldStage.Content(persistent, 1, new string[0], new string[0]);
            var levels = World.firstWorld.levels;
            // Level 1 is won on Easy and that result is also recorded as its previous state, so
            // its node opens already partly completed with one filled star, as asserted below.
            levels[0].levelState.completedDifficulty = Difficulty.Easy;
            levels[0].levelState.UpdatePreviousState();
            Sprite empty = new Sprite { name = "empty" }, filled = new Sprite { name = "filled" };

            // Nodes are initialized in level order; the frame lets their animators take the states
            // set up by Initialize.
            var nodes = levels.Select(level => { var n = Node(empty, filled); n.Initialize(level); return n; }).ToArray();
            Engine.Frame();

            // Level numbers are shown with two digits: level 2 reads "02".
            Assert.Equal("02", nodes[1].GetComponentInChildren<TextMeshPro>().text);
            Assert.True(nodes[0].GetComponent<Animator>().IsInState("PartiallyCompleted"));
            Assert.Equal(new[] { true, false, false }, Filled(nodes[0], filled));
            Assert.True(nodes[1].GetComponent<Animator>().IsInState("Unlocked"));
            // Level 3 stays locked because level 2 has no completed difficulty yet, and a locked
            // node's stars are hidden.
            Assert.True(nodes[2].GetComponent<Animator>().IsInState("Locked"));
            Assert.All(nodes[2].GetComponentsInChildren<StarDisplay>(true), s => Assert.False(s.gameObject.activeSelf));

            // Level 2 won on Hard: its node fills all three stars and completes, then level 3 unlocks.
            levels[1].levelState.completedDifficulty = Difficulty.Hard;
            // Setting level 2's result alone unlocks level 3, so the lock is worked out from the
            // previous level's completion.
            Assert.False(levels[2].levelState.locked);
            bool done = false;
            nodes[1].ShowNodeFeedback(() => done = true);
            // Waits both for the callback and for the node to stop animating, giving up after 1000
            // frames.
            Assert.True(Engine.RunUntil(() => done && !nodes[1].isAnimating, 1000));
            Engine.Run(5);
            Assert.True(nodes[1].GetComponent<Animator>().IsInState("Complete"));
            Assert.Equal(new[] { true, true, true }, Filled(nodes[1], filled));
            // Once the feedback has played, the new result counts as the one already shown.
            Assert.Equal(Difficulty.Hard, levels[1].levelState.previousCompletedDifficulty);

            nodes[2].ShowNodeFeedback();
            Assert.True(Engine.RunUntil(() => !nodes[2].isAnimating, 1000));
            // The extra frames give the animator time to reach the Unlock state after the node
            // reports it has finished.
            Engine.Run(90);
            Assert.True(nodes[2].GetComponent<Animator>().IsInState("Unlock"));
            Assert.All(nodes[2].GetComponentsInChildren<StarDisplay>(true), s => Assert.True(s.gameObject.activeSelf));
            Assert.Equal(new[] { false, false, false }, Filled(nodes[2], filled));
        }

        /// <summary>
        /// A private nested QuadraticBezier with its three control points. In the test below each
        /// curve's points are offsets from where the previous curve ends, the first curve starting
        /// at the path's position.
        /// </summary>
        static object Curve(Vector2 b, Vector2 c, Vector2 d)
        {
            return WorldStage.Make(typeof(WorldPath).GetNestedType("QuadraticBezier", System.Reflection.BindingFlags.NonPublic), "_b", b, "_c", c, "_d", d);
        }

        [Fact]
        public void WorldPath_PlacesChildrenByDistanceAlongItsCurves()
        {
            TestSupport.Begin();
            var path = new GameObject("Path").AddComponent<WorldPath>();
            path.transform.position = new Vector3(10, 0, 0);
            // Up 3, then right 3: straight segments whose control points are evenly spaced.
            GameScene.Set(path, "_curves", WorldStage.ListOf(typeof(WorldPath).GetNestedType("QuadraticBezier", System.Reflection.BindingFlags.NonPublic),
                Curve(new Vector2(0, 1), new Vector2(0, 2), new Vector2(0, 3)),
                Curve(new Vector2(1, 0), new Vector2(2, 0), new Vector2(3, 0))));
            WorldStage.Call(path, "OnValidate");   // the editor builds the estimate

            // Two straight segments of 3 each give a length of 6.
            Assert.Equal(6f, path.length, 3);
            // At distance 1.5 the first segment is half done: (10, 0) plus (0, 1.5).
            Assert.Equal(new Vector2(10, 1.5f), path.Evaluate(1.5f), new VecEq(0.02f));
            // Distance 4.5 is 3 along the first segment, ending at (10, 3), then 1.5 along the
            // second: (11.5, 3).
            Assert.Equal(new Vector2(11.5f, 3), path.Evaluate(4.5f), new VecEq(0.02f));
            // A distance beyond the length stays at the end of the last curve, (13, 3).
            Assert.Equal(new Vector2(13, 3), path.Evaluate(100f), new VecEq(0.02f));
            Assert.Equal(Vector2.right, path.EvaluateDerivative(5f), new VecEq(0.01f));

            // The child is added under the path; setting its distance places it at once, before
            // any frame runs.
            var child = WorldStage.Node(path.transform, "Node").AddComponent<WorldPathChild>();
            child.distance = 4.5f;
            Assert.Equal(new Vector3(11.5f, 3, 0), child.transform.position, new VecEq(0.02f));

            // With the path moved to the origin, the same 4.5 lands at (1.5, 3) once OnValidate
            // has rebuilt the estimate.
            path.transform.position = Vector3.zero;
            WorldStage.Call(path, "OnValidate");   // a changed path moves its children
            Assert.Equal(new Vector3(1.5f, 3, 0), child.transform.position, new VecEq(0.02f));
        }

        // Core campaign of three worlds, the first `opened` of them beaten; world 1 has a reskinned roost dragon, the others powerup dragons.
        static RoostScroller Roost(string persistent, int opened, string[] localBundles, string[] remoteBundles)
        {
            // Three worlds, with bundles w1 to w3 listed as given.
            WorldStage.Content(persistent, 3, localBundles, remoteBundles);
            // Beating a world's egg level is what opens the next world.
            foreach (var world in Campaign.coreCampaign.worlds.Take(opened)) world.eggLevelInfo.level.levelState.completedDifficulty = Difficulty.Easy;
            WorldStage.Dialogs(new[] { typeof(SimpleDialog), typeof(NativeBlocker) });
            // The roost and dragon code needs a camera and a GameObjectPooler in the scene; the
            // barf coins are taken from that pool.
            new GameObject("Main Camera", typeof(Camera));
            new GameObject("Pooler", typeof(GameObjectPooler));

            // Stands for a powerup dragon; the lookup below makes it reachable under the id
            // "DestroyerDragon".
            var dragon = Engine.CreatePrefab("DestroyerDragon", typeof(Animator), typeof(SpriteRenderer), typeof(LayerSortingHelper), typeof(PowerupDragon));
            GameScene.Set(dragon.GetComponent<PowerupDragon>(), "_anim", dragon.GetComponent<Animator>());
            // The body starts with DefaultWing, both on its renderer and in its default atlas, so
            // a reskin from the world's bundle shows as a different sprite object that has the
            // same name.
            var body = Engine.CreatePrefab("RoostDragonBody", typeof(Animator), typeof(SpriteRenderer), typeof(AnimationReskin), typeof(AnimatorOffset), typeof(LayerSortingHelper), typeof(RoostDragon));
            body.GetComponent<SpriteRenderer>().sprite = DefaultWing;
            GameScene.Set(body.GetComponent<RoostDragon>(), "_anim", body.GetComponent<Animator>(), "_reskin", body.GetComponent<AnimationReskin>(),
                "_faceMarker", WorldStage.Node(body.transform, "FaceMarker").transform, "_defaultAtlasAccessor", WorldStage.Make(typeof(SpriteAtlasAccessor), "_sprites", new List<Sprite> { DefaultWing }));
            // The face prefab needs a BarfMarker child, where a "barf" animation event puts the
            // spawned coins.
            var face = Engine.CreatePrefab("RoostDragonFace", typeof(Animator), typeof(SpriteRenderer), typeof(AnimationReskin), typeof(AnimatorOffset), typeof(AnimEventHandler), typeof(LayerSortingHelper));
            WorldStage.Node(face.transform, "BarfMarker");
            Func<string, GameObject> fx = name => Engine.CreatePrefab(name, typeof(Animator));
            // Main gets the tap sound and the Loading music, plus the lookup ids that the roost
            // code uses to load dragon parts and effects.
            WorldStage.MakeMain(WorldStage.Audio(new[] { "ui_button_tap" }, new[] { "Loading" }), WorldStage.Lookup("DestroyerDragon", dragon,
                "RoostDragonBody", body, "RoostDragonFace", face, "RoostDragon_FX", fx("Fx"), "TakeoffDust", fx("Dust"), "TakeoffRainbow", fx("Rainbow"), "EggHatch_Rainbow", fx("HatchRainbow")));

            // The roost view prefab; part adds its named children with the given components
            // directly under it.
            var prefab = Engine.CreatePrefab("Roost", typeof(SpriteRenderer), typeof(LayerSortingHelper), typeof(RoostView));
            Func<string, Type[], GameObject> part = (name, types) => WorldStage.Node(prefab.transform, name, types);
            // Each tooltip starts hidden and has no repeater elements, only its powerup text.
            Func<string, RoostDragonTooltip> tooltip = name =>
            {
                var t = part(name, new[] { typeof(Animator), typeof(RoostDragonTooltip) });
                t.SetActive(false);
                GameScene.Set(t.GetComponent<RoostDragonTooltip>(), "_repeaterElements", new GameObject[0],
                    "_powerupText", WorldStage.Node(t.transform, "Text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
                return t.GetComponent<RoostDragonTooltip>();
            };
            // The repeater display and its timer start switched off.
            var repeater = part("Repeater", new[] { typeof(RoostRepeaterDisplay) }).GetComponent<RoostRepeaterDisplay>();
            repeater.enabled = false;
            var timer = WorldStage.Node(repeater.transform, "Timer", typeof(Animator));
            timer.SetActive(false);
            GameScene.Set(repeater, "_timerAnim", timer.GetComponent<Animator>());
            GameScene.Set(prefab.GetComponent<RoostView>(), "_dragonContainer", part("Dragon", new Type[0]).transform,
                "_ui", part("UI", new[] { typeof(RectTransform), typeof(Canvas), typeof(LayerSortingHelper) }),
                "_bannerAnim", part("Banner", new[] { typeof(Animator) }).GetComponent<Animator>(),
                "_dragonName", part("Name", new[] { typeof(TextMeshProUGUI) }).GetComponent<TextMeshProUGUI>(),
                "_rewardName", part("Reward", new[] { typeof(TextMeshProUGUI) }).GetComponent<TextMeshProUGUI>(),
                "_repeaterContainer", part("RepeaterBox", new Type[0]), "_repeaterDisplay", repeater,
                "_tooltipR", tooltip("TooltipR"), "_tooltipL", tooltip("TooltipL"),
                "_cloudPathAnim", part("Clouds", new[] { typeof(Animator) }).GetComponent<Animator>(),
                "_newWorldHighlightAnim", part("Highlight", new[] { typeof(Animator) }).GetComponent<Animator>());

            // The scroller's object stays inactive while its fields are set, so the scroller
            // starts only when activated below, with everything wired.
            var go = new GameObject("Roosts");
            go.SetActive(false);
            // The background egg that holds the dragon of the first world not yet reachable.
            var egg = new GameObject("Egg", typeof(Animator), typeof(DragonInEgg));
            GameScene.Set(egg.GetComponent<DragonInEgg>(), "_dragonContainer", WorldStage.Node(egg.transform, "Dragon").transform, "_anim", egg.GetComponent<Animator>());
            var scroller = go.AddComponent<RoostScroller>();
            // Roosts are spaced 3 apart vertically and 2 horizontally; the egg and the roosts sort
            // on layers 1 and 2.
            GameScene.Set(scroller, "_campaignType", CampaignType.Core, "_verticalSpacing", 3f, "_horizontalSpacing", 2f,
                "_bgEggLayer", new SortingLayerSetting { id = 1 }, "_roostLayer", new SortingLayerSetting { id = 2 },
                "_bgContainer", new GameObject("Bg").transform, "_bgEgg", egg, "_bgEggDragon", egg.GetComponent<DragonInEgg>(),
                "_fgContainer", new GameObject("Fg").transform, "_roostPrefab", prefab,
                "_barfPrefab", Engine.CreatePrefab("Barf", typeof(Animator), typeof(LayerSortingHelper)), "_barfRewardPrefab", Engine.CreatePrefab("BarfReward"));
            go.SetActive(true);
            // One frame lets the scroller build its roosts before the test reads them.
            Engine.Frame();
            return scroller;
        }

        /// <summary>
        /// Named "wing" like the sprite in world 1's bundle; the test tells the two apart by
        /// reference only.
        /// </summary>
        static readonly Sprite DefaultWing = new Sprite { name = "wing" };

        [Fact]
        public void RoostScroller_ShowsAccessibleWorlds_TappingAnOpenWorldsDragonTravelsThere()
        {
            string persistent = TestSupport.Begin();
            var all = new[] { "w1", "w2", "w3" };
            // World 1 is beaten, so worlds 1 and 2 get roosts and world 3 waits in the egg.
            var scroller = Roost(persistent, 1, all, all);                         // offline, with the bundles on the device

            Assert.Equal(2, scroller.GetComponentsInChildren<RoostView>().Length);
            // Roost index 0 is world 1 and index 1 is world 2.
            RoostView first = scroller.GetRoost(0), second = scroller.GetRoost(1);
            // The dragon name comes from the world's bundle file, "Dragon w2".
            Assert.Equal("Dragon w2", second.GetComponentsInChildren<TextMeshProUGUI>(true).First(x => x.name == "Name").text);
            Assert.True(second.dragon.isPowerupDragon);
            Assert.True(LayerManager.instance.IsBefore(second.gameObject, first.gameObject));   // later worlds sort below
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<DragonInEgg>().dragon);   // the locked third world's dragon waits in the egg

            // The first world's roost dragon wears its bundle's atlas; its face follows the body and barfs coins from the pool.
            Assert.False(first.dragon.isPowerupDragon);
            // The bundle atlas is applied by the frame after setup; reading the sprite earlier
            // would still give DefaultWing.
            Engine.Frame();
            var wing = first.dragon.body.GetComponent<SpriteRenderer>().sprite;
            Assert.Equal("wing", wing.name);
            Assert.NotSame(DefaultWing, wing);
            Assert.Equal(first.dragon.body.transform.Find("FaceMarker").position, first.dragon.face.transform.position);
            Assert.True(LayerManager.instance.GetIsManaged(first.dragon.face));
            // Sends the animation event by hand; the coin it spawns becomes the first child of the
            // barf marker.
            first.dragon.animEventHandler.ReceiveEvent("barf");
            var barf = first.dragon.barfMarker.GetChild(0).gameObject;
            Assert.True(LayerManager.instance.IsBefore(first.dragon.face, barf));
            // The coin deactivates within 200 frames and is then no longer managed by the
            // LayerManager.
            Assert.True(Engine.RunUntil(() => !barf.activeSelf, 200));
            Assert.False(LayerManager.instance.GetIsManaged(barf));

            // Tapping the next world's dragon starts the flight; a NativeBlocker covers the screen
            // until the dragon has gone.
            second.OnPlayPressed();
            Engine.Frame();
            Assert.True(DialogManager.HasModalDialog<NativeBlocker>());
            Assert.True(Engine.RunUntil(() => !second.dragon.body.activeInHierarchy, 600));
            Assert.False(DialogManager.HasModalDialog<NativeBlocker>());
            // The player's location has moved to world 2.
            Assert.Same(World.firstWorld.nextWorld, PlayerProgress.instance.playerLocation.level.world);
            Assert.True(Main.instance.isLoading);                                     // Main.GoToWorldScreen took over
        }

        [Fact]
        public void RoostView_TapAsksToComeOnline_Restart_OrWait_FromBundleAccess()
        {
            string persistent = TestSupport.Begin();
            var all = new[] { "w1", "w2", "w3" };
            // Two worlds beaten, so world 3 also has a roost; all bundles are on the device and
            // none is offered at first.
            var scroller = Roost(persistent, 2, all, new string[0]);
            RoostView second = scroller.GetRoost(1), last = scroller.GetRoost(2);

            // Only w1 and w2 are on the device, nothing is offered, and the backend is not yet
            // alive.
            WorldStage.Manifests(persistent, new[] { "w1", "w2" }, new string[0], 1, 1);
            Assert.Equal(new[] { "worldNeedsOnline", "okButton" }, Tap(second));          // offline, next world's bundle missing

            TestSupport.Set(Main.instance.backendManager, "_isAlive", true);
            Assert.Equal(new[] { "worldComingSoon", "okButton" }, Tap(second));           // online, but the server has no next world yet

            // All bundles are local at timestamp 1. The remote manifest offers w2 at 2 and bakes
            // its game data at 2.
            WorldStage.Manifests(persistent, all, new[] { "w2" }, 1, 2);
            Assert.Equal(new[] { "worldNeedsRestart", "restartButton", "cancelButton" }, Tap(second));   // newer bundle needs newer game data
            Assert.Equal(new[] { "worldComingSoon", "okButton" }, Tap(last));             // the campaign's last world has no next world yet

            // Only w1 is local. All three are offered at timestamp 2, with remote game data baked
            // at 1 as locally, so tapping just downloads.
            WorldStage.Manifests(persistent, new[] { "w1" }, all, 1, 1);
            Assert.Empty(Tap(second));                                                   // plain downloads: takes off
            Assert.True(DialogManager.HasModalDialog<NativeBlocker>());
            Assert.True(Engine.RunUntil(() => !DialogManager.HasModalDialog<NativeBlocker>(), 600));
        }

        // Taps the roost's dragon; gives the message and options of the dialog it opened, then closes it.
        static string[] Tap(RoostView roost)
        {
            // The frame lets the tap open its dialog, or start the flight when no dialog is
            // needed.
            roost.OnPlayPressed();
            Engine.Frame();
            var dialog = DialogManager.GetModalDialog<SimpleDialog>();
            // No dialog means the tap went straight to travelling.
            if (dialog == null) return new string[0];
            // The texts are localization keys because MakeMain sets each system string's key to
            // its field name. The title is left out, so the message comes first, followed by the
            // button labels in child order.
            var texts = dialog.GetComponentsInChildren<TextMeshProUGUI>().Where(x => x.name != "Title").Select(x => x.text).ToArray();
            // Pressing the last button closes the dialog; two frames let it go before the next
            // tap.
            dialog.GetComponentsInChildren<Button>().Last().onClick.Invoke();
            Engine.Run(2);
            return texts;
        }
    }

    /// <summary>What a scene, a prefab or the content would give the world area's code, made on stand-in objects.</summary>
    internal static class WorldStage
    {
        /// <summary>
        /// Instance members only, public or not; static ones are not found with these flags.
        /// </summary>
        const System.Reflection.BindingFlags Any = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;

        public static GameObject Node(Transform parent, string name, params Type[] components)
        {
            // Transform types such as RectTransform go to the constructor, so the object is
            // created with that transform; all other components are added afterwards.
            var go = new GameObject(name, components.Where(t => typeof(Transform).IsAssignableFrom(t)).ToArray());
            // Parented without keeping its world position, so the child sits at its parent's
            // origin.
            go.transform.SetParent(parent, false);
            foreach (var t in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) go.AddComponent(t);
            return go;
        }

        public static object Make(Type type, params object[] namesAndValues)
        {
            // The true argument lets private parameterless constructors be used; the name and
            // value pairs are then set through GameScene.Set.
            var o = Activator.CreateInstance(type, true);
            GameScene.Set(o, namesAndValues);
            return o;
        }

        public static IList ListOf(Type type, params object[] items)
        {
            // The list is typed as List<type>, so it can be assigned by reflection to a field
            // declared with that element type, including private nested types.
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
            foreach (var item in items) list.Add(item);
            return list;
        }

        public static void Call(object target, string method)
        {
            // Calls a parameterless method, such as a Unity message like OnValidate that is not
            // public.
            target.GetType().GetMethod(method, Any).Invoke(target, null);
        }

        /// <summary>
        /// The two dialog holders, returned so tests can reach the dialogs placed under them.
        /// </summary>
        public class DialogStage { public RectTransform matchWidth, matchHeight; }

        /// <summary>A LayerManager and a DialogManager with its blocker, holders and one prefab per type (modal or not).</summary>
        public static DialogStage Dialogs(Type[] modal, params Type[] nonModal)
        {
            // Modal types are flagged true and the others false, each getting a prefab named after
            // its type.
            return Dialogs(modal.Select(t => (DialogPrefab(t), true)).Concat(nonModal.Select(t => (DialogPrefab(t), false))).ToArray());
        }

        /// <summary>A LayerManager and a DialogManager with its blocker, holders and these dialog prefabs (named as their type).</summary>
        public static DialogStage Dialogs(params (GameObject prefab, bool modal)[] dialogs)
        {
            // Resets the static blocker count, so a count left by an earlier test cannot keep the
            // blocker up.
            TestSupport.Set(typeof(NativeBlocker), "_count", 0);
            new GameObject("Layers", typeof(LayerManager));
            var canvas = new GameObject("DialogCanvas", typeof(RectTransform), typeof(Canvas));
            var stage = new DialogStage
            {
                matchWidth = Node(canvas.transform, "MatchWidth", typeof(RectTransform)).GetComponent<RectTransform>(),
                matchHeight = Node(canvas.transform, "MatchHeight", typeof(RectTransform)).GetComponent<RectTransform>(),
            };
            // The modal blocker overrides sorting and dims the screen with half-transparent black.
            var blocker = Node(canvas.transform, "Blocker", typeof(RectTransform), typeof(Canvas), typeof(Image), typeof(LayerSortingHelper));
            blocker.GetComponent<Canvas>().overrideSorting = true;
            blocker.GetComponent<Image>().color = new Color(0, 0, 0, 0.5f);

            // DialogManager reads its dialogs from entries of this private nested type, matched by
            // name.
            var entryType = typeof(DialogManager).GetNestedType("DialogLookupEntry", System.Reflection.BindingFlags.NonPublic);
            var entries = ListOf(entryType, dialogs.Select(d => Make(entryType, "name", d.prefab.name, "prefab", d.prefab, "isModal", d.modal)).ToArray());

            // Kept inactive until every field is set, then started by activation and one frame.
            var go = new GameObject("Dialogs");
            go.SetActive(false);
            GameScene.Set(go.AddComponent<DialogManager>(), "_dialogTypes", entries, "_dialogSortingLayer", new SortingLayerSetting { id = 0, name = "Default" },
                "_dialogHolderMatchWidth", stage.matchWidth, "_dialogHolderMatchHeight", stage.matchHeight,
                "_modalBlockerCanvas", blocker.GetComponent<Canvas>(), "_modalBlockerImage", blocker.GetComponent<Image>());
            go.SetActive(true);
            Engine.Frame();
            return stage;
        }

        static GameObject DialogPrefab(Type type)
        {
            var prefab = Engine.CreatePrefab(type.Name, typeof(RectTransform), typeof(Canvas), typeof(LayerSortingHelper), type);
            prefab.GetComponent<Canvas>().overrideSorting = true;
            // A SimpleDialog gets an inactive Option button with a Label, which serves as the
            // template for its option buttons, plus Title and Message texts. Tap and the shipped
            // content tests find these texts by name.
            if (type == typeof(SimpleDialog))
            {
                var button = Node(prefab.transform, "Option", typeof(RectTransform), typeof(Button));
                Node(button.transform, "Label", typeof(RectTransform), typeof(TextMeshProUGUI));
                button.SetActive(false);
                GameScene.Set(prefab.GetComponent<SimpleDialog>(), "_buttonTemplate", button,
                    "_title", Node(prefab.transform, "Title", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>(),
                    "_message", Node(prefab.transform, "Message", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            }
            return prefab;
        }

        /// <summary>An AudioManager whose sound triggers have one cue of two clips ("name0", "name1") and whose music loops a clip of its name.</summary>
        public static AudioManager Audio(string[] sounds, string[] music)
        {
            // One mixer and one output group shared by every trigger and snapshot.
            var mixer = new AudioMixer { name = "Mixer" };
            var group = new AudioMixerGroup { name = "Sound", audioMixer = mixer };
            var am = new GameObject("Audio").AddComponent<AudioManager>();
            var soundType = typeof(AudioManager).GetNestedType("SoundTrigger", System.Reflection.BindingFlags.NonPublic);
            var cueType = typeof(AudioManager).GetNestedType("AudioCue", System.Reflection.BindingFlags.NonPublic);
            var musicType = typeof(AudioManager).GetNestedType("MusicTrigger", System.Reflection.BindingFlags.NonPublic);
            GameScene.Set(am, "_audioMixer", mixer, "_soundOutputGroup", group, "_musicSilenceSnapshot", new AudioMixerSnapshot { audioMixer = mixer },
                "_soundTriggers", ListOf(soundType, sounds.Select(s => Make(soundType, "_name", s, "_cues", ListOf(cueType, Make(cueType,
                    "_clips", new List<AudioClip> { Clip(s + "0"), Clip(s + "1") }, "_playbackStyle", AudioManager.AudioCuePlaybackStyle.Provided)))).ToArray()),
                "_musicTriggers", ListOf(musicType, music.Select(m => Make(musicType, "_name", m, "_loop", Clip(m),
                    "_snapshot", new AudioMixerSnapshot { name = m, audioMixer = mixer }, "_outputGroup", group)).ToArray()));
            return am;
        }

        /// <summary>
        /// One second of silent mono audio at 44100 Hz.
        /// </summary>
        static AudioClip Clip(string name) { return AudioClip.Create(name, 44100, 1, 44100, false); }

        public static AssetLookup Lookup(params object[] idsAndAssets)
        {
            var entryType = typeof(AssetLookup).GetNestedType("AssetEntry", System.Reflection.BindingFlags.NonPublic);
            var lookup = ScriptableObject.CreateInstance<AssetLookup>();
            var entries = new List<object>();
            // Arguments come in pairs, an id followed by its asset: ("A", a, "B", b) gives two
            // entries.
            for (int i = 0; i < idsAndAssets.Length; i += 2) entries.Add(Make(entryType, "_lookupID", idsAndAssets[i], "_asset", idsAndAssets[i + 1]));
            GameScene.Set(lookup, "_assetEntries", ListOf(entryType, entries.ToArray()));
            return lookup;
        }

        /// <summary>The Main a scene holds (not enabled, so it starts nothing), with the given audio, assets and system texts (their keys).</summary>
        public static Main MakeMain(AudioManager audio = null, AssetLookup lookup = null)
        {
            var go = new GameObject("Main");
            // Added while inactive, so Main's own startup does not run; only the fields set here
            // are filled.
            go.SetActive(false);
            var main = go.AddComponent<Main>();
            var texts = ScriptableObject.CreateInstance<SystemLocalizationSettings>();
            // Each public LocalizableString gets its field name as key, which is why dialogs show
            // keys such as "okButton".
            foreach (var f in typeof(SystemLocalizationSettings).GetFields().Where(f => f.FieldType == typeof(LocalizableString)))
                f.SetValue(texts, Make(typeof(LocalizableString), "_key", f.Name));
            GameScene.Set(main, "_audioManager", audio, "_assetLookup", lookup, "_backendManager", new BackendManager(),
                "_localizationSettings", Make(typeof(Main.LocalizationSettings), "_systemLocalizationSettings", texts));
            // Registered as the static instance, which is how the world code finds Main.
            TestSupport.Set(typeof(Main), "_instance", main);
            return main;
        }

        /// <summary>
        /// Content files for a core campaign of worldCount worlds (three levels and an egg level each, bundle "wN" holding a
        /// powerup dragon but the first), empty special and weekly campaigns, fresh progress; the named bundles are on the device / offered.
        /// </summary>
        public static void Content(string persistent, int worldCount, string[] localBundles, string[] remoteBundles)
        {
            // Clears the singletons and caches, so the campaign, worlds and progress are read
            // again from the files written below.
            TestSupport.FreshProcess();

            var files = new Dictionary<string, string>
            {
                { "campaigns/core.json", "{\"_name\":\"Core\",\"_worldIdentifiers\":[" + string.Join(",", Enumerable.Range(1, worldCount).Select(i => "\"w" + i + "\"")) + "]}" },
                { "campaigns/special.json", "{\"_worldIdentifiers\":[]}" },
                { "campaigns/weekly.json", "{\"_worldIdentifiers\":[]}" },
            };
            for (int w = 1; w <= worldCount; w++)
            {
                // World wN lists levels wNl1 to wNl3 and bundle wN. Its egg level is wNegg,
                // needing 9 stars, and its repeater tooltip text is overridden with "Tip".
                files["worlds/w" + w + ".json"] = "{\"_levelIdentifiers\":[\"w" + w + "l1\",\"w" + w + "l2\",\"w" + w + "l3\"],\"_bundleName\":\"w" + w + "\","
                    + "\"_eggLevelInfo\":{\"_starsRequired\":9,\"_levelIdentifier\":\"w" + w + "egg\"},\"_repeaterSetting\":{\"_overrideTooltipText\":\"Tip\"}}";
                // Level files are empty objects, so every level takes its default settings.
                foreach (var l in new[] { "l1", "l2", "l3", "egg" }) files["levels/w" + w + l + ".json"] = "{}";
                string bundle = Path.Combine(persistent, "bundles", "w" + w);
                Directory.CreateDirectory(bundle);
                // Only world 1's bundle has a roost dragon atlas, holding the sprite "wing"; the
                // other worlds name a powerup dragon instead.
                File.WriteAllText(Path.Combine(bundle, "worldbundle.json"), "{\"$type\":\"WorldBundle\",\"_roostDragonName\":\"Dragon w" + w + "\","
                    + (w == 1 ? "\"_roostDragonAtlas\":{\"_sprites\":[\"wing\"]}}" : "\"_powerupDragon\":11}"));
                File.WriteAllText(Path.Combine(bundle, "wing.json"), "{\"$type\":\"UnityEngine.Sprite\"}");
            }
            foreach (var f in files)
            {
                // Game data goes under persistent/data, the path the local manifest below points
                // at.
                string path = Path.Combine(persistent, "data", f.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, f.Value);
            }
            // Both manifests start at timestamp 1; progress is initialized only after the files
            // and manifests exist.
            Manifests(persistent, localBundles, remoteBundles, 1, 1);
            PlayerProgress.instance.Initialize();
        }

        /// <summary>Local manifest: the game data and the named bundles at timestamp localTimestamp; remote: the named bundles at 1.</summary>
        public static void Manifests(string persistent, string[] localBundles, string[] remoteBundles, int localTimestamp, int remoteBakedTimestamp)
        {
            string data = Path.Combine(persistent, "data");
            // Every JSON file under data is listed as raw game data, its relative path written
            // with forward slashes, for example "worlds/w1.json".
            var raw = Directory.GetFiles(data, "*.json", SearchOption.AllDirectories).Select(p => new ContentManifest.RawGameDataInfo
            {
                relativePath = Path.GetRelativePath(data, p).Replace('\\', '/'), path = p, timestamp = 1
            });
            // The local manifest's baked data is at timestamp 1; its bundles use localTimestamp
            // and point into persistent/bundles.
            ContentManager.instance.WriteContentManifest(ContentManifestType.Local, new ContentManifest(
                new ContentManifest.BakedGameDataInfo { path = data, timestamp = 1 },
                localBundles.Select(b => new ContentManifest.BundleInfo { bundleName = b, path = Path.Combine(persistent, "bundles", b), timestamp = localTimestamp }), raw));
            // The remote manifest bakes its data at remoteBakedTimestamp and offers each named
            // bundle at timestamp 2 under "bundles/".
            ContentManager.instance.WriteContentManifest(ContentManifestType.Remote, new ContentManifest(
                new ContentManifest.BakedGameDataInfo { path = "baked", timestamp = remoteBakedTimestamp },
                remoteBundles.Select(b => new ContentManifest.BundleInfo { bundleName = b, path = "bundles/" + b, timestamp = 2 })));
        }
    }
}
