using System;

namespace Fences
{
    /// <summary>
    /// One call of the update web service, with its retries.
    /// </summary>
    public interface IWSinvoker
    {
        event EventHandler InvokeCompleted;
        event EventHandler SessionExpired;

        void Invoke();
    }

    public interface IWSinvoker<T> : IWSinvoker
    {
        T Result { get; }
    }
}
