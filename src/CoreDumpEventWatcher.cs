/*
 * Reacts to two environment events once all system instances exist. After a compound login, it
 * asks the PLC of each logged-in application whether a core dump is stored there. If one is, it
 * posts a warning with the application name and dump date to the download messages. Before a
 * device update, it closes the open core dump when the active application runs on the device being
 * updated. The handlers are static and are attached only by OnAllSystemInstancesAvailable.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.CoreDump.Commands;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.OnlineCommands;

namespace PELTELOR.ElreVia.CoreDump
{
    [TypeGuid("{BF47EEEF-BA3F-461F-8541-10CD5FB648F5}")]
    [SystemInterface("PELTELOR.ElreVia.CoreDump.CoreDumpEventWatcher")]
    internal class CoreDumpEventWatcher : ISystemInstanceRequiresInitialization
    {
        public void OnAllSystemInstancesAvailable()
        {
            // The wrapper is kept in the static field, so this class keeps a reference to the
            // object whose event carries the handler.
            _svcLogin = APEnvironment.CreateLoginServiceWrapper();
            _svcLogin.CompoundLoginFinished += OnAfterSvcLogin;

            // When compiling a new version of the application the current logged in core dump
            // will be closed first.
            APEnvironment
                .DeviceMgr
                .DeviceUpdating += OnDeviceUpdating;
        }

        private static ILoginService _svcLogin;
        private static void OnAfterSvcLogin(
            object sender,
            LoginServiceEventArgs e)
        {
            foreach (Guid appGuid in e.ApplicationObjectGuids)
            {
                // A new uploader is made for each application guid; the dump date comes back
                // through the out parameter and is used only when the check returns true.
                CoreDumpUploader cd = new CoreDumpUploader(appGuid);
                DateTime date;
                if (cd.CheckCoreDumpAvailableOnPLC(out date))
                {
                    IMetaObjectStub appObject = APEnvironment
                        .ObjectMgr
                        .GetMetaObjectStub(
                            APEnvironment
                            .Engine
                            .Projects
                            .PrimaryProject
                            .Handle,
                            appGuid);

                    APEnvironment
                        .MessageStorage
                        .AddMessage(
                            APEnvironment.DownloadMessageCategory,
                            new CoreDumpOnlineMessage(
                                String.Format(Strings.MessageCoreDumpOnPlcAvailable,
                                appObject.Name,
                                date.ToString()),
                                Core.Messages.Severity.Warning));
                }
            }
        }

        private static void OnDeviceUpdating(
            object sender,
            DeviceCancelEventArgs e)
        {
            if (CoreDumpCommandHelper.CoreDumpIsLoaded(
                CoreDumpCommandHelper.ActiveAppObjectGuid))
            {
                Core.Online.IOnlineApplication app =
                    APEnvironment.OnlineMgr.GetApplication(
                    CoreDumpCommandHelper.ActiveAppObjectGuid);

                // Applications that are not OnlineApplication, or that belong to another device,
                // keep their core dump open.
                if (app is OnlineApplication
                    && (app as OnlineApplication).DeviceGuid == e.ObjectGuid)
                {
                    CoreDumpCommandHelper.CloseCoreDump();
                }
            }
        }
    }
}
