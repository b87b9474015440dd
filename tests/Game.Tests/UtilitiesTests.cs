using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using RSG;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class UtilitiesTests
    {
        // Promises, as Main's launch uses them: LoadProgressAndDownloadData's own Catch (which handles only a bad save)
        // passes a download failure on, so StartGameOnline's later Catch can fall back to offline play.
        [Fact]
        public void Promise_MainDownloadFailurePassesInnerCatchToLaterCatch()
        {
            TestSupport.Begin();
            TestSupport.FreshProcess();
            ServicesScene.WithServer(server =>
            {
                var main = ServicesScene.NewMain(BackendTestBase.Settings(server.Url, "secret"));
                new GameObject("MentorManager").AddComponent<MentorManager>();
                ContentManager.instance.WriteContentManifest(ContentManifestType.Local, new ContentManifest());
                ContentManager.instance.WriteContentManifest(ContentManifestType.Remote,   // newer baked data the server lacks
                    new ContentManifest(new ContentManifest.BakedGameDataInfo { path = "bakedGameData.txt", timestamp = 5 }));

                Exception caught = null;
                bool resolved = false;
                ((IPromise)ServicesScene.Call(main, "LoadProgressAndDownloadData"))
                    .Then(() => resolved = true)
                    .Catch(e => caught = e);
                Assert.True(Engine.RunUntil(() => caught != null || resolved, 1200));
                Assert.IsType<DownloadException>(caught);
                Assert.False(resolved);
            });
        }

        // Queue that "downloads" by copying a local file.
        class CopyingQueue : ContentDownloadQueue
        {
            protected override void DownloadFile(string remotePath, string downloadPath, string contentId, Action onComplete, Action<string> onError, Action<float> onProgress)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(downloadPath));
                File.Copy(remotePath, downloadPath);
                onComplete();
            }
        }

        static UnbakedGameData.BakedFileEntry Baked(string path, string text)
        {
            return new UnbakedGameData.BakedFileEntry { path = path, contentB64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(text)) };
        }

        // Bake/unbake and the Task helper under the content download: baked game data is unbaked into the raw files
        // the game reads; a corrupt download reports an error and leaves the manifest as it was.
        [Fact]
        public void BakedGameData_DownloadUnbakesIntoRawFiles_CorruptDataReportsError()
        {
            string root = TestSupport.Begin();
            string bakedPath = Path.Combine(root, "baked.txt");
            File.WriteAllText(bakedPath, UnbakedGameData.Bake(new UnbakedGameData
            {
                bakedFiles = new List<UnbakedGameData.BakedFileEntry> { Baked("levels/a.json", "{\"rows\":7}"), Baked("settings/economy.json", "{}") }
            }));
            var local = new ContentManifest();
            var remote = new ContentManifest(new ContentManifest.BakedGameDataInfo { path = bakedPath, timestamp = 7 });
            bool done = false;
            string error = null;
            new MockContentManager().Test_Download(true, new string[0], () => done = true, e => error = e, p => { }, new CopyingQueue(), local, remote);
            Assert.False(done);   // the queue's Task starts on the next frame
            Assert.True(Engine.RunUntil(() => done || error != null, 100));
            Assert.Null(error);
            Assert.Equal(7, local.bakedGameData.timestamp);
            Assert.Equal(new[] { "levels/a.json", "settings/economy.json" }, local.rawGameData.Select(r => r.relativePath));
            Assert.Equal("{\"rows\":7}", File.ReadAllText(local.rawGameData.First().path));

            File.WriteAllText(bakedPath, "not baked data");
            remote.SetBakedGameData(bakedPath, 8);
            new MockContentManager().Test_Download(true, new string[0], () => done = true, e => error = e, p => { }, new CopyingQueue(), local, remote);
            Assert.True(Engine.RunUntil(() => error != null, 100));
            Assert.Equal(7, local.bakedGameData.timestamp);
            Assert.Equal(2, local.rawGameData.Count());
        }

        // The world map's path: equal steps of distance give equally spaced points, however unevenly the curve's
        // own parameter runs (here a parabola, fast at one end and slow at the other).
        [Fact]
        public void UniformCurveEstimation_EqualDistancesOnACurveOfUnevenSpeed()
        {
            TestSupport.Begin();
            Func<double, Vector2> curve = t => new Vector2((float)(2 * t), (float)(2 * t * t));
            Func<double, Vector2> speed = t => new Vector2(2f, (float)(4 * t));
            var estimation = new UniformCurveEstimation(curve, speed, 0, 1, 0.25, 5E-4, 10);

            double exact = (2 * Math.Sqrt(5) + Math.Log(2 + Math.Sqrt(5))) / 2;   // ∫ sqrt(4 + 16t²) dt over [0,1]
            Assert.Equal(exact, estimation.length, 1e-3);
            Assert.Equal(new Vector2(2, 2), estimation.Evaluate(estimation.length), new VecEq(0.01f));
            var points = Enumerable.Range(0, 11).Select(i => estimation.Evaluate(estimation.length * i / 10)).ToList();
            for (int i = 1; i < points.Count; i++)
                Assert.Equal(estimation.length / 10, (points[i] - points[i - 1]).magnitude, 0.005);
            Assert.Equal(new Vector2(1, 2).normalized, estimation.EvaluateDerivative(estimation.length * 0.999), new VecEq(0.05f));
        }

        static IList NewList(Type owner, string field, params Action<object>[] setups)
        {
            var list = (IList)Activator.CreateInstance(owner.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).FieldType);
            foreach (var setup in setups)
            {
                var item = Activator.CreateInstance(list.GetType().GetGenericArguments()[0], true);
                setup(item);
                list.Add(item);
            }
            return list;
        }

        // The trails of combos and objectives: the element flies along a curve bowed sideways by width x distance,
        // lands on the end, then the effect reports and removes itself.
        [Fact]
        public void DynamicEffectCurve_CarriesElementAlongBowedPathToEndThenDestroysItself()
        {
            TestSupport.Begin();
            var go = new GameObject("Trail");
            go.SetActive(false);
            var effect = go.AddComponent<DynamicEffectCurve>();
            var element = new GameObject("Spark");
            element.transform.SetParent(go.transform, false);
            TestSupport.Set(effect, "_elements", NewList(typeof(DynamicEffectCurve), "_elements", e => TestSupport.Set(e, "element", element)));
            TestSupport.Set(effect, "_curveSettings", NewList(typeof(DynamicEffectCurve), "_curveSettings", c =>
            {
                TestSupport.Set(c, "minRangeAngle", -1f);
                TestSupport.Set(c, "curve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0)));
                TestSupport.Set(c, "timingCurve", AnimationCurve.Linear(0, 0, 1, 1));
                TestSupport.Set(c, "scaleDuration", false);
            }));
            go.SetActive(true);
            Engine.Frame();
            Assert.False(element.activeSelf);

            bool completed = false, collected = false;
            Vector3 landed = Vector3.zero;
            effect.Play(new Vector3(0, 0, 0), new Vector3(4, 0, 0), () => { completed = true; landed = element.transform.position; }, () => collected = true);
            Assert.Equal(new Vector3(2, 2, 0), effect.Evaluate(0.5f), new VecEq(0.01f));   // left of the line, 0.5 x 4 out

            Assert.True(Engine.RunUntil(() => completed, 120));
            Assert.Equal(new Vector3(4, 0, 0), landed, new VecEq(0.01f));
            Assert.True(collected);
            Assert.True(effect == null);
        }

        // The board's refill deck: a draw limited to a range of values never leaves it, and skips values of weight 0.
        // The initial-drop deck (no replacement) deals each value exactly as often as its weight, then refills.
        [Fact]
        public void Decks_RangeDrawsStayInRange_NoReplacementDealsWeightsThenRefills()
        {
            TestSupport.Begin();
            var table = ScriptableObject.CreateInstance<ItemDropWeightTable>();
            JsonUtility.FromJsonOverwrite("{\"_weightsPerItem\":[5,3,0,2]}", table);
            var deck = new ItemDropDeck(table);
            var low = Enumerable.Range(0, 200).Select(i => deck.GetItem(0, 1).value).Distinct().OrderBy(v => v);
            var high = Enumerable.Range(0, 200).Select(i => deck.GetItem(1, 3).value).Distinct().OrderBy(v => v);
            var all = Enumerable.Range(0, 200).Select(i => deck.GetItem().value).Distinct().OrderBy(v => v);
            Assert.Equal(new[] { 0, 1 }, low);
            Assert.Equal(new[] { 1, 3 }, high);
            Assert.Equal(new[] { 0, 1, 3 }, all);

            var initial = new WeightedDeckNoReplacement<ItemDrop>();
            initial.AddItem(new ItemDrop { value = 1, weight = 2 });
            initial.AddItem(new ItemDrop { value = 2, weight = 1 });
            for (int round = 0; round < 2; round++)
            {
                Assert.Equal(3, initial.totalWeights);
                Assert.Equal(new[] { 1, 1, 2 }, Enumerable.Range(0, 3).Select(i => initial.GetItem().value).OrderBy(v => v));
            }
            Assert.Equal(new[] { 2, 1 }, initial.entrySettings.Select(e => e.weight));
        }
    }
}
