/*
 * Fetches logger entries and component names from the device of the application identified by the
 * stored GUID, connecting first if the device is not connected. Both requests start an
 * asynchronous logger service call. They then poll its wait handle every 100 ms while pumping
 * Windows Forms messages, so the UI keeps processing events while the calling thread still blocks
 * until the request ends.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// Loads the log entries of the device
    /// </summary>
    class DeviceLogDataLoader
    {
        Guid _appGuid = Guid.Empty;

        internal DeviceLogDataLoader(Guid appGuid)
        {
            _appGuid = appGuid;
        }

        internal ILoggerEntries[] LoadLogEntries()
        {
            LList<ILoggerEntries> collectedLogEntries = new LList<ILoggerEntries>();
            IOnlineDevice3 iOnlDev3 = APEnvironment.OnlineMgr.GetApplication(_appGuid).OnlineDevice as IOnlineDevice3;
            // If the device does not implement IOnlineDevice3, nothing is requested and an empty
            // array is returned.
            if (iOnlDev3 != null)
            {
                if (!iOnlDev3.IsConnected)
                    iOnlDev3.Connect();

                ILoggerServiceHandler2 iLoggerSrvHndl2 = iOnlDev3.CreateLoggerServiceHandler() as ILoggerServiceHandler2;
                IAsyncResult res = iLoggerSrvHndl2.BeginGetLoggerEntries(null, iLoggerSrvHndl2, 0, 0, "");

                // Exceptions raised while waiting are swallowed, so EndGetLoggerEntries below is
                // still called with the pending result.
                try
                {
                    while (!res.AsyncWaitHandle.WaitOne(100, false))
                    {
                        Application.DoEvents();
                        if (res.IsCompleted)
                            break;
                    }
                }
                catch (Exception)
                {
                }

                collectedLogEntries.AddRange(iLoggerSrvHndl2.EndGetLoggerEntries(res));
            }
            return collectedLogEntries.ToArray();
        }

        internal Hashtable LoadComponentNames(ArrayList alComponentIds)
        {
            // Stays null if the device lacks IOnlineDevice3 or if any step inside the try throws,
            // so callers receive null rather than an empty table.
            Hashtable htCompNames = null;
            IOnlineDevice3 iOnlDev3 = APEnvironment.OnlineMgr.GetApplication(_appGuid).OnlineDevice as IOnlineDevice3;
            if (iOnlDev3 != null)
            {
                if (!iOnlDev3.IsConnected)
                    iOnlDev3.Connect();

                uint[] aui = new uint[alComponentIds.Count];
                // Each element of the list must be a boxed uint for this copy to succeed; the copy
                // runs outside the try, so a mismatch reaches the caller.
                alComponentIds.CopyTo(aui);
                try
                {
                    ILoggerServiceHandler iLoggerSrvHndl = iOnlDev3.CreateLoggerServiceHandler();
                    IAsyncResult res = iLoggerSrvHndl.BeginGetComponentName(null, iLoggerSrvHndl, aui);
                    while (!res.AsyncWaitHandle.WaitOne(100, false))
                    {
                        Application.DoEvents();
                        if (res.IsCompleted)
                            break;
                    }
                    htCompNames = iLoggerSrvHndl.EndGetComponentName(res);
                }
                catch (Exception)
                {
                }
            }
            return htCompNames;
        }
    }
}
