/*
 * Registers a temporary OnlineVariable with the online application and waits until a Changed
 * notification releases a wait handle. It then unregisters the variable and returns the raw bytes
 * only if the state is Good. The handler only sets the event. The calling thread does all the
 * cleanup, so monitoring is suspended and the var ref is released before any
 * LoadingRawDataException is thrown.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities.Diagnostics;
using System.Threading;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// Reads one variable by blocking until its first Changed event or until the timeout (in
    /// milliseconds) has passed; a variable that is still not Good then throws.
    /// </summary>
    class AsyncRawDataLoaded
    {
        private readonly ManualResetEvent _oSignalEvent = new ManualResetEvent(false);

        internal byte[] LoadFromOnlineApplication(IOnlineApplication onlApp, IVarRef varRef, int timeout)
        {
            byte[] data = new byte[0];

            OnlineVariable mexpr = new OnlineVariable(varRef, varRef.AddressInfo);
            IOnlineVarRef onlvarref = mexpr.CreateOnlineVarRef();

            onlvarref.Changed += new OnlineVarRefEventHandler(OnVarRefStateChanged);

            onlApp.AddMonitoringExpression(mexpr);
            onlvarref.ResumeMonitoring();

            // The result of the wait is not checked, so a timeout and a signal are handled the
            // same way; the state read afterwards decides the outcome.
            _oSignalEvent.WaitOne(timeout);
            onlvarref.Changed -= new OnlineVarRefEventHandler(OnVarRefStateChanged);
            onlApp.RemoveMonitoringExpression(mexpr);

            VarRefState state = onlvarref.State;

            if (state == VarRefState.Good)
            {
                data = onlvarref.RawValue;
            }
            onlvarref.SuspendMonitoring();
            mexpr.ReleaseVarRef(onlvarref);

            if (state != VarRefState.Good)
                throw new LoadingRawDataException("raw data could not be loaded", state);
            return data;
        }

        private void OnVarRefStateChanged(IOnlineVarRef varRef)
        {
            _oSignalEvent.Set();
        }
    }
}
