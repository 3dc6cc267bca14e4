using System;

namespace SymeFen.Core
{
    /// <summary>
    /// The result of a call, or the error that stopped it (Error is null on success)
    /// </summary>
    public class EntityResultArgs<T>
    {
        public EntityResultArgs(T result)
        {
            Result = result;
        }

        public EntityResultArgs(Exception error)
        {
            Error = error;
        }

        public T Result { get; }

        public Exception Error { get; }
    }
}
