/*
 * Implements every version of the online device interface with no connection behind it. Calls that
 * would talk to a controller throw NotSupportedException, such as creating or executing services,
 * reading application lists, file transfer, user and rights management and connection state
 * queries. Connect, disconnect, boot application and monitoring registration calls return without
 * doing anything. Identity, buffer size, monitoring interval and the IEC task property report
 * fixed values. The only state kept is the suspension flag, which is just stored and returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// Fake online device to be used when loading from core dump.
    /// </summary>
    class FakeOnlineDevice :
        IOnlineDevice16,
        IOnlineDevice15,
        IOnlineDevice14,
        IOnlineDevice13,        
        IOnlineDevice12,
        IOnlineDevice11,
        IOnlineDevice10,
        IOnlineDevice9,
        IOnlineDevice8,
        IOnlineDevice7,
        IOnlineDevice6,
        IOnlineDevice5,
        IOnlineDevice4,
        IOnlineDevice3,
        IOnlineDevice2,
        IOnlineDevice
    {
        /// <summary>
        /// Fixed guid returned as DeviceObjectGuid, the same for every instance.
        /// </summary>
        private static readonly Guid FAKE_DEVICE_GUID =
            new Guid("{93AB420D-C88F-4F02-BBD6-08A88F437DEF}");


        #region IOnlineDevice8 Members

        /// <summary>
        /// Synchronous service execution fails with NotSupportedException whatever the timeout.
        /// </summary>
        public IServiceReader ExecuteServiceSyncronously(
            IServiceWriter serviceWriter, 
            TimeSpan timeout)
        {
            throw new System.NotSupportedException();
        }

        #endregion

        #region IOnlineDevice7 Members
        /// <summary>
        /// The double literal 2e6 is cast to long, giving 2,000,000 ticks; nothing in the class
        /// changes it, and the property has no setter.
        /// </summary>
        private long _nMonitoringTicks = (long)2e6; // 200 milliseconds
        public long MonitoringIntervalTicks
        {
            get { return _nMonitoringTicks; }
        }

        #endregion

        #region IOnlineDevice6 Members

        /// <summary>
        /// Monitoring read requests cannot be built; the out message is never set, because the
        /// method throws first.
        /// </summary>
        public byte[] CreateReadMonitoringService2(
            IAddressInfo ai, 
            int id, 
            out string stErrorMsg)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Byte code for monitoring reads is not produced either.
        /// </summary>
        public IList<byte> CreateMonitoring2ReadByteCode2(
            IAddressInfo ai, 
            out uint uiByteSize,
            out string stErrorMsg)
        {
            throw new System.NotSupportedException();
        }

        #endregion

        #region IOnlineDevice5 Members

        /// <summary>
        /// Only stored; no other member of this class reads it.
        /// </summary>
        private bool _bAreStatusAndMonitoringUpdatesSuspended;
        public bool AreStatusAndMonitoringUpdatesSuspended
        {
            get { return _bAreStatusAndMonitoringUpdatesSuspended; }
            set { _bAreStatusAndMonitoringUpdatesSuspended = value; }
        }

        #endregion

        #region IOnlineDevice4 Members

        /// <summary>
        /// The variable-reference forms of the monitoring builders fail the same way.
        /// </summary>
        public IList<byte> CreateMonitoring2ReadByteCode(IVarRef varRef, out uint uiByteSize)
        {
            throw new System.NotSupportedException();
        }

        public byte[] CreateReadMonitoringService(IVarRef varRef, int id)
        {
            throw new System.NotSupportedException();
        }

        #endregion

        #region IOnlineDevice3 Members

        /// <summary>
        /// Threaded service execution is not available; the method throws, so the callback is never
        /// invoked.
        /// </summary>
        public IAsyncResult BeginExecuteThreadedService(IServiceWriter service, AsyncCallback callback, object state, int nThreadID)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Nothing is connected, so forcing a disconnect has nothing to do.
        /// </summary>
        public void ForceDisconnect()
        {
        }

        /// <summary>
        /// No target identification can be read; the device, vendor and node names are never
        /// assigned.
        /// </summary>
        public IDeviceIdentification GetTargetIdent(
            out string stDeviceName, 
            out string stVendorName, 
            out string stNodeName)
        {
            throw new System.NotSupportedException();
        }

        #endregion

        #region IOnlineDevice2 Members

        public Guid DeviceObjectGuid
        {
            get { return FAKE_DEVICE_GUID; }
        }

        #endregion

        #region IOnlineDevice9 Members

        /// <summary>
        /// No PLC shell handler exists for this device.
        /// </summary>
        public IPLCShellServiceHandler CreatePLCShellServiceHandler()
        {
            throw new System.NotSupportedException();
        }

        #endregion

        #region IOnlineDevice10 Members

        /// <summary>
        /// 0x1000 is 4096 bytes, reported as a fixed value.
        /// </summary>
        public int CommunicationBufferSize
        {
            get { return 0x1000; }
        }

        #endregion

        #region IOnlineDevice11 Members

        /// <summary>
        /// Application lists, paged or whole, cannot be read.
        /// </summary>
        public void ReadApplicationList2(
            int nStartIndex, 
            int nMaxCount, 
            out string[] appNames, 
            out IOnlineApplicationInfo[] appInfos)
        {
            throw new System.NotSupportedException();
        }

        public void ReadApplicationList2(
            out string[] appNames, 
            out IOnlineApplicationInfo[] appInfos)
        {
            throw new System.NotSupportedException();
        }

        public void ResetOrigin()
        {
        }

        /// <summary>
        /// No user is logged on, so the name and the password are both empty strings.
        /// </summary>
        public string LoggedOnUsername
        {
            get { return string.Empty; }
        }

        public string LoggedOnPassword
        {
            get { return string.Empty; }
        }

        #endregion

        #region IOnlineDevice Members

        public void ReadApplicationList(out string[] names, out ApplicationState[] states)
        {
            throw new System.NotSupportedException();
        }

        public IDeviceTraceManager CreateTraceManager(ITraceObjectFactory factory)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Boot application requests are accepted and ignored.
        /// </summary>
        public void LoadBootApplication(string stAppName)
        {
        }

        public void RegisterBootApplication(string stAppName)
        {
        }

        /// <summary>
        /// Monitoring expressions can be added and removed without error, but none are kept or
        /// updated.
        /// </summary>
        public void AddMonitoringExpression(IMonitoringExpression monexp)
        {
        }

        public void RemoveMonitoringExpression(IMonitoringExpression monexp)
        {
        }

        public IDeviceUserManagement CreateUserManagement()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Rights management is not offered either.
        /// </summary>
        public IDeviceRightsManagement CreateRightsManagement()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Tests the bit mask: IEC_TASKS, alone or combined with other flags, yields true; any mask
        /// without an IEC_TASKS bit yields false.
        /// </summary>
        public bool HasProperty(TargetProperties tarp)
        {
            if ((tarp & TargetProperties.IEC_TASKS) != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Neither a gateway nor a device address is known.
        /// </summary>
        public Guid GetGatewayInUse()
        {
            throw new System.NotSupportedException();
        }

        public IDeviceAddress GetDeviceAddressInUse()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Directory and logger services are not offered.
        /// </summary>
        public IDirectoryFunctionService CreateDirFunctionService()
        {
            throw new System.NotSupportedException();
        }

        public ILoggerServiceHandler CreateLoggerServiceHandler()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Only the synchronous and End forms of shared connect and disconnect run, and they do
        /// nothing. The Begin forms throw, so there is never an IAsyncResult to pass to End.
        /// </summary>
        public IAsyncResult BeginSharedConnect(object owner, AsyncCallback callback, object state)
        {
            throw new System.NotSupportedException();
        }

        public void EndSharedConnect(IAsyncResult asyncResult)
        {
        }

        public void SharedConnect(object owner)
        {
        }

        public IAsyncResult BeginSharedDisconnect(object owner, AsyncCallback callback, object state)
        {
            throw new System.NotSupportedException();
        }

        public void EndSharedDisconnect(IAsyncResult asyncResult)
        {
        }

        public void SharedDisconnect(object owner)
        {
        }

        public void SetDeviceIdentification(IDeviceIdentification deviceId)
        {
        }

        /// <summary>
        /// Variable access is not supported: reading the prepared references and writing variables
        /// both throw.
        /// </summary>
        public IOnlineVarRef[] PreparedVarRefs
        {
            get
            {
                throw new System.NotSupportedException();
            }
        }

        public void WriteVariables(IOnlineVarRef[] variables)
        {
            throw new System.NotSupportedException();
        }

        public void GetServiceStatus(IAsyncResult asyncres, out int nStatus, out byte byScalingFactor, out int nItemsComplete, out int nTotalItems)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// No files can be transferred in either direction.
        /// </summary>
        public IFileDownload CreateFileDownload(System.IO.Stream file, string stTargetFileName)
        {
            throw new System.NotSupportedException();
        }

        public IFileUpload CreateFileUpload(System.IO.Stream file, string stRuntimeFileName)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Connect and Disconnect return at once, while BeginConnect, BeginDisconnect and
        /// IsConnected throw; a caller that queries the connection state gets an exception instead
        /// of a bool.
        /// </summary>
        public void Connect()
        {
        }

        public IAsyncResult BeginConnect(AsyncCallback callback, object state)
        {
            throw new System.NotSupportedException();
        }

        public void EndConnect(IAsyncResult asyncResult)
        {
        }

        public bool IsConnected
        {
            get { throw new System.NotSupportedException(); }
        }

        public void Disconnect()
        {
        }

        public IAsyncResult BeginDisconnect(AsyncCallback callback, object state)
        {
            throw new System.NotSupportedException();
        }

        public void EndDisconnect(IAsyncResult asyncResult)
        {
        }

        /// <summary>
        /// Every way to create a service throws, so ExecuteService and its asynchronous pair never
        /// receive a writer made by this device.
        /// </summary>
        public ITaggedServiceWriter CreateService(Int64 lCommandGroup, int nCommand)
        {
            throw new System.NotSupportedException();
        }

        public ITaggedServiceWriter CreateService(Int64 lCommandGroup, int nCommand, int nProtocolId)
        {
            throw new System.NotSupportedException();
        }

        public ICustomServiceWriter CreateCustomService(Int64 lCommandGroup, int nCommand, int nProtocolId)
        {
            throw new System.NotSupportedException();
        }

        public IServiceReader ExecuteService(IServiceWriter service)
        {
            throw new System.NotSupportedException();
        }

        public IAsyncResult BeginExecuteService(IServiceWriter service, AsyncCallback callback, object state)
        {
            throw new System.NotSupportedException();
        }

        public IServiceReader EndExecuteService(IAsyncResult asyncResult)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// No session exists; reading SessionId throws.
        /// </summary>
        public int SessionId
        {
            get { throw new System.NotSupportedException(); }
        }

        public string[] ReadApplicationList(int nStartIndex, int nMaxCount)
        {
            throw new System.NotSupportedException();
        }

        public string[] ReadApplicationList()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Applications cannot be deleted.
        /// </summary>
        public void DeleteApplication(string stApplication)
        {
            throw new System.NotSupportedException();
        }

        public event BeforeDeviceLoginEventHandler BeforeDeviceLogin;
        public event AfterDeviceLoginEventHandler AfterDeviceLogin;
        public event BeforeDeviceLogoutEventHandler BeforeDeviceLogout;
        public event AfterDeviceLogoutEventHandler AfterDeviceLogout;

        #endregion
    }
}
