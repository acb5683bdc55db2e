using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.CoreDump.Commands;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// Finds the core dump that the PLC holds for an application and uploads it next to the
    /// project.
    /// </summary>
    internal class CoreDumpUploader
    {
        private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly Guid _appGuid;

        /// <summary>
        /// For the active application.
        /// </summary>
        internal CoreDumpUploader()
            : this(CoreDumpCommandHelper.ActiveAppObjectGuid)
        {
        }

        internal CoreDumpUploader(Guid appGuid)
        {
            _appGuid = appGuid;
        }

        /// <summary>
        /// True when the PLC holds a core dump of the application; creation is then the time the
        /// PLC wrote it.
        /// </summary>
        internal bool CheckCoreDumpAvailableOnPLC(out DateTime creation)
        {
            string fileName;
            return ReadExistingFile(out fileName, out creation);
        }

        /// <summary>
        /// Uploads the PLC's core dump into the local dump file of the active application. False
        /// when the PLC holds none or the upload was cancelled, which leaves no file.
        /// </summary>
        internal bool UploadCoreDumpFromPLC()
        {
            string plcFileName;
            DateTime creation;
            if (!ReadExistingFile(out plcFileName, out creation))
            {
                APEnvironment.MessageService.Warning(Strings.NoDumpForActiveApp, "NoDumpForActiveApp");
                return false;
            }

            string fileName = CoreDumpCommandHelper.CreateCoreDumpFileName();
            bool uploaded = false;
            IProgressCallback progress = APEnvironment.Engine.StartLengthyOperation();
            try
            {
                progress.NextTask(Strings.FileTransferUpload);
                using (AuthFileStream file = AuthFile.Create(fileName))
                {
                    IFileUpload upload = CoreDumpCommandHelper.GetOnlineDevice(_appGuid).CreateFileUpload(file, plcFileName);
                    IAsyncResult result = upload.BeginUpload(null, null);
                    while (!result.IsCompleted && !progress.Aborting)
                    {
                        Application.DoEvents();
                    }
                    if (progress.Aborting)
                    {
                        upload.Cancel();
                        progress.NextTask(Strings.UploadCancel);
                    }
                    else
                    {
                        upload.EndUpload(result);
                        uploaded = true;
                    }
                }
            }
            finally
            {
                progress.Finish();
                if (!uploaded)
                {
                    AuthFile.Delete(fileName);
                }
            }

            if (uploaded)
            {
                APEnvironment.MessageStorage.AddMessage(APEnvironment.DownloadMessageCategory, new CoreDumpOnlineMessage(Strings.CoreDumpUploadFinished, Core.Messages.Severity.Information));
            }
            return uploaded;
        }

        /// <summary>
        /// Asks the PLC for the dump file of the application's session: the reply's file info
        /// holds name and creation date (seconds since 1970, UTC); an error tag means none.
        /// </summary>
        private bool ReadExistingFile(out string fileName, out DateTime creation)
        {
            fileName = null;
            creation = DateTime.MinValue;
            IOnlineApplication onlApp = CoreDumpCommandHelper.GetOnlineApplication(_appGuid);
            IOnlineDevice onlDevice = onlApp.OnlineDevice;
            ITaggedServiceWriter serviceWriter = onlDevice.CreateService((long)ServiceCommandGroups.COREDUMP, (int)ServiceCommands.GET_EXISTING_FILENAME);
            serviceWriter.AddDataTag((int)ServiceTags.TAG_APP_SESSIONID, ContentAlignment.Align40).Write(onlApp.ApplicationSessionId);
            foreach (IServiceTagReader reply in onlDevice.ExecuteService(serviceWriter))
            {
                if (reply.TagId == (int)ServiceTags.TAG_ERROR)
                    return false;
                if (reply.TagId == (int)ServiceTags.TAG_CORE_FILEINFO)
                {
                    foreach (IServiceTagReader tag in reply)
                    {
                        if (tag.TagId == (int)ServiceTags.TAG_CORE_FILENAME)
                            fileName = tag.ReadString();
                        else if (tag.TagId == (int)ServiceTags.TAG_CORE_FILE_CREATION_DATE)
                            creation = UNIX_EPOCH.AddSeconds(tag.ReadUInt()).ToLocalTime();
                    }
                }
            }
            return fileName != null;
        }
    }
}
