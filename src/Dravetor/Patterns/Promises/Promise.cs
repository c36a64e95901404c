/*
 * Holds a one-shot outcome: the state moves from Pending to Resolved or Rejected once, and the
 * handler lists are filled only while Pending, since callbacks added later run at once or are
 * dropped.
 */
using System;
using System.Collections.Generic;
using log4net;

namespace Dravetor.Patterns.Promises
{
    /// <summary>
    /// The loader's side of an IPromise: settled once, by Resolve with the value or Reject with the failure; the
    /// callbacks waiting for that outcome then run in the order they were registered. A rejection nobody catches
    /// is logged.
    /// </summary>
    public class Promise<T> : IPromise<T>
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(Promise<T>));

        private enum State
        {
            Pending,
            Resolved,
            Rejected
        }

        private State state = State.Pending;
        private T value;
        private Exception error;
        private readonly List<Action<T>> resolveHandlers = new List<Action<T>>();
        private readonly List<Action<Exception>> rejectHandlers = new List<Action<Exception>>();

        public void Resolve(T value)
        {
            // Settling twice throws, so a value or error that callers have already read never
            // changes under them.
            if (state != State.Pending)
            {
                throw new InvalidOperationException("Promise already settled: cannot resolve it");
            }
            this.value = value;
            state = State.Resolved;

            // Handlers are copied, then both lists are cleared: the opposite outcome's handlers
            // can no longer run, so they are released.
            var handlers = resolveHandlers.ToArray();
            resolveHandlers.Clear();
            rejectHandlers.Clear();
            foreach (var handler in handlers)
            {
                handler(value);
            }
        }

        public void Reject(Exception error)
        {
            if (state != State.Pending)
            {
                throw new InvalidOperationException("Promise already settled: cannot reject it");
            }
            // A null error is replaced, so Catch handlers never receive null.
            this.error = error ?? new Exception("Promise rejected");
            state = State.Rejected;

            var handlers = rejectHandlers.ToArray();
            resolveHandlers.Clear();
            rejectHandlers.Clear();
            // The warning depends only on handlers registered before this call; a Catch added
            // afterwards still runs at once with the error.
            if (handlers.Length == 0)
            {
                logger.Warn("Unhandled promise rejection: " + this.error.Message);
            }
            foreach (var handler in handlers)
            {
                handler(this.error);
            }
        }

        public IPromise<T> Done(Action<T> onResolved)
        {
            return Then(onResolved);
        }

        public IPromise<T> Then(Action<T> onResolved)
        {
            // A null callback is ignored and the same promise is returned, so a chain of calls
            // goes on.
            if (onResolved == null)
            {
                return this;
            }
            // On a rejected promise a resolve handler neither runs nor is kept.
            if (state == State.Resolved)
            {
                onResolved(value);
            }
            else if (state == State.Pending)
            {
                resolveHandlers.Add(onResolved);
            }
            return this;
        }

        public IPromise<T> Catch(Action<Exception> onRejected)
        {
            if (onRejected == null)
            {
                return this;
            }
            // On a resolved promise a reject handler likewise neither runs nor is kept.
            if (state == State.Rejected)
            {
                onRejected(error);
            }
            else if (state == State.Pending)
            {
                rejectHandlers.Add(onRejected);
            }
            return this;
        }
    }
}
