/*
 * Declares the promise contracts. A pending promise is resolved directly or rejected through
 * IRejectable. A generic IPromise chains handlers that map values, run further promises, or wait
 * for all or the first of several. RejectHandler pairs a rejection callback with an IRejectable,
 * and TimeData carries the elapsed and delta time that the timer's predicates receive.
 */
using System;
using System.Collections.Generic;

namespace RSG
{
    public interface IPendingPromise : IRejectable
    {
        void Resolve();
    }

    public interface IPendingPromise<PromisedT> : IRejectable
    {
        void Resolve(PromisedT value);
    }

    public interface IPromiseInfo
    {
        int Id { get; }
        string Name { get; }
    }

    public interface IPromiseTimer
    {
        IPromise WaitFor(float seconds);
        IPromise WaitUntil(Func<TimeData, bool> predicate);
        IPromise WaitWhile(Func<TimeData, bool> predicate);
        void Update(float deltaTime);
    }

    public interface IPromise<PromisedT>
    {
        IPromise<PromisedT> WithName(string name);
        void Done(Action<PromisedT> onResolved, Action<Exception> onRejected);
        void Done(Action<PromisedT> onResolved);
        void Done();
        IPromise<PromisedT> Catch(Action<Exception> onRejected);
        /// <summary>
        /// The Then overloads differ by handler: a Func returning a promise chains that promise, an
        /// Action returns a promise of the same type, and a Func&lt;PromisedT, ConvertedT&gt; maps
        /// the value.
        /// </summary>
        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved);
        IPromise Then(Func<PromisedT, IPromise> onResolved);
        IPromise<PromisedT> Then(Action<PromisedT> onResolved);
        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved, Action<Exception> onRejected);
        IPromise Then(Func<PromisedT, IPromise> onResolved, Action<Exception> onRejected);
        IPromise<PromisedT> Then(Action<PromisedT> onResolved, Action<Exception> onRejected);
        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, ConvertedT> transform);
        [Obsolete("Use Then instead")]
        IPromise<ConvertedT> Transform<ConvertedT>(Func<PromisedT, ConvertedT> transform);
        IPromise<IEnumerable<ConvertedT>> ThenAll<ConvertedT>(Func<PromisedT, IEnumerable<IPromise<ConvertedT>>> chain);
        IPromise ThenAll(Func<PromisedT, IEnumerable<IPromise>> chain);
        IPromise<ConvertedT> ThenRace<ConvertedT>(Func<PromisedT, IEnumerable<IPromise<ConvertedT>>> chain);
        IPromise ThenRace(Func<PromisedT, IEnumerable<IPromise>> chain);
    }

    public interface IRejectable
    {
        void Reject(Exception ex);
    }

    /// <summary>
    /// Pending is 0, so a default PromiseState is Pending. DeferredState orders Resolved and
    /// Rejected the other way round.
    /// </summary>
    public enum PromiseState
    {
        Pending = 0,
        Rejected = 1,
        Resolved = 2,
    }

    public struct RejectHandler
    {
        public Action<Exception> callback;
        public IRejectable rejectable;
    }

    public struct TimeData
    {
        public float elapsedTime;
        public float deltaTime;
    }
}
