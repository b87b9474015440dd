// Stand-in for the Unity engine (UnityEngine): coroutines and what they yield. A coroutine is a stack of IEnumerators
// (a yielded IEnumerator runs nested at once); null waits a frame, WaitForSeconds scaled time, WaitForEndOfFrame the end
// of the frame, a Coroutine its end, an AsyncOperation its isDone; a CustomYieldInstruction (WaitUntil, WaitWhile,
// WaitForSecondsRealtime) is asked each frame. The Engine frame loop resumes them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double _end = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (_end < 0) _end = Time._unscaledTime + waitTime;
                if (Time._unscaledTime < _end) return true;
                _end = -1;
                return false;
            }
        }
    }

    // Work that finishes later (scene loads, web requests). Subclasses override isDone/progress or set them.
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; set; }

        public virtual float progress { get; set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        enum Wait { Frame, Seconds, EndOfFrame, Coroutine, Async }

        internal readonly MonoBehaviour owner;
        internal bool done;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        readonly List<Coroutine> _waiters = new List<Coroutine>();
        Wait _wait;
        int _frame;
        double _until;
        Coroutine _waitOn;
        AsyncOperation _op;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            _stack.Push(routine);
        }

        internal void Stop() { done = true; }

        internal bool Ready(bool endOfFrame)
        {
            if (done || Time._frameCount < _frame) return false;
            switch (_wait)
            {
                case Wait.Frame: return !endOfFrame;
                case Wait.Seconds: return !endOfFrame && Time._time >= _until - 1e-6;
                case Wait.EndOfFrame: return endOfFrame;
                case Wait.Async: return !endOfFrame && _op.isDone;
                default: return false;
            }
        }

        // Runs the coroutine until it waits again or ends.
        internal void Step()
        {
            while (!done)
            {
                var top = _stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(); return; }
                if (done) return;
                if (!more)
                {
                    _stack.Pop();
                    if (_stack.Count == 0) { Finish(); return; }
                    continue;
                }
                var y = top.Current;
                _frame = Engine.NextFrame;
                if (y is WaitForSeconds) { _wait = Wait.Seconds; _until = Time._time + ((WaitForSeconds)y).m_Seconds; }
                else if (y is WaitForEndOfFrame) { _wait = Wait.EndOfFrame; _frame = Engine.EndOfFrameFrame; }
                else if (y is AsyncOperation) { _wait = Wait.Async; _op = (AsyncOperation)y; }
                else if (y is Coroutine)
                {
                    var other = (Coroutine)y;
                    if (other.done) continue;
                    _wait = Wait.Coroutine;
                    _waitOn = other;
                    other._waiters.Add(this);
                }
                else if (y is IEnumerator) { _stack.Push((IEnumerator)y); continue; }
                else _wait = Wait.Frame;
                return;
            }
        }

        // A coroutine that waits on this one goes on at once when it ends (not when it is stopped).
        void Finish()
        {
            done = true;
            foreach (var w in _waiters)
                if (!w.done && w._wait == Wait.Coroutine && w._waitOn == this) { w._waitOn = null; w.Step(); }
            _waiters.Clear();
        }
    }
}
