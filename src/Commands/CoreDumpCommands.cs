/*
 * Implements the menu and batch commands that create a core dump of the active application on the
 * controller, upload a dump the controller already holds, load a dump file in place of the live
 * connection, and show the device log stored in a loaded dump. Each command finds its target
 * through CoreDumpCommandHelper.ActiveAppObjectGuid and asks the helper whether the application's
 * online state allows the action. Loading registers an OnlineApplication built from the dump file
 * as the custom online application for that GUID and logs it in. The enable checks later recognise
 * a loaded dump by that type and by the CoreDumpLoaded state bit. Creating, checking an uploaded
 * dump and the default choice when loading all use one local path per application, built by
 * CreateCoreDumpFileName.
 */
using System;
using System.Drawing;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceCommunicationEditor;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.CoreDump.Commands
{
    /// <summary>
    /// Static helpers shared by the command classes below: the state checks behind their Enabled
    /// properties, the interactive create and upload flow, and lookups of names, paths and versions
    /// for the active application.
    /// </summary>
    abstract class CoreDumpCommandHelper
    {
        /// <summary>
        /// Treats the application as a loaded dump when the registered online application is an
        /// OnlineApplication and is logged in. OnlineApplication is the type LoadCoreDumpCommand
        /// registers for a dump file.
        /// </summary>
        public static bool CoreDumpIsLoaded(Guid appGuid)
        {
            IOnlineApplication oa = APEnvironment.OnlineMgr.GetApplication(appGuid);
            return oa is OnlineApplication && oa.IsLoggedIn;
        }

        /// <summary>
        /// Returns false for an empty GUID or when no online application exists. Otherwise it
        /// returns true only while the application is not logged in, so a dump can be loaded only
        /// in place of an offline connection.
        /// </summary>
        public static bool CanLoadCoreDump(Guid appGuid)
        {
            if (appGuid != Guid.Empty)
            {
                IOnlineApplication oa = GetOnlineApplication(appGuid);
                if (oa == null)
                    return false;
                return (! CoreDumpIsLoaded(appGuid)) && (!oa.IsLoggedIn);
            }
            return false;
        }

        /// <summary>
        /// Enables dump creation only while logged in with the CoreDumpLoaded bit of OperatingState
        /// clear, so the command is off while a dump file is open.
        /// </summary>
        internal static bool CreateCommandEnabled(Guid appGuid)
        {
            if (appGuid != Guid.Empty)
            {
                IOnlineApplication oa = GetOnlineApplication(appGuid);
                if (oa == null)
                    return false;
                return (oa.IsLoggedIn && (((int)(oa.OperatingState & OperatingState.CoreDumpLoaded)) == 0)); 
            }
            return false;
        }

        /// <summary>
        /// Stricter than CreateCommandEnabled, and checked again right before a new dump is
        /// created. The application's CodeId must equal the first id from GetDownloadIds and its
        /// DataId the second, with the application logged in. It must also be in Run or Stop, or
        /// have the InResetStop bit set. For example, a logged-in application in Run whose CodeId
        /// differs from the first download id yields false.
        /// </summary>
        internal static bool CanCreateCoreDump(Guid appGuid)
        {
            if (appGuid != Guid.Empty)
            {
                bool appStateValid = false;
                IOnlineApplication oa = GetOnlineApplication(appGuid);
                if (oa == null)
                    return false;
                Guid codeId = oa.CodeId;
                Guid dataId;
                Guid downloadedDataId;
                Guid downloadedCodeId = oa.DataId;
                APEnvironment.LanguageModelMgr.GetDownloadIds(appGuid, out dataId, out downloadedDataId);
                bool downloadIdsOk = (codeId == dataId && downloadedCodeId == downloadedDataId) ? oa.IsLoggedIn : false;
                appStateValid = (oa.ApplicationState == ApplicationState.Run ||
                                oa.ApplicationState == ApplicationState.Stop) ||
                                ((oa.OperatingState & OperatingState.InResetStop) != 0);
                return downloadIdsOk && appStateValid;
            }
            return false;
        }

        /// <summary>
        /// Asks the uploader whether the controller already holds a dump. If it does, the creation
        /// dialog shows the dump's timestamp and the user's choice is returned; otherwise CreateNew
        /// is returned without asking.
        /// </summary>
        private static CoreDumpCreationDialog.Result QueryCoreDumpAction(CoreDumpUploader coreDumpUploader)
        {
            DateTime coreDumpCreationTimestamp;
            if (coreDumpUploader.CheckCoreDumpAvailableOnPLC(out coreDumpCreationTimestamp))
            {
                String messageBoxText = String.Format(Strings.PromptLoadExistingDump, coreDumpCreationTimestamp);
                CoreDumpCreationDialog.Result userResult = CoreDumpCreationDialog.ShowDialog(APEnvironment.FrameForm, messageBoxText);
                if (userResult == CoreDumpCreationDialog.Result.Cancel)
                    return CoreDumpCreationDialog.Result.Cancel;

                return userResult;
            }

            return CoreDumpCreationDialog.Result.CreateNew;
        }

        /// <summary>
        /// Entry point of the interactive flow used by both create commands. While the
        /// CoreDumpCreationInProgress bit is set it shows a warning and returns false. Otherwise it
        /// uploads the existing dump or creates a new one, depending on QueryCoreDumpAction; Cancel
        /// and any other dialog result return false.
        /// </summary>
        internal static bool CreateCoreDumpInteractive()
        {
            IOnlineApplication app = GetOnlineApplication(ActiveAppObjectGuid);
            if ((app.OperatingState & OperatingState.CoreDumpCreationInProgress) != 0)
            {
                APEnvironment.MessageService.Warning(Strings.CoreDumpCreationInProgress, "CoreDumpCreationInProgress");
                return false;
            }

            // The same uploader instance serves the availability check and the later upload.
            CoreDumpUploader coreDumpUploader = new CoreDumpUploader();

            CoreDumpCreationDialog.Result userResult = QueryCoreDumpAction(coreDumpUploader);
            switch(userResult)
            {
                case CoreDumpCreationDialog.Result.LoadExisting:
                    return LoadExistingCoreDumpInteractive(coreDumpUploader);
                case CoreDumpCreationDialog.Result.CreateNew:
                    return CreateNewCoreDumpInteractive();
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Rechecks the stricter CanCreateCoreDump and shows an error instead of creating when it
        /// fails. On success it asks whether monitorable data should be included, with No as the
        /// default, and writes the dump to the path from CreateCoreDumpFileName.
        /// </summary>
        private static bool CreateNewCoreDumpInteractive()
        {
            if (CanCreateCoreDump(ActiveAppObjectGuid))
            {
                PromptResult userWantsMonitorableProperties =
                                        APEnvironment.MessageService.Prompt
                                        (Strings.PromptIncludeMonitorableData, PromptChoice.YesNo, PromptResult.No, "PromptIncludeMonitorableData");
                bool retValue = (new CoreDumpCreator(ActiveAppObjectGuid) { IncludeMonitorableProperties = (userWantsMonitorableProperties == PromptResult.Yes) }).CreateAndStore(CreateCoreDumpFileName());
                return retValue;
            }
            else
            {
                APEnvironment.MessageService.Error(Strings.WrongStateForDumpCreation, "WrongStateForDumpCreation");
            }
            return false;
        }

        /// <summary>
        /// Uploads the controller's dump, then opens the file at the path CreateCoreDumpFileName
        /// builds and reads only its header to test whether it matches the current compile context.
        /// The finally block closes the reader even when reading the header throws. A failed upload
        /// shows an error and returns false.
        /// </summary>
        private static bool LoadExistingCoreDumpInteractive(CoreDumpUploader coreDumpUploader)
        {
            if(coreDumpUploader.UploadCoreDumpFromPLC())
            {
                String coreDumpFileName = CreateCoreDumpFileName();

                CoreDumpReader cdr = new CoreDumpReader(coreDumpFileName, ActiveAppObjectGuid);
                bool dumpIsConsistent;
                try
                {
                    cdr.LoadHeaderOnly();
                    dumpIsConsistent = cdr.DumpIsForCompileContext();
                }
                finally
                {
                    cdr.Close();
                }

                if (!dumpIsConsistent)
                {
                    APEnvironment.MessageService.Warning(Strings.AppMoreRecentThanDump, "AppMoreRecentThanDump");
                    // A dump taken from an older build of the application is deleted after the
                    // warning, and the method returns false because no dump was kept.
                    AuthFile.Delete(coreDumpFileName);
                }

                return dumpIsConsistent;
            }
            else
            {
                APEnvironment.MessageService.Error(Strings.UploadingDumpFailed, "UploadingDumpFailed");
                return false;
            }
        }

        /// <summary>
        /// Closes the dump behind the active application, and the finally block always unregisters
        /// the custom online application. Any exception from closing is swallowed, including the
        /// one raised when the registered application is not an OnlineApplication and the cast
        /// yields null, so unregistering still happens.
        /// </summary>
        internal static void CloseCoreDump()
        {
            Guid appGuid = ActiveAppObjectGuid;
            if (appGuid != Guid.Empty)
            {
                OnlineApplication coreDumpOnlineApplication = APEnvironment.OnlineMgr.GetApplication(appGuid) as OnlineApplication;
                try
                {
                    coreDumpOnlineApplication.CloseCoreDump();
                }
                catch { }
                finally
                {
                    APEnvironment.OnlineMgr.RemoveCustomOnlineApplication(appGuid);
                }
            }
        }

        internal static IOnlineApplication GetOnlineApplication(Guid appObjectGuid)
        {
            return APEnvironment.OnlineMgr.GetApplication(appObjectGuid);
        }

        internal static IOnlineDevice GetOnlineDevice(Guid appGuid)
        {
            return GetOnlineApplication(appGuid)?.OnlineDevice;
        }

        /// <summary>
        /// Walks up the object tree from the application's parent and returns the first ancestor
        /// whose object type implements IDeviceObject. For an application below a folder below a
        /// device, the loop passes the folder and returns the device's GUID. Reaching the top of
        /// the tree without a match returns Guid.Empty.
        /// </summary>
        internal static Guid GetDeviceObjectGuid(int nProjectHandle, Guid applicationGuid)
        {
            IMetaObjectStub metaobj = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, applicationGuid);
            while (metaobj.ParentObjectGuid != Guid.Empty)
            {
                metaobj = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, metaobj.ParentObjectGuid);
                if(typeof(IDeviceObject).IsAssignableFrom(metaobj.ObjectType))
                {
                    return metaobj.ObjectGuid;
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Returns String.Empty rather than null when no stub is found; the file name builders
        /// treat that as a missing name.
        /// </summary>
        internal static string GetObjectName(Int32 nProjectHandle, Guid objectGuid)
        {
            IMetaObjectStub metaobj = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
            if(metaobj != null)
                return metaobj.Name;
            return String.Empty;
        }

        /// <summary>
        /// GUID of the primary project's active application. It is Guid.Empty when no project is
        /// open or when the lookup throws.
        /// </summary>
        internal static Guid ActiveAppObjectGuid
        {

            get
            {
                try
                {
                    IProject primaryProject = APEnvironment.Engine.Projects.PrimaryProject;
                    return primaryProject != null? primaryProject.ActiveApplication : Guid.Empty;
                }
                catch
                {
                    return Guid.Empty;
                }
            }
        }

        /// <summary>
        /// Builds the local dump path next to the project file. A project at C:\Work\Line1.project
        /// with device PLC1 and application App gives C:\Work\Line1.PLC1.App.&lt;application
        /// GUID&gt;.core, with the GUID in its default hyphenated form. Returns null when no
        /// project is open or when either name is empty.
        /// </summary>
        internal static String CreateCoreDumpFileName()
        {
            String fileName = null; ;

            const string COREDUMPSUFFIX = ".core";
            //new Core dump naming conception : [prjName].[deviceName].[appName].[appId].core
            IProject primaryActiveProject = APEnvironment.Engine.Projects.PrimaryProject;
            if (primaryActiveProject != null)
            {
                string projectPath = APEnvironment.Engine.Projects.PrimaryProject.Path;
                string projectPathDir = Path.GetDirectoryName(projectPath);
                string projectPathName = Path.GetFileNameWithoutExtension(projectPath);

                string appName = GetObjectName(primaryActiveProject.Handle, ActiveAppObjectGuid);
                string deviceName = GetObjectName(primaryActiveProject.Handle, GetDeviceObjectGuid(primaryActiveProject.Handle, ActiveAppObjectGuid));
                if (!String.IsNullOrEmpty(deviceName) && !String.IsNullOrEmpty(appName))
                {
                    fileName = projectPathDir + '\\' +
                        projectPathName + '.' +
                        deviceName + '.' +
                        appName + '.' +
                        APEnvironment.Engine.Projects.PrimaryProject.ActiveApplication.ToString() + COREDUMPSUFFIX;
                }
            }

            return fileName;
        }

        /// <summary>
        /// Name the dump carries on the controller: only the application name plus .core, for
        /// example App.core. Returns null when no project is open or the name is empty.
        /// </summary>
        internal static String CreateCoreDumpFileNameOnPLC()
        {
            String fileName = null; ;

            const string COREDUMPSUFFIX = ".core";
            IProject primaryActiveProject = APEnvironment.Engine.Projects.PrimaryProject;
            if (primaryActiveProject != null)
            {
                string appName = GetObjectName(primaryActiveProject.Handle, ActiveAppObjectGuid);
                if (!String.IsNullOrEmpty(appName))
                {
                    fileName = appName + COREDUMPSUFFIX;
                }
            }

            return fileName;
        }
        internal static Version GetRuntimeVersion(Guid appGuid)
        {
            IProject primaryProject = APEnvironment.Engine.Projects.PrimaryProject;
            if(primaryProject == null)
            {
                return new Version(0,0,0,0);
            }

            Guid deviceGuid = GetDeviceObjectGuid(primaryProject.Handle, appGuid);
            var deviceMetaObject = APEnvironment.ObjectMgr.GetObjectToRead(primaryProject.Handle, deviceGuid);
            if (deviceMetaObject == null)
            {
                return new Version(0, 0, 0, 0);
            }
            IDeviceObject deviceObject = deviceMetaObject.Object as IDeviceObject;
            if (deviceObject == null)
            {
                return new Version(0, 0, 0, 0);
            }

            var targetSettings = APEnvironment.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceObject.DeviceIdentification);

            string verStr = LocalTargetSettings.RuntimeVersion.GetStringValue(targetSettings);
            Version runtimeVersion = null;
            try
            {
                runtimeVersion = new Version(verStr);
            }
            catch
            {
            }

            if (runtimeVersion != null)
                return runtimeVersion;


            return new Version(0, 0, 0, 0);

        }
    }

    /// <summary>
    /// Command to create a core dump of the current application 
    /// or to upload a core dump already present on the PLC.
    /// </summary>
    [TypeGuid("{98E47539-7806-42D2-80A2-3A052944D468}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_FENVAVEL_cmd_create_core_dump.htm")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/cmd_create_core_dump.htm")]
    public class CreateCoreDumpCommand : IStandardCommand   
    {
        #region IStandardCommand implementation
        public string[] CreateBatchArguments()
        {
            return new string[] { };
        }

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        public Guid Category
        {
            get { return OnlineCommandCategory.Guid; }
        }

        public string Name
        {
            get { return Strings.CreateCoreDump_Name; }
        }

        public string Description
        {
            get { return Strings.CreateCoreDump_Description; }
        }

        public string ToolTipText
        {
            get { return Name; }
        }

        public Icon SmallIcon
        {
            get { return null; }
        }

        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        /// <summary>
        /// Follows CreateCommandEnabled, so the command is available only while logged in and no
        /// dump is loaded.
        /// </summary>
        public bool Enabled
        {
            get { return CoreDumpCommandHelper.CreateCommandEnabled(CoreDumpCommandHelper.ActiveAppObjectGuid); }
        }

        /// <summary>
        /// Every command in this file is shown in menus and toolbars but never in context menus.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu; 
        }
        #endregion  // IStandardCommand implementation

        /// <summary>
        /// Batch path "coredump create"; ExecuteBatch accepts zero or one argument.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "coredump", "create" };

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        /// <summary>
        /// Without arguments this runs the same interactive flow as the menu. "--force-upload"
        /// uploads without prompts, but only when the controller reports a dump. "--force-create"
        /// creates a new dump without the CanCreateCoreDump check or the monitorable-data prompt,
        /// leaving IncludeMonitorableProperties at the creator's default. Any other single argument
        /// does nothing.
        /// </summary>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");

            if (arguments.Length > 1)
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 1);
                       
            if (arguments.Length == 1)
            {
                string forcedMode = arguments[0];
                if (forcedMode == "--force-upload")
                {
                    CoreDumpUploader coreDumpUploader = new CoreDumpUploader();
                    DateTime coreDumpCreationTimestamp;
                    if (coreDumpUploader.CheckCoreDumpAvailableOnPLC(out coreDumpCreationTimestamp))
                        coreDumpUploader.UploadCoreDumpFromPLC();
                }
                else if (forcedMode == "--force-create")
                {
                    CoreDumpCreator coreDumpCreator = new CoreDumpCreator(CoreDumpCommandHelper.ActiveAppObjectGuid);
                    coreDumpCreator.CreateAndStore(CoreDumpCommandHelper.CreateCoreDumpFileName());
                }
            }
            else
            {
                CoreDumpCommandHelper.CreateCoreDumpInteractive();
            }
        }
    }

    /// <summary>
    /// Combines dump creation with a project archive. It runs the interactive dump flow and, if
    /// that returns true, the archive command found under the batch path "file archive save".
    /// </summary>
    [TypeGuid("{C06CEF7E-739C-4E19-9C3F-66792BEA703B}")]
    public class CreatePlcCrashReportCommand : IStandardCommand
    {
        #region IStandardCommand implementation
        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        public Guid Category
        {
            get { return OnlineCommandCategory.Guid; }
        }

        public string Name
        {
            get { return Strings.CreatePlcCrashReport_Name; }
        }

        public string Description
        {
            get { return Strings.CreatePlcCrashReport_Description; }
        }

        public string ToolTipText
        {
            get { return Name; }
        }

        public Icon SmallIcon
        {
            get { return null; }
        }

        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public bool Enabled
        {
            // Requires both dump creation and the archive command to be enabled; visibility
            // likewise follows the archive command.
            get { return CoreDumpCommandHelper.CreateCommandEnabled(CoreDumpCommandHelper.ActiveAppObjectGuid) && CreateProjectArchiveCommand.Enabled; }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu && CreateProjectArchiveCommand.IsVisible(bContextMenu);
        }
        #endregion  // IStandardCommand implementation

        private static readonly string[] BATCH_COMMAND = new string[] { "coredump", "create_plc_crash_report" };

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        public string[] CreateBatchArguments()
        {
            return new string[] { };
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");

            if (arguments.Length > 1)
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 1);

            // The finally block finishes the lengthy-operation callback even when dump creation or
            // archiving throws. The archive step is skipped when the dump flow returns false or
            // the user has aborted.
            IProgressCallback cb = APEnvironment.Engine.StartLengthyOperation();
            try
            {
                if (CoreDumpCommandHelper.CreateCoreDumpInteractive())
                {
                    if(!cb.Aborting)
                    {
                        CreateProjectArchiveCommand.ExecuteBatch(new string[] { });
                    }
                }
            }
            finally
            {
                cb.Finish();
            }
        }

        /// <summary>
        /// Looked up from the command manager on every access, not cached.
        /// </summary>
        private ICommand CreateProjectArchiveCommand
        {
            get
            {
                return APEnvironment.Engine.CommandManager.GetBatchCommand( new string[] { "file", "archive", "save" } );
            }
        }
    }

    /// <summary>
    /// Command to load a core dump of the current application 
    /// from a file
    /// </summary>
    [TypeGuid("{09378F3A-5156-4EF1-85AE-9D06B5E5A6EF}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_fenvavel_cmd_load_core_dump.htm")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/cmd_load_core_dump.htm")]
    public class LoadCoreDumpCommand : IStandardCommand
    {
        #region IStandardCommand implementation
        public string[] CreateBatchArguments()
        {
            return new string[] { };
        }

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        public Guid Category
        {
            get { return OnlineCommandCategory.Guid; }
        }

        public string Name
        {
            get { return Strings.LoadCoreDump_Name; }
        }

        public string Description
        {
            get { return Strings.LoadCoreDump_Description; }
        }

        public string ToolTipText
        {
            get { return Name; }
        }

        public Icon SmallIcon
        {
            get { return null; }
        }

        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public bool Enabled
        {
            // Enabled only while the application is offline; see CanLoadCoreDump.
            get { return CoreDumpCommandHelper.CanLoadCoreDump(CoreDumpCommandHelper.ActiveAppObjectGuid); }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu; 
        }
        #endregion  // IStandardCommand implementation

        private static readonly string[] BATCH_COMMAND = new string[] { "coredump", "load" };

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        /// <summary>
        /// An optional single argument is the dump file path and skips the interactive file choice.
        /// Before the up-to-date check, the project load is finished and queued library precompile
        /// contexts are processed; answering No to the not-up-to-date prompt then aborts. The dump
        /// is opened as an OnlineApplication, registered as the custom online application for the
        /// GUID and logged in. Only a successful login triggers the UI login.
        /// </summary>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");

            if (arguments.Length > 1)
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 1);

            Guid appGuid = CoreDumpCommandHelper.ActiveAppObjectGuid;
            if (appGuid != Guid.Empty)
            {
                APEnvironment.ObjectMgr.FinishLoadProject(APEnvironment.Engine.Projects.PrimaryProject.Handle);
                APEnvironment.LanguageModelMgr.ProcessQueuedLibraryPreCompileContexts(true);
                if (UseCoreDumpDespiteAppNotUpToDate(appGuid) == PromptResult.No)
                    return;

                string coreDumpFileName = null;
                if (arguments.Length == 1)
                {
                    coreDumpFileName = arguments[0];
                }
                else
                {
                    coreDumpFileName = ChooseDumpFileInteractive();
                }
                
                if (coreDumpFileName != null)
                {
                    OnlineApplication oa = new OnlineApplication(coreDumpFileName);
                    APEnvironment.OnlineMgr.SetCustomOnlineApplication(appGuid, oa);
                    if (oa.Login(false))
                    {
                        APEnvironment.OnlineUIMgr.Login(appGuid);
                    }
                    else
                    {
                        // A failed login closes the dump and unregisters it, so no dump-backed
                        // application stays registered for this GUID.
                        oa.CloseCoreDump();
                        APEnvironment.OnlineMgr.RemoveCustomOnlineApplication(appGuid);
                    }
                }
            }
        }

        /// <summary>
        /// Asks only when the downloaded application is not up to date, with No as the default;
        /// otherwise returns Yes without a prompt.
        /// </summary>
        private PromptResult UseCoreDumpDespiteAppNotUpToDate(Guid appGuid)
        {
            if(!APEnvironment.LMServiceProvider.DownloadedApplicationService.IsUpToDate(appGuid))
            {
                return APEnvironment.MessageService.Prompt(Strings.LoadDump_AppNotUpToDate, PromptChoice.YesNo, PromptResult.No, "AppNotUpToDate");
            }
            return PromptResult.Yes;
        }

        /// <summary>
        /// When the default dump file for the application exists, offers it together with its last
        /// write time. Yes, the default, keeps it, No opens the file dialog, and Cancel returns
        /// null. When there is no default path or no file at it, the dialog opens directly.
        /// </summary>
        private String ChooseDumpFileInteractive()
        {
            String corDumpFileName = CoreDumpCommandHelper.CreateCoreDumpFileName();
            FileInfo fi = (corDumpFileName != null) ? new FileInfo(corDumpFileName) : null;
            if (fi != null && fi.Exists)
            {
                PromptResult dialogResult = APEnvironment.MessageService.Prompt(String.Format(Strings.OpenExistingCoreDump, fi.LastWriteTime), PromptChoice.YesNoCancel, PromptResult.Yes, "OpenExistingCoreDump");
                if (dialogResult == PromptResult.No)
                {
                    corDumpFileName = ChooseCoreDumpFileDialog();
                }
                else if (dialogResult == PromptResult.Cancel)
                {
                    corDumpFileName = null;
                }
            }
            else
            {
                corDumpFileName = ChooseCoreDumpFileDialog();
            }
            return corDumpFileName;
        }

        /// <summary>
        /// Returns the chosen .core path, or null when the dialog is not confirmed with OK.
        /// </summary>
        private String ChooseCoreDumpFileDialog()
        {
            using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
            {
                dialog.DefaultExt = ".core";
                dialog.Filter = "Core-Dump files (*.core)|*.core";
                if (dialog.ShowDialog(APEnvironment.FrameForm) == System.Windows.Forms.DialogResult.OK)
                {
                    return dialog.FileName;
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Command to display the device log contained 
    /// in the loaded core dump
    /// </summary>
    [TypeGuid("{777FA26B-DBE6-434E-A72D-00CA7FF0907F}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_fenvavel_cmd_load_device_log_from_core_dump.htm")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/cmd_load_device_log_from_core_dump.htm")]
    public class LoadDeviceLogFromCoreDumpCommand : IStandardCommand
    {
        #region IStandardCommand implementation
        public string[] CreateBatchArguments()
        {
            return new string[] { };
        }

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        public Guid Category
        {
            get { return OnlineCommandCategory.Guid; }
        }

        public string Name
        {
            get { return Strings.LoadDeviceLogFromCoreDump_Name; }
        }

        public string Description
        {
            get { return Strings.LoadDeviceLogFromCoreDump_Description; }
        }

        public string ToolTipText
        {
            get { return Name; }
        }

        public Icon SmallIcon
        {
            get { return null; }
        }

        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public bool Enabled
        {
            // Enabled only while a dump is loaded; ExecuteBatch relies on this when it casts the
            // registered application to OnlineApplication.
            get { return CoreDumpCommandHelper.CoreDumpIsLoaded(CoreDumpCommandHelper.ActiveAppObjectGuid); }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu; 
        }
        #endregion  // IStandardCommand implementation

        private static readonly string[] BATCH_COMMAND = new string[] { "coredump", "loadlog" };

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        /// <summary>
        /// Takes no arguments. Reads the DEVICE_LOG section from the loaded dump's reader and
        /// passes its logger entries to the device log display service, under the GUID of the
        /// application's device. A missing or differently typed section and a missing display
        /// service each end in an error message.
        /// </summary>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");

            if (arguments.Length > 0)
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

            Guid appGuid = CoreDumpCommandHelper.ActiveAppObjectGuid;
            if (appGuid != Guid.Empty)
            {
                ICoreDumpSection coreDumpSection = (APEnvironment.OnlineMgr.GetApplication(appGuid) as OnlineApplication).CoreDumpReader.GetSection(TOC_TAGS.DEVICE_LOG);
                DeviceLogSection coreDumpLogSection = coreDumpSection as DeviceLogSection;
                if (coreDumpLogSection != null)
                {
                    IDeviceLogDisplayService devLogDisplayService = APEnvironment.DeviceLogDisplayServiceOrNull;
                    if (devLogDisplayService != null)
                    {
                        Guid deviceGuid = CoreDumpCommandHelper.GetDeviceObjectGuid(APEnvironment.Engine.Projects.PrimaryProject.Handle, appGuid);
                        devLogDisplayService.DisplayImportedDeviceLog(deviceGuid, Strings.LoggerAll, coreDumpLogSection.LoggerEntries);
                    }
                    else
                    {
                        APEnvironment.MessageService.Error(Strings.DevLogDisplayServiceNotAvailable, "DevLogDisplayServiceNotAvailable");
                    }
                }
                else
                {
                    APEnvironment.MessageService.Error(Strings.CoreDumpDoesNotContainDeviceLog, "CoreDumpDoesNotContainDeviceLog");
                }
            }
        }
    }

    [TypeGuid("{AE822353-0192-4008-BEF3-8CF9031D41DC}")]
    public class OnlineCommandCategory : ICommandCategory
    {
        public string Text
        {
            // Text and Description are looked up by resource key on each access.
            get { return APEnvironment.Engine.ResourceManager.GetString(typeof(Strings), "CoredumpCommandCategory_Name"); }
        }

        public string Description
        {
            get { return APEnvironment.Engine.ResourceManager.GetString(typeof(Strings), "CoredumpCommandCategory_Description"); }
        }

        public static Guid Guid
        {
            get
            {
                // Reads this class's own TypeGuid attribute by reflection on each call; every
                // command above returns this value as its Category.
                return ((TypeGuidAttribute)typeof(OnlineCommandCategory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }
    }
}
