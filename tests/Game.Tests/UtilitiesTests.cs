using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class UtilitiesTests
    {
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
