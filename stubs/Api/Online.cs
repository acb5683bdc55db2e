// Stand-in of the ElreVia host's API (not the host itself): the online types that the plug-in
// names, with only the members that the plug-in or the stand-in calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Core.Online
{
    public enum VarRefState { Updating, Good, Suspended, NotAvailable, InvalidRef, Enabled, FlowControlSuppressed }

    public enum ApplicationState { Run, stop, halt_on_bp, Stop = stop }

    [Flags]
    public enum OperatingState
    {
        none = 0x00,
        exception = 0x01,
        InResetStop = 0x02,
        coredump_loading = 0x04,
        CoreDumpLoaded = coredump_loading,
        CoreDumpCreationInProgress = 0x08,
    }

    public enum HitCountCondition { }
    public enum ResetOption { }
    public enum BootProjectTransferMode { }

    [Flags]
    public enum TargetProperties { IEC_TASKS = 0x01 }

    public enum ContentAlignment { Align40 }

    public interface IApplicationContent { }
    public interface IOnlineApplicationInfo { }
    public interface IDeviceTraceManager { }
    public interface ITraceObjectFactory { }
    public interface IDeviceUserManagement { }
    public interface IDeviceRightsManagement { }
    public interface IDeviceAddress { }
    public interface IDirectoryFunctionService { }
    public interface IPLCShellServiceHandler { }
    public interface ICustomServiceWriter { }
    public interface IFileDownload { }

    public class OnlineEventArgs : EventArgs
    {
        public OnlineEventArgs(Guid applicationGuid) { ApplicationGuid = applicationGuid; }
        public Guid ApplicationGuid { get; }
    }

    public class OnlineCancelEventArgs2 : CancelEventArgs { }

    public delegate void CurrentPositionChangedEventHandler(object sender, OnlineEventArgs e);
    public delegate void BeforeApplicationLoginEventHandler(object sender, OnlineEventArgs e);
    public delegate void AfterApplicationLoginEventHandler(object sender, OnlineEventArgs e);
    public delegate void BeforeApplicationLogoutEventHandler(object sender, OnlineEventArgs e);
    public delegate void AfterApplicationLogoutEventHandler(object sender, OnlineEventArgs e);
    public delegate void ApplicationStateChangedEventHandler(object sender, OnlineEventArgs e);
    public delegate void OperatingStateChangedEventHandler(object sender, OnlineEventArgs e);
    public delegate void BeforeApplicationDownloadEventHandler(object sender, OnlineEventArgs e);
    public delegate void DuringApplicationDownloadEventHandler(object sender, OnlineEventArgs e);
    public delegate void AfterApplicationDownloadEventHandler(object sender, OnlineEventArgs e);
    public delegate void AfterApplicationDownload2EventHandler(object sender, OnlineEventArgs e);
    public delegate void BeforeMonitoringCycleStartingEventHandler(object sender, OnlineEventArgs e);
    public delegate void AfterMonitoringCycleFinishedEventHandler(object sender, OnlineEventArgs e);
    public delegate void BeforeApplicationResetEventHandler(object sender, OnlineEventArgs e);
    public delegate void AfterApplicationResetEventHandler(object sender, OnlineEventArgs e);
    public delegate void BeforeOfflineBootApplicationEventHandler(object sender, OnlineEventArgs e);
    public delegate void AfterOfflineBootApplicationEventHandler(object sender, OnlineEventArgs e);
    public delegate void OnForcingVariablesEventHandler(object sender, OnlineEventArgs e);
    public delegate void OnWritingVariablesEventHandler(object sender, OnlineEventArgs e);
    public delegate void BeforeDeviceLoginEventHandler(object sender, EventArgs e);
    public delegate void AfterDeviceLoginEventHandler(object sender, EventArgs e);
    public delegate void BeforeDeviceLogoutEventHandler(object sender, EventArgs e);
    public delegate void AfterDeviceLogoutEventHandler(object sender, EventArgs e);
    public delegate void OnlineVarRefEventHandler(IOnlineVarRef varRef);

    public class NoMonitoringValueException : Exception
    {
        public NoMonitoringValueException(string stMessage) : base(stMessage) { }
    }

    public interface IOnlineVarRef
    {
        event OnlineVarRefEventHandler Changed;
        void ResumeMonitoring();
        void SuspendMonitoring();
        VarRefState State { get; }
        byte[] RawValue { get; }
        object PreparedValue { get; }
    }

    public interface IMonitoringExpression
    {
        IVarRef VarRef { get; }
        VarRefState State { get; set; }
        byte[] RawValue { get; set; }
    }

    public interface IMonitoringExpression3 : IMonitoringExpression { }

    public interface ICallStackEntry
    {
        IDataLocation LocationPOU { get; }
        IDataLocation LocationInstance { get; }
    }

    public interface ICallStackEntry2 : ICallStackEntry
    {
        ulong StackPointer { get; }
        IDataLocationInformation LocationInformation { get; }
    }

    #region services of a device
    public interface IServiceWriter { }

    public interface IDataTagWriter
    {
        void Write(int nValue);
    }

    public interface ITaggedServiceWriter : IServiceWriter
    {
        IDataTagWriter AddDataTag(int nTagId, ContentAlignment alignment);
    }

    public interface IServiceTagReader : IEnumerable<IServiceTagReader>
    {
        int TagId { get; }
        uint ReadUInt();
        ulong ReadULong();
        byte[] ReadBytes();
        string ReadString();
    }

    public interface IServiceReader : IEnumerable<IServiceTagReader> { }

    public interface IFileUpload
    {
        IAsyncResult BeginUpload(AsyncCallback callback, object state);
        void EndUpload(IAsyncResult asyncResult);
        void Cancel();
    }
    #endregion

    public interface IOnlineDevice
    {
        bool IsConnected { get; }
        void Connect();
        ITaggedServiceWriter CreateService(long lCommandGroup, int nCommand);
        IServiceReader ExecuteService(IServiceWriter service);
        ILoggerServiceHandler CreateLoggerServiceHandler();
        IFileUpload CreateFileUpload(Stream file, string stRuntimeFileName);
    }

    public interface IOnlineDevice2 : IOnlineDevice { }
    public interface IOnlineDevice3 : IOnlineDevice2 { }
    public interface IOnlineDevice4 : IOnlineDevice3 { }
    public interface IOnlineDevice5 : IOnlineDevice4 { }
    public interface IOnlineDevice6 : IOnlineDevice5 { }
    public interface IOnlineDevice7 : IOnlineDevice6 { }
    public interface IOnlineDevice8 : IOnlineDevice7 { }
    public interface IOnlineDevice9 : IOnlineDevice8 { }

    public interface IOnlineDevice10 : IOnlineDevice9
    {
        int CommunicationBufferSize { get; }
    }

    public interface IOnlineDevice11 : IOnlineDevice10 { }
    public interface IOnlineDevice12 : IOnlineDevice11 { }
    public interface IOnlineDevice13 : IOnlineDevice12 { }
    public interface IOnlineDevice14 : IOnlineDevice13 { }
    public interface IOnlineDevice15 : IOnlineDevice14 { }
    public interface IOnlineDevice16 : IOnlineDevice15 { }

    public interface IOnlineApplication
    {
        Guid ApplicationGuid { get; }
        bool IsLoggedIn { get; }
        ApplicationState ApplicationState { get; }
        OperatingState OperatingState { get; }
        Guid CodeId { get; }
        Guid DataId { get; }
        int ApplicationSessionId { get; }
        IOnlineDevice OnlineDevice { get; }
        ICallStackEntry[] CallStack { get; }
        IDataLocation CurrentPosition { get; }
        string CurrentInstancePath { get; }
        void AddMonitoringExpression(IMonitoringExpression monexp);
        void RemoveMonitoringExpression(IMonitoringExpression monexp);
        void WriteVariables(IOnlineVarRef[] variables);
    }

    public interface IOnlineApplication2 : IOnlineApplication { }
    public interface IOnlineApplication3 : IOnlineApplication2 { }
    public interface IOnlineApplication4 : IOnlineApplication3 { }
    public interface IOnlineApplication5 : IOnlineApplication4 { }
    public interface IOnlineApplication6 : IOnlineApplication5 { }
    public interface IOnlineApplication7 : IOnlineApplication6 { }
    public interface IOnlineApplication8 : IOnlineApplication7 { }
    public interface IOnlineApplication9 : IOnlineApplication8 { }
    public interface IOnlineApplication10 : IOnlineApplication9 { }

    public interface IOnlineApplication11 : IOnlineApplication10
    {
        ulong GetAreaStartAddress(int pointerSize, int areaIndex);
        byte[] ReadFromArea(int pointerSize, int areaIndex, int offset, int size, out int sizeRead);
    }

    public interface IOnlineApplication12 : IOnlineApplication11 { }
    public interface IOnlineApplication13 : IOnlineApplication12 { }
    public interface IOnlineApplication14 : IOnlineApplication13 { }
    public interface IOnlineApplication15 : IOnlineApplication14 { }
    public interface IOnlineApplication16 : IOnlineApplication15 { }
    public interface IOnlineApplication17 : IOnlineApplication16 { }
    public interface IOnlineApplication18 : IOnlineApplication17 { }
    public interface IOnlineApplication19 : IOnlineApplication18 { }
    public interface IOnlineApplication20 : IOnlineApplication19 { }
    public interface IOnlineApplication21 : IOnlineApplication20 { }
    public interface IOnlineApplication22 : IOnlineApplication21 { }

    public interface IOnlineApplicationObject
    {
        Guid ApplicationGuid { get; }
        Guid DeviceGuid { get; }
    }

    /// <summary>
    /// An online application that a plug-in puts in place of the device's one.
    /// </summary>
    public interface ICustomOnlineApplication : IOnlineApplication
    {
        void Initialize(IOnlineApplicationObject oapplobj);
    }

    public interface IOnlineManager
    {
        IOnlineApplication GetApplication(Guid applicationGuid);
        void SetCustomOnlineApplication(Guid applicationGuid, ICustomOnlineApplication application);
        void RemoveCustomOnlineApplication(Guid applicationGuid);
        IMonitoringExpression[] GetMonitoringExpressions(IOnlineVarRef[] varRefs);
        bool SetStackFrameInStackRelativeVarRef(IOnlineApplication application, IVarRef3 varRef);
    }
}
