// Stand-in of the ElreVia host's API (not the host itself): the core services, commands, objects,
// messages, target settings, device log, archive and utility types that the plug-in names, with
// only the members that the plug-in or the stand-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.Core
{
    public interface IEngine
    {
        IProjectManager Projects { get; }
        ICommandManager CommandManager { get; }
        IResourceManager ResourceManager { get; }
        IProgressCallback StartLengthyOperation();
    }

    public interface IProjectManager
    {
        IProject PrimaryProject { get; }
    }

    public interface IProject
    {
        int Handle { get; }
        string Path { get; }
        Guid ActiveApplication { get; }
    }

    public interface IProgressCallback
    {
        bool Aborting { get; }
        void NextTask(string stTask);
        void Finish();
    }

    public interface IResourceManager
    {
        string GetString(Type type, string stName);
    }

    public enum PromptChoice { YesNo, YesNoCancel }

    public enum PromptResult { Yes, No, Cancel }

    public interface IMessageService
    {
        void Error(string stMessage, string stMessageKey);
        void Warning(string stMessage, string stMessageKey);
        PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stMessageKey);
    }
}

namespace PELTELOR.ElreVia.Core.Components
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TypeGuidAttribute : Attribute
    {
        public TypeGuidAttribute(string stGuid) { Guid = new Guid(stGuid); }
        public Guid Guid { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SystemInterfaceAttribute : Attribute
    {
        public SystemInterfaceAttribute(string stName) { }
    }

    public interface ISystemInstanceRequiresInitialization
    {
        void OnAllSystemInstancesAvailable();
    }

    /// <summary>
    /// The services that the host hands to its plug-ins, one instance per service type; a service
    /// that the host has not registered gives null.
    /// </summary>
    public static class ServiceRegistry
    {
        private static readonly Dictionary<Type, object> s_services = new Dictionary<Type, object>();

        public static void Clear() { s_services.Clear(); }

        public static void Register<T>(T service) where T : class { s_services[typeof(T)] = service; }

        public static T Get<T>() where T : class
        {
            object service;
            return s_services.TryGetValue(typeof(T), out service) ? (T)service : null;
        }
    }
}

namespace PELTELOR.ElreVia.Core.Commands
{
    public interface ICommand
    {
        string[] BatchCommand { get; }
        bool Enabled { get; }
        bool IsVisible(bool bContextMenu);
        void ExecuteBatch(string[] arguments);
    }

    public interface IStandardCommand : ICommand
    {
    }

    public interface ICommandCategory
    {
        string Text { get; }
    }

    public interface ICommandManager
    {
        ICommand GetBatchCommand(string[] batchCommand);
    }

    public class BatchTooManyArgumentsException : Exception
    {
        public BatchTooManyArgumentsException(string[] batchCommand, int nActual, int nMaximum)
            : base(string.Format("'{0}' takes at most {1} argument(s), {2} given", string.Join(" ", batchCommand), nMaximum, nActual))
        {
        }
    }
}

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IMetaObjectStub
    {
        string Name { get; }
        Guid ObjectGuid { get; }
        Guid ParentObjectGuid { get; }
        Type ObjectType { get; }
    }

    public interface IMetaObject
    {
        object Object { get; }
    }

    public interface IObjectManager
    {
        void FinishLoadProject(int nProjectHandle);
        IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid);
        IMetaObject GetObjectToRead(int nProjectHandle, Guid objectGuid);
    }
}

namespace PELTELOR.ElreVia.Core.OnlineHelp
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class AssociatedOnlineHelpTopicAttribute : Attribute
    {
        public AssociatedOnlineHelpTopicAttribute(string stTopic) { }
    }
}

namespace PELTELOR.ElreVia.Core.Messages
{
    public enum Severity { Information, Warning, Error }

    public interface IMessage
    {
        string Text { get; }
        Severity Severity { get; }
    }

    public interface IMessageCategory
    {
    }

    public interface IMessageStorage
    {
        void AddMessage(IMessageCategory category, IMessage message);
    }
}

namespace PELTELOR.ElreVia.Core.TargetSettings
{
    public interface ITargetSettingsUser
    {
    }

    public interface ITargetSettings
    {
    }

    public interface IRegisteredTargetSetting
    {
        string GetStringValue(ITargetSettings settings);
    }

    public interface ITargetSettingsRepository
    {
        ITargetSettings GetTargetSettingsById(IDeviceIdentification deviceId);
    }

    public interface ITargetSettingsManager
    {
        ITargetSettingsRepository Settings { get; }
    }
}

namespace PELTELOR.ElreVia.Core.SystemServices
{
    public interface ITargetSettingsProvider
    {
        TargetSettings.IRegisteredTargetSetting GetSetting(string stName);
    }
}

namespace PELTELOR.ElreVia.Core.Device
{
    public interface IDeviceIdentification
    {
    }

    /// <summary>
    /// One entry of a device log, numbers as the runtime gives them.
    /// </summary>
    public interface ILoggerEntries
    {
        byte TimestampFormat { get; }
        ulong Timestamp { get; }
        uint Severity { get; }
        uint ComponentId { get; }
        string ComponentName { get; }
        uint InfoId { get; }
        string Text { get; }
    }

    public interface ILoggerServiceHandler
    {
        IAsyncResult BeginGetComponentName(AsyncCallback callback, object state, uint[] componentIds);
        Hashtable EndGetComponentName(IAsyncResult asyncResult);
    }

    public interface ILoggerServiceHandler2 : ILoggerServiceHandler
    {
        IAsyncResult BeginGetLoggerEntries(AsyncCallback callback, object state, int nFirstEntry, int nMaxEntries, string stLogger);
        ILoggerEntries[] EndGetLoggerEntries(IAsyncResult asyncResult);
    }
}

namespace PELTELOR.ElreVia.Utilities
{
    public class LList<T> : List<T>
    {
        public LList() { }
        public LList(int nCapacity) : base(nCapacity) { }
    }

    public class LDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }

    public class LStringBuilder
    {
        private readonly StringBuilder _builder = new StringBuilder();
        public LStringBuilder AppendLine() { _builder.AppendLine(); return this; }
        public LStringBuilder AppendLine(string stText) { _builder.AppendLine(stText); return this; }
        public override string ToString() { return _builder.ToString(); }
    }

    public class AuthFileStream : FileStream
    {
        public AuthFileStream(string stPath, FileMode mode, FileAccess access, FileShare share) : base(stPath, mode, access, share) { }
    }

    /// <summary>
    /// File access of the host.
    /// </summary>
    public static class AuthFile
    {
        public static AuthFileStream Open(string stPath, FileMode mode, FileAccess access, FileShare share) { return new AuthFileStream(stPath, mode, access, share); }
        public static AuthFileStream OpenRead(string stPath) { return Open(stPath, FileMode.Open, FileAccess.Read, FileShare.Read); }
        public static AuthFileStream Create(string stPath) { return Open(stPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None); }
        public static bool Exists(string stPath) { return File.Exists(stPath); }
        public static void Delete(string stPath) { File.Delete(stPath); }
    }
}

namespace PELTELOR.ElreVia.Utilities.Diagnostics
{
    public class ConnectionLostException : Exception
    {
        public ConnectionLostException(string stMessage) : base(stMessage) { }
    }
}

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceObject
    {
        IDeviceIdentification DeviceIdentification { get; }
    }

    public class DeviceCancelEventArgs : CancelEventArgs
    {
        public DeviceCancelEventArgs(Guid objectGuid) { ObjectGuid = objectGuid; }
        public Guid ObjectGuid { get; }
    }

    public interface IDeviceManager
    {
        event EventHandler<DeviceCancelEventArgs> DeviceUpdating;
    }
}

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    public interface IDeviceLogDisplayService
    {
        void DisplayImportedDeviceLog(Guid deviceGuid, string stLogger, ILoggerEntries[] entries);
    }
}

namespace PELTELOR.ElreVia.OnlineUI
{
    public interface IOnlineUIServices
    {
        void Login(Guid applicationGuid);
    }
}

namespace PELTELOR.ElreVia.OnlineCommands
{
    public class LoginServiceEventArgs : EventArgs
    {
        public LoginServiceEventArgs(Guid[] applicationObjectGuids) { ApplicationObjectGuids = applicationObjectGuids; }
        public Guid[] ApplicationObjectGuids { get; }
    }

    public interface ILoginService
    {
        event EventHandler<LoginServiceEventArgs> CompoundLoginFinished;
    }
}

namespace PELTELOR.ElreVia.ProjectArchive
{
    public enum PromptOverwriteResult { Overwrite, Skip, Cancel }

    public interface IExtractProjectArchiveNotifyHandler
    {
        PromptOverwriteResult PromptOverwrite(string stFile, string stDetails);
    }

    public interface IProjectArchiveCategory
    {
        string Name { get; }
        IEnumerable<string> GetArchiveItemIds(int nProjectHandle);
        void SaveArchiveItem(int nProjectHandle, string stArchiveItemId, Stream stream);
        bool ExtractArchiveItem(string stProjectFilePath, string stArchiveItemId, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler);
        void FinishArchiveItems(string stProjectFilePath, string[] stArchiveItemIds);
    }
}
