/*
 * Reads raw bytes from a running application. It registers a temporary OnlineVariable as a
 * monitoring expression, waits while the variable reports Updating, and then unregisters it.
 * Registration and removal are serialized through one static lock shared by all callers. A read
 * either returns the bytes of a Good state or throws LoadingRawDataException carrying the final
 * state; if the application is logged out during the wait, ConnectionLostException is thrown
 * instead.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Threading;
using PELTELOR.ElreVia.Utilities.Diagnostics;

namespace PELTELOR.ElreVia.CoreDump
{
    internal abstract class RawDataLoader
    {
        /// <summary>
        /// Upper limit, in milliseconds, for the polling wait used on the primary thread.
        /// </summary>
        private static readonly int MONITORING_TIMEOUT = 5000;
        static readonly object _onlineAppMonitoringLock = new object();

        protected RawDataLoader()
        {
        }

        /// <summary>
        /// Wraps an absolute area, offset and size in a virtual VarRef so that the location can be
        /// monitored like a declared variable.
        /// </summary>
        internal static byte[] LoadFromOnlineApplication(IOnlineApplication onlApp, ushort area, int offset, int size)
        {
            AbsoluteAddressInfo absAddrInfo = new AbsoluteAddressInfo(area, offset, size);
            VarRef virtVarRef = new VarRef(onlApp.ApplicationGuid, absAddrInfo);
            return LoadFromOnlineApplication(onlApp, virtVarRef);
        }

        internal static byte[] LoadFromOnlineApplication(IOnlineApplication onlApp, IVarRef varRef)
        {
            return LoadFromOnlineApplication(onlApp, varRef,true);
        }

        internal static byte[] LoadFromOnlineApplication(IOnlineApplication onlApp, IVarRef varRef,bool bInPrimaryThread)
        {
            byte[] data = new byte[0];

            OnlineVariable mexpr = new OnlineVariable(varRef, varRef.AddressInfo);
            IOnlineVarRef onlvarref = mexpr.CreateOnlineVarRef();


            lock (_onlineAppMonitoringLock)
            {
                onlApp.AddMonitoringExpression(mexpr);
                onlvarref.ResumeMonitoring();
            }
            VarRefState state;
            try
            {
                // The primary-thread wait gives up after the timeout and leaves the state to
                // decide the result. The other wait has no time limit and ends only when the state
                // leaves Updating or the login is lost.
                if (bInPrimaryThread)
                    WaitUntilGood(MONITORING_TIMEOUT, onlApp, onlvarref);
                else
                    WaitUntilGood(onlApp, onlvarref);
                state = onlvarref.State;
            
                if (state == VarRefState.Good)
                    data = onlvarref.RawValue;
            }
            finally
            {
                // Runs even if the wait throws, so the temporary expression is unregistered and
                // the var ref released before the exception propagates.
                lock (_onlineAppMonitoringLock)
                {
                    onlvarref.SuspendMonitoring();
                    onlApp.RemoveMonitoringExpression(mexpr);
                }
                mexpr.ReleaseVarRef(onlvarref);
            }

            if (state != VarRefState.Good)
                throw new LoadingRawDataException("raw data could not be loaded", state);
            return data;
        }

        static void WaitUntilGood(int iTimeoutMilliSeconds, IOnlineApplication onlApp, IOnlineVarRef onlineVarRef)
        {
            DateTime startDTime = DateTime.UtcNow;
            TimeSpan timeout = new TimeSpan(0, 0, 0, 0, iTimeoutMilliSeconds);
            while ((DateTime.UtcNow - startDTime) < timeout)
            {
                if (!onlApp.IsLoggedIn)
                    throw new ConnectionLostException("Connection to runtime lost");
                if (onlineVarRef.State != VarRefState.Updating)
                    break;
                ActiveWait(50);
            }
        }

        static void WaitUntilGood(IOnlineApplication onlApp, IOnlineVarRef onlineVarRef)
        {
            while (onlineVarRef.State == VarRefState.Updating)
            {
                if (!onlApp.IsLoggedIn)
                    throw new ConnectionLostException("Connection to runtime lost");
                Thread.Sleep(5);
                System.Windows.Forms.Application.DoEvents();
            }
        }

        /// <summary>
        /// Busy-waits while pumping Windows Forms messages, so UI events keep being processed
        /// during each 50 ms step.
        /// </summary>
        static void ActiveWait(int iMilliSeconds)
        {
            DateTime startDTime = DateTime.UtcNow;
            while ((DateTime.UtcNow - startDTime) < new TimeSpan(0, 0, 0, 0, iMilliSeconds))
                System.Windows.Forms.Application.DoEvents();
        }
    }
}
