// Stand-in for RSG C-Sharp-Promise (v1 behaviour): IPromise, Promise and Promise<T> for the interfaces in src/RSG/PromiseTypes.cs.
// Compiled with Game.csproj (C# 7.3), since it implements src's interfaces. Handlers run at once when the promise is settled;
// Catch (and a Then's onRejected) runs its handler and passes the rejection on; a handler that throws rejects the next promise.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RSG
{
    public interface IPromise
    {
        void Done(Action onResolved, Action<Exception> onRejected);
        IPromise Catch(Action<Exception> onRejected);
        IPromise Then(Func<IPromise> onResolved);
        IPromise Then(Action onResolved);
    }

    public class Promise : IPromise, IPendingPromise, IPromiseInfo
    {
        private static int _nextId;
        private readonly List<Action> _waiting = new List<Action>();
        private Exception _rejection;

        public int Id { get; private set; }
        public string Name { get; private set; }
        public PromiseState CurState { get; private set; }

        public Promise() { Id = NextId(); }

        public Promise(Action<Action, Action<Exception>> resolver) : this()
        {
            try { resolver(Resolve, Reject); }
            catch (Exception ex) { if (CurState == PromiseState.Pending) Reject(ex); }
        }

        internal static int NextId() { return ++_nextId; }

        /// <summary>
        /// Unhandled rejections, including exceptions thrown inside a Done handler, are logged here
        /// through Unity's Debug.LogException, while RSG raises its static
        /// Promise.UnhandledException event.
        /// </summary>
        internal static void ReportUnhandled(Exception ex) { UnityEngine.Debug.LogException(ex); }

        internal static IPromise Resolved() { var p = new Promise(); p.Resolve(); return p; }

        internal static IPromise Rejected(Exception ex) { var p = new Promise(); p.Reject(ex); return p; }

        public void Resolve() { Settle(PromiseState.Resolved, null); }

        public void Reject(Exception ex) { Settle(PromiseState.Rejected, ex); }

        private void Settle(PromiseState state, Exception ex)
        {
            if (CurState != PromiseState.Pending)
                throw new InvalidOperationException("Promise " + Id + " is already " + CurState + ".");
            _rejection = ex;
            CurState = state;
            var waiting = _waiting.ToArray();
            _waiting.Clear();
            foreach (var run in waiting) run();
        }

        // Runs one of the two once this promise settles (at once if it has).
        private void OnSettled(Action onResolved, Action<Exception> onRejected)
        {
            Action run = () => { if (CurState == PromiseState.Resolved) onResolved(); else onRejected(_rejection); };
            if (CurState == PromiseState.Pending) _waiting.Add(run); else run();
        }

        // The next promise takes on the outcome of the handler that runs: the promise it returns, or what it throws.
        private IPromise Chain(Func<IPromise> onResolved, Func<Exception, IPromise> onRejected)
        {
            var next = new Promise();
            OnSettled(() => Follow(onResolved, next), ex => Follow(() => onRejected(ex), next));
            return next;
        }

        internal static void Follow(Func<IPromise> handler, Promise next)
        {
            IPromise result;
            try { result = handler(); }
            catch (Exception ex) { next.Reject(ex); return; }
            result.Done(next.Resolve, next.Reject);
        }

        // The handler runs, then the rejection goes on.
        private static Func<Exception, T> PassOn<T>(Action<Exception> onRejected, Func<Exception, T> rejected)
        {
            return ex => { if (onRejected != null) onRejected(ex); return rejected(ex); };
        }

        public void Done(Action onResolved, Action<Exception> onRejected)
        {
            OnSettled(() => Guard(onResolved), ex => Guard(() => { if (onRejected != null) onRejected(ex); else ReportUnhandled(ex); }));
        }

        internal static void Guard(Action handler)
        {
            try { if (handler != null) handler(); }
            catch (Exception ex) { ReportUnhandled(ex); }
        }

        public IPromise Catch(Action<Exception> onRejected) { return Chain(Resolved, PassOn(onRejected, Rejected)); }

        public IPromise Then(Func<IPromise> onResolved) { return Chain(onResolved, Rejected); }

        public IPromise Then(Action onResolved) { return Chain(() => { if (onResolved != null) onResolved(); return Resolved(); }, Rejected); }

        /// <summary>Resolves once every promise has resolved; rejects with the first rejection.</summary>
        public static IPromise All(IEnumerable<IPromise> promises)
        {
            var all = promises.ToArray();
            var result = new Promise();
            int left = all.Length;
            if (left == 0) result.Resolve();
            foreach (var p in all)
            {
                p.Done(() => { if (--left == 0 && result.CurState == PromiseState.Pending) result.Resolve(); },
                    ex => { if (result.CurState == PromiseState.Pending) result.Reject(ex); });
            }
            return result;
        }

        /// <summary>Settles as the first of the promises to settle.</summary>
        internal static IPromise Race(IEnumerable<IPromise> promises)
        {
            var all = promises.ToArray();
            var result = new Promise();
            // With no promises, this stub rejects the returned promise with an
            // InvalidOperationException, while RSG's Race throws that exception to the caller.
            if (all.Length == 0) result.Reject(new InvalidOperationException("Race needs at least one promise."));
            foreach (var p in all)
            {
                p.Done(() => { if (result.CurState == PromiseState.Pending) result.Resolve(); },
                    ex => { if (result.CurState == PromiseState.Pending) result.Reject(ex); });
            }
            return result;
        }
    }

    public class Promise<PromisedT> : IPromise<PromisedT>, IPendingPromise<PromisedT>, IPromiseInfo
    {
        private readonly List<Action> _waiting = new List<Action>();
        private PromisedT _value;
        private Exception _rejection;

        public int Id { get; private set; }
        public string Name { get; private set; }
        public PromiseState CurState { get; private set; }

        public Promise() { Id = Promise.NextId(); }

        internal static IPromise<PromisedT> Resolved(PromisedT value) { var p = new Promise<PromisedT>(); p.Resolve(value); return p; }

        internal static IPromise<PromisedT> Rejected(Exception ex) { var p = new Promise<PromisedT>(); p.Reject(ex); return p; }

        public void Resolve(PromisedT value) { Settle(PromiseState.Resolved, value, null); }

        public void Reject(Exception ex) { Settle(PromiseState.Rejected, default(PromisedT), ex); }

        private void Settle(PromiseState state, PromisedT value, Exception ex)
        {
            if (CurState != PromiseState.Pending)
                throw new InvalidOperationException("Promise " + Id + " is already " + CurState + ".");
            _value = value;
            _rejection = ex;
            CurState = state;
            var waiting = _waiting.ToArray();
            _waiting.Clear();
            foreach (var run in waiting) run();
        }

        private void OnSettled(Action<PromisedT> onResolved, Action<Exception> onRejected)
        {
            Action run = () => { if (CurState == PromiseState.Resolved) onResolved(_value); else onRejected(_rejection); };
            if (CurState == PromiseState.Pending) _waiting.Add(run); else run();
        }

        private IPromise<ConvertedT> Chain<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved, Func<Exception, IPromise<ConvertedT>> onRejected)
        {
            var next = new Promise<ConvertedT>();
            OnSettled(v => Promise<ConvertedT>.Follow(() => onResolved(v), next), ex => Promise<ConvertedT>.Follow(() => onRejected(ex), next));
            return next;
        }

        private IPromise Chain(Func<PromisedT, IPromise> onResolved, Func<Exception, IPromise> onRejected)
        {
            var next = new Promise();
            OnSettled(v => Promise.Follow(() => onResolved(v), next), ex => Promise.Follow(() => onRejected(ex), next));
            return next;
        }

        internal static void Follow(Func<IPromise<PromisedT>> handler, Promise<PromisedT> next)
        {
            IPromise<PromisedT> result;
            try { result = handler(); }
            catch (Exception ex) { next.Reject(ex); return; }
            result.Done(next.Resolve, next.Reject);
        }

        private static Func<Exception, T> PassOn<T>(Action<Exception> onRejected, Func<Exception, T> rejected)
        {
            return ex => { if (onRejected != null) onRejected(ex); return rejected(ex); };
        }

        public IPromise<PromisedT> WithName(string name) { Name = name; return this; }

        public void Done(Action<PromisedT> onResolved, Action<Exception> onRejected)
        {
            OnSettled(v => Promise.Guard(() => { if (onResolved != null) onResolved(v); }),
                ex => Promise.Guard(() => { if (onRejected != null) onRejected(ex); else Promise.ReportUnhandled(ex); }));
        }

        public void Done(Action<PromisedT> onResolved) { Done(onResolved, null); }

        public void Done() { Done(null, null); }

        public IPromise<PromisedT> Catch(Action<Exception> onRejected) { return Chain(Resolved, PassOn(onRejected, Rejected)); }

        public IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved) { return Then(onResolved, null); }

        public IPromise Then(Func<PromisedT, IPromise> onResolved) { return Then(onResolved, null); }

        public IPromise<PromisedT> Then(Action<PromisedT> onResolved) { return Then(onResolved, null); }

        public IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved, Action<Exception> onRejected)
        {
            return Chain(onResolved, PassOn(onRejected, Promise<ConvertedT>.Rejected));
        }

        public IPromise Then(Func<PromisedT, IPromise> onResolved, Action<Exception> onRejected)
        {
            return Chain(onResolved, PassOn(onRejected, Promise.Rejected));
        }

        public IPromise<PromisedT> Then(Action<PromisedT> onResolved, Action<Exception> onRejected)
        {
            return Chain(v => { if (onResolved != null) onResolved(v); return Resolved(v); }, PassOn(onRejected, Rejected));
        }

        public IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, ConvertedT> transform)
        {
            return Chain(v => Promise<ConvertedT>.Resolved(transform(v)), Promise<ConvertedT>.Rejected);
        }

        [Obsolete("Use Then instead")]
        public IPromise<ConvertedT> Transform<ConvertedT>(Func<PromisedT, ConvertedT> transform) { return Then(transform); }

        public IPromise<IEnumerable<ConvertedT>> ThenAll<ConvertedT>(Func<PromisedT, IEnumerable<IPromise<ConvertedT>>> chain)
        {
            return Chain(v => Promise<ConvertedT>.All(chain(v)), Promise<IEnumerable<ConvertedT>>.Rejected);
        }

        public IPromise ThenAll(Func<PromisedT, IEnumerable<IPromise>> chain) { return Chain(v => Promise.All(chain(v)), Promise.Rejected); }

        public IPromise<ConvertedT> ThenRace<ConvertedT>(Func<PromisedT, IEnumerable<IPromise<ConvertedT>>> chain)
        {
            return Chain(v => Promise<ConvertedT>.Race(chain(v)), Promise<ConvertedT>.Rejected);
        }

        public IPromise ThenRace(Func<PromisedT, IEnumerable<IPromise>> chain) { return Chain(v => Promise.Race(chain(v)), Promise.Rejected); }

        /// <summary>Resolves with every value, in order, once all have resolved; rejects with the first rejection.</summary>
        internal static IPromise<IEnumerable<PromisedT>> All(IEnumerable<IPromise<PromisedT>> promises)
        {
            var all = promises.ToArray();
            var values = new PromisedT[all.Length];
            var result = new Promise<IEnumerable<PromisedT>>();
            int left = all.Length;
            if (left == 0) result.Resolve(values);
            for (int i = 0; i < all.Length; i++)
            {
                int index = i;
                all[i].Done(v => { values[index] = v; if (--left == 0 && result.CurState == PromiseState.Pending) result.Resolve(values); },
                    ex => { if (result.CurState == PromiseState.Pending) result.Reject(ex); });
            }
            return result;
        }

        internal static IPromise<PromisedT> Race(IEnumerable<IPromise<PromisedT>> promises)
        {
            var all = promises.ToArray();
            var result = new Promise<PromisedT>();
            // As in the non-generic Race, an empty input rejects the returned promise, while RSG
            // throws an InvalidOperationException from the call.
            if (all.Length == 0) result.Reject(new InvalidOperationException("Race needs at least one promise."));
            foreach (var p in all)
            {
                p.Done(v => { if (result.CurState == PromiseState.Pending) result.Resolve(v); },
                    ex => { if (result.CurState == PromiseState.Pending) result.Reject(ex); });
            }
            return result;
        }
    }
}
