/*
 * Provides an IAsyncResult that is finished from the moment it is built: it reports synchronous
 * completion, returns the optional state given to the constructor and offers no wait handle.
 */
using System;
using System.Threading;

namespace PELTELOR.ElreVia.CoreDump
{
    class AlwaysCompletedAsyncResult : IAsyncResult
	{
        object _state;

        public AlwaysCompletedAsyncResult()
        {
        }

        public AlwaysCompletedAsyncResult(object state)
        {
            this._state = state;
        }

        #region IAsyncResult Members

        public object AsyncState { get { return this._state; } }

        public WaitHandle AsyncWaitHandle { get { return null; } }

        public bool CompletedSynchronously { get { return true; } }

        public bool IsCompleted { get { return true; } }

        #endregion
    }
}
