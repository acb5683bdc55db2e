// Stand-in of the ElreVia host (not the host itself): engine with the primary project and the
// host's own archive commands, object manager, online manager, messages (printed) and target
// settings of the described project.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.SystemServices;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceCommunicationEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.ProjectArchive;

namespace PELTELOR.ElreVia.StandIn
{
    public class Engine : IEngine, IProjectManager, IProject, ICommandManager, IResourceManager, IProgressCallback
    {
        private readonly Plant _plant;
        private readonly Messages _messages;

        public Engine(Plant plant, Messages messages)
        {
            _plant = plant;
            _messages = messages;
            Commands.Add(new ArchiveCommand(this, messages, false));
            Commands.Add(new ArchiveCommand(this, messages, true));
        }

        public List<ICommand> Commands { get; } = new List<ICommand>();
        public List<IProjectArchiveCategory> ArchiveCategories { get; } = new List<IProjectArchiveCategory>();

        public IProjectManager Projects => this;
        public IProject PrimaryProject => this;
        public int Handle => 1;
        public string Path => _plant.Path;
        public Guid ActiveApplication => _plant.AppGuid;
        public ICommandManager CommandManager => this;
        public IResourceManager ResourceManager => this;

        public ICommand GetBatchCommand(string[] batchCommand) => Commands.FirstOrDefault(c => c.BatchCommand.SequenceEqual(batchCommand));

        public string GetString(Type type, string stName) => new System.Resources.ResourceManager(type).GetString(stName);

        public IProgressCallback StartLengthyOperation() => this;

        public bool Aborting => false;

        public void NextTask(string stTask) => _messages.Print("progress: " + stTask);

        public void Finish()
        {
        }
    }

    /// <summary>
    /// The host's "file archive save [ZIP]" and "file archive extract ZIP DIR": a zip with one
    /// folder per archive category.
    /// </summary>
    public class ArchiveCommand : ICommand, IExtractProjectArchiveNotifyHandler
    {
        private readonly Engine _engine;
        private readonly Messages _messages;
        private readonly bool _bExtract;

        public ArchiveCommand(Engine engine, Messages messages, bool bExtract)
        {
            _engine = engine;
            _messages = messages;
            _bExtract = bExtract;
        }

        public string[] BatchCommand => new[] { "file", "archive", _bExtract ? "extract" : "save" };

        public bool Enabled => true;

        public bool IsVisible(bool bContextMenu) => !bContextMenu;

        public void ExecuteBatch(string[] arguments)
        {
            if (_bExtract)
                Extract(arguments[0], arguments[1]);
            else
                Save(arguments.Length > 0 ? arguments[0] : System.IO.Path.ChangeExtension(_engine.Path, ".projectarchive"));
        }

        private void Save(string stZip)
        {
            using (ZipArchive archive = new ZipArchive(File.Create(stZip), ZipArchiveMode.Create))
            {
                foreach (IProjectArchiveCategory category in _engine.ArchiveCategories)
                {
                    foreach (string stId in category.GetArchiveItemIds(_engine.Handle))
                    {
                        using (Stream stream = archive.CreateEntry(category.Name + "/" + stId).Open())
                            category.SaveArchiveItem(_engine.Handle, stId, stream);
                        _messages.Print("archive: saved " + stId);
                    }
                }
            }
            _messages.Print("archive: written " + stZip);
        }

        private void Extract(string stZip, string stDirectory)
        {
            Directory.CreateDirectory(stDirectory);
            string stProjectFile = System.IO.Path.Combine(stDirectory, System.IO.Path.GetFileName(_engine.Path));
            using (ZipArchive archive = new ZipArchive(File.OpenRead(stZip), ZipArchiveMode.Read))
            {
                foreach (IProjectArchiveCategory category in _engine.ArchiveCategories)
                {
                    List<string> ids = new List<string>();
                    foreach (ZipArchiveEntry entry in archive.Entries.Where(e => e.FullName.StartsWith(category.Name + "/")))
                    {
                        ids.Add(entry.Name);
                        using (Stream stream = entry.Open())
                        {
                            if (!category.ExtractArchiveItem(stProjectFile, entry.Name, stream, this))
                                break;
                        }
                        _messages.Print("archive: extracted " + entry.Name);
                    }
                    category.FinishArchiveItems(stProjectFile, ids.ToArray());
                }
            }
        }

        public PromptOverwriteResult PromptOverwrite(string stFile, string stDetails)
        {
            switch (_messages.Prompt("Overwrite " + stFile + "?", PromptChoice.YesNoCancel, PromptResult.Yes, "PromptOverwrite"))
            {
                case PromptResult.Yes: return PromptOverwriteResult.Overwrite;
                case PromptResult.No: return PromptOverwriteResult.Skip;
                default: return PromptOverwriteResult.Cancel;
            }
        }
    }

    public class ObjectManager : IObjectManager
    {
        private readonly Dictionary<Guid, MetaObject> _objects = new Dictionary<Guid, MetaObject>();

        public ObjectManager(Plant plant)
        {
            _objects[plant.DeviceGuid] = new MetaObject(plant.DeviceName, plant.DeviceGuid, Guid.Empty, new Device());
            _objects[plant.AppGuid] = new MetaObject(plant.AppName, plant.AppGuid, plant.DeviceGuid, new ApplicationObject(plant.AppGuid, plant.DeviceGuid));
        }

        public void FinishLoadProject(int nProjectHandle)
        {
        }

        public IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid) => GetObject(objectGuid);

        public IMetaObject GetObjectToRead(int nProjectHandle, Guid objectGuid) => GetObject(objectGuid);

        public MetaObject GetObject(Guid objectGuid)
        {
            MetaObject metaObject;
            _objects.TryGetValue(objectGuid, out metaObject);
            return metaObject;
        }
    }

    public class MetaObject : IMetaObjectStub, IMetaObject
    {
        public MetaObject(string stName, Guid objectGuid, Guid parentGuid, object obj)
        {
            Name = stName;
            ObjectGuid = objectGuid;
            ParentObjectGuid = parentGuid;
            Object = obj;
        }

        public string Name { get; }
        public Guid ObjectGuid { get; }
        public Guid ParentObjectGuid { get; }
        public object Object { get; }
        public Type ObjectType => Object.GetType();
    }

    public class Device : IDeviceObject, IDeviceIdentification
    {
        public IDeviceIdentification DeviceIdentification => this;
    }

    public class ApplicationObject : IOnlineApplicationObject
    {
        public ApplicationObject(Guid applicationGuid, Guid deviceGuid)
        {
            ApplicationGuid = applicationGuid;
            DeviceGuid = deviceGuid;
        }

        public Guid ApplicationGuid { get; }
        public Guid DeviceGuid { get; }
    }

    public class OnlineManager : IOnlineManager, IOnlineUIServices
    {
        private readonly Dictionary<Guid, ICustomOnlineApplication> _custom = new Dictionary<Guid, ICustomOnlineApplication>();
        private readonly LiveApplication _live;
        private readonly ObjectManager _objects;
        private readonly Messages _messages;

        public OnlineManager(LiveApplication live, ObjectManager objects, Messages messages)
        {
            _live = live;
            _objects = objects;
            _messages = messages;
        }

        /// <summary>
        /// A custom online application when one is set, else the PLC's.
        /// </summary>
        public IOnlineApplication GetApplication(Guid applicationGuid)
        {
            ICustomOnlineApplication custom;
            if (_custom.TryGetValue(applicationGuid, out custom))
                return custom;
            return applicationGuid == _live.ApplicationGuid ? _live : null;
        }

        public void SetCustomOnlineApplication(Guid applicationGuid, ICustomOnlineApplication application)
        {
            application.Initialize((IOnlineApplicationObject)_objects.GetObject(applicationGuid).Object);
            _custom[applicationGuid] = application;
        }

        public void RemoveCustomOnlineApplication(Guid applicationGuid)
        {
            _custom.Remove(applicationGuid);
            Login(applicationGuid);
        }

        public IMonitoringExpression[] GetMonitoringExpressions(IOnlineVarRef[] varRefs) => varRefs.Cast<IMonitoringExpression>().ToArray();

        /// <summary>
        /// Points a stack local at the frame of the innermost call of its POU; false when the call
        /// stack holds none.
        /// </summary>
        public bool SetStackFrameInStackRelativeVarRef(IOnlineApplication application, IVarRef3 varRef)
        {
            StackRelativeAddress local = varRef.AddressInfo as StackRelativeAddress;
            if (local == null)
                return true;
            ICallStackEntry2 entry = application.CallStack.OfType<ICallStackEntry2>()
                .FirstOrDefault(e => e.LocationInformation != null && e.LocationInformation.CompiledPOU.SignatureId == local.SignatureID);
            if (entry == null)
                return false;
            local.BasePointer = entry.StackPointer;
            return true;
        }

        public void Login(Guid applicationGuid)
        {
            _messages.Print("online view: " + _objects.GetObject(applicationGuid).Name + " shows " + GetApplication(applicationGuid).GetType().Name);
        }
    }

    /// <summary>
    /// Prints every message; a prompt, or a modal dialog, takes the next queued answer, else the
    /// default (Cancel for a dialog).
    /// </summary>
    public class Messages : IMessageService, IMessageStorage, IMessageCategory, IDeviceLogDisplayService
    {
        private static Messages s_current;

        /// <summary>
        /// Answers the dialogs that the thread which starts the host shows.
        /// </summary>
        public Messages()
        {
            s_current = this;
            Application.Idle -= AnswerDialog;
            Application.Idle += AnswerDialog;
        }

        public Queue<PromptResult> Answers { get; } = new Queue<PromptResult>();
        public List<string> Lines { get; } = new List<string>();

        public void Print(string stLine)
        {
            Lines.Add(stLine);
            Console.WriteLine(stLine);
        }

        public void Error(string stMessage, string stMessageKey) => Print("error [" + stMessageKey + "]: " + stMessage);

        public void Warning(string stMessage, string stMessageKey) => Print("warning [" + stMessageKey + "]: " + stMessage);

        public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stMessageKey)
        {
            PromptResult result = Answers.Count > 0 ? Answers.Dequeue() : defaultResult;
            Print("prompt [" + stMessageKey + "]: " + stMessage + " -> " + result);
            return result;
        }

        public void AddMessage(IMessageCategory category, IMessage message) => Print("message (" + message.Severity + "): " + message.Text);

        public void DisplayImportedDeviceLog(Guid deviceGuid, string stLogger, ILoggerEntries[] entries)
        {
            Print("device log " + stLogger + ":");
            foreach (ILoggerEntries entry in entries)
                Print(string.Format("  {0} (format {1}) severity {2} {3} ({4}) info {5}: {6}", entry.Timestamp, entry.TimestampFormat, entry.Severity, entry.ComponentName, entry.ComponentId, entry.InfoId, entry.Text));
        }

        private static void AnswerDialog(object sender, EventArgs e)
        {
            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
            if (dialog == null || s_current == null)
                return;
            PromptResult answer = s_current.Answers.Count > 0 ? s_current.Answers.Dequeue() : PromptResult.Cancel;
            s_current.Print("dialog '" + dialog.Text + "': " + string.Join(" | ", dialog.Controls.Cast<Control>().Select(c => c.Text)) + " -> " + answer);
            dialog.DialogResult = answer == PromptResult.Yes ? DialogResult.Yes : answer == PromptResult.No ? DialogResult.No : DialogResult.Cancel;
        }
    }

    /// <summary>
    /// The target settings of the device, as the project's "setting" lines give them.
    /// </summary>
    public class TargetSettings : ITargetSettingsManager, ITargetSettingsRepository, ITargetSettings, ITargetSettingsProvider
    {
        private readonly Plant _plant;

        public TargetSettings(Plant plant)
        {
            _plant = plant;
        }

        public ITargetSettingsRepository Settings => this;

        public ITargetSettings GetTargetSettingsById(IDeviceIdentification deviceId) => this;

        public IRegisteredTargetSetting GetSetting(string stName) => new Setting(stName);

        private class Setting : IRegisteredTargetSetting
        {
            private readonly string _name;

            internal Setting(string stName)
            {
                _name = stName;
            }

            public string GetStringValue(ITargetSettings settings)
            {
                string stValue;
                ((TargetSettings)settings)._plant.Settings.TryGetValue(_name, out stValue);
                return stValue;
            }
        }
    }

    /// <summary>
    /// What the host's watch list monitors and writes.
    /// </summary>
    public class MonitoringExpression : IMonitoringExpression3, IOnlineVarRef
    {
        private byte[] _rawValue;

        public MonitoringExpression(IVarRef varRef)
        {
            VarRef = varRef;
        }

        public event OnlineVarRefEventHandler Changed;

        public IVarRef VarRef { get; }
        public VarRefState State { get; set; } = VarRefState.Updating;
        public object PreparedValue { get; set; }

        public byte[] RawValue
        {
            get { return _rawValue; }
            set
            {
                _rawValue = value;
                State = VarRefState.Good;
                Changed?.Invoke(this);
            }
        }

        public void ResumeMonitoring()
        {
        }

        public void SuspendMonitoring()
        {
        }
    }
}
