using System;

namespace Dravetor.Patterns.Promises
{
    /// <summary>
    /// A value that comes later (an asset loaded now or over a few frames): who waits registers what to do with the
    /// value (Done, Then) or with the failure (Catch). A callback registered after the promise is settled runs at once.
    /// </summary>
    public interface IPromise<T>
    {
        IPromise<T> Done(Action<T> onResolved);

        IPromise<T> Then(Action<T> onResolved);

        IPromise<T> Catch(Action<Exception> onRejected);
    }
}
