/*
 * Lets the project archive carry the core dump files that lie next to the primary project.
 * GetArchiveItemIds finds candidate files by name pattern. It keeps only those whose guid part
 * parses and whose header a CoreDumpReader accepts, and the bare file names serve as item ids.
 * SaveArchiveItem copies such a file into the archive stream. ExtractArchiveItem writes it back
 * beside the target project, after checking that the path stays inside that project's directory,
 * and asks before overwriting.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ProjectArchive;
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;
using System.IO;
using PELTELOR.ElreVia.Core;
using System;

namespace PELTELOR.ElreVia.CoreDump
{
    [TypeGuid("{91C10AF9-EB33-4D7D-8AA1-3803FAA43E75}")]
    internal class CoreDumpProjectArchive : IProjectArchiveCategory
    {
        #region Member Declarations
        /// <summary>
        /// 0x10000 is 65536 bytes per read; being static, every instance and both copy loops fill
        /// this same array.
        /// </summary>
        private static readonly byte[] s_buffer = new byte[0x10000];
        /// <summary>
        /// Parts of a file name split on '.' in the form project.name.ext.guid.core, counted from
        /// the end, so that dots in the project name do not move them; 2 holds the application guid.
        /// </summary>
        private const int FILENAME_PART = 4;
        private const int EXTENTION_PART = 3;
        private const int FROM_GUID_DUMP = 2;
        #endregion

        public CoreDumpProjectArchive()
        {
        }

        #region IProjectArchiveCategory Member
        public string Name
        {
            get { return Strings.ProjectArchiveCategory_Name; }
        }
        public string Description
        {
            get { return Strings.ProjectArchiveCategory_Desc; }
        }

        public bool SelectByDefault
        {
            get { return true; }
        }

        public IEnumerable<string> GetArchiveItemIds(int nProjectHandle)
        {
            string stSearchPattern = null;
            const string EXTENTION = ".core";

            // Without an open primary project there is nothing to search, and an empty array is
            // returned.
            if (APEnvironment.Engine.Projects.PrimaryProject != null)
            {
                LList<string> names = new LList<string>();
                //Get all .core files from the path
                string stProjectPath = APEnvironment.Engine.Projects.PrimaryProject.Path;
                string stPathDirectory = Path.GetDirectoryName(stProjectPath);
                // For a project "Plant.project" the pattern is "Plant.*.*.*.core".
                stSearchPattern = 
                    Path.GetFileNameWithoutExtension(stProjectPath)
                    + ".*.*.*"
                    + EXTENTION;
                DirectoryInfo directory = new DirectoryInfo(stPathDirectory);
                foreach (FileInfo fileInfo in directory.GetFiles(stSearchPattern, SearchOption.TopDirectoryOnly))
                {
                    string[] split = fileInfo.Name.Split('.');
                    // A file whose part is not a guid is no dump of the project and is skipped.
                    Guid appGuid;
                    // Example: "Plant.Main.Trace.<guid>.core" splits into five parts, and index 5
                    // - 2 = 3 is the guid; the header check runs only after the guid parses.
                    if (Guid.TryParse(split[split.Length - FROM_GUID_DUMP], out appGuid) && IsValidDumpFile(Path.Combine(stPathDirectory, fileInfo.Name), appGuid))
                    {
                        names.Add(fileInfo.Name);
                    }
                }
                return names.ToArray();
            }
            return new string[0];
        }

        /// <summary>
        /// Tries to deserialize a dump file with a given app guid. 
        /// This made sure that this file is really a valid dump file. 
        /// </summary>
        /// <param name="path">The full path to the dump file.</param>
        /// <param name="appGuid">The guid of the app to load.</param>
        /// <returns>Whether the file denoted by the given path is a valid dump file for the given app guid.</returns>
        private bool IsValidDumpFile(string path, Guid appGuid)
        {
            bool res = false;
            CoreDumpReader reader = null;
            try
            {
                reader = new CoreDumpReader(path, appGuid);
                reader.LoadHeaderOnly();
                // Only the header is read, and DumpIsForCompileContext decides the result; any
                // exception while opening or reading turns into false.
                res = reader.DumpIsForCompileContext();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Closed in every case, also after a failed header read; the reader stays null
                // only when the constructor threw.
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return res;
        }

        public string GetArchiveItemDisplayName(string stArchiveItemId)
        {
            string[] names = stArchiveItemId.Split('.');
            // For "Plant.Main.Trace.<guid>.core" this gives "Main.Trace", the fourth and third
            // parts from the end; an id with fewer than four parts throws
            // IndexOutOfRangeException.
            return names[names.Length - FILENAME_PART] + "." + names[names.Length - EXTENTION_PART];
        }

        public void SaveArchiveItem(int nProjectHandle, string stArchiveItemId, Stream stream)
        {
            // The id is resolved against the directory of the primary project, where
            // GetArchiveItemIds found it.
            string stFullPath = Path.Combine(Path.GetDirectoryName(APEnvironment.Engine.Projects.PrimaryProject.Path), stArchiveItemId);
            AuthFileStream file = null;
            try
            {
                file = AuthFile.OpenRead(stFullPath);
                int nLength;
                // Reads until Read returns 0 at end of file, and writes only the bytes read in
                // each round.
                while ((nLength = file.Read(s_buffer, 0, s_buffer.Length)) > 0)
                {
                    stream.Write(s_buffer, 0, nLength);
                }
            }
            finally
            {
                if (file != null)
                {
                    file.Close();
                }
            }
        }

        public bool ExtractArchiveItem(string stProjectFilePath, string stArchiveItemId, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler)
        {
            string stDirectory = Path.GetDirectoryName(stProjectFilePath);
            string stFile = Path.Combine(stDirectory, stArchiveItemId);
            // Example: the directory "C:\P" with the id "..\x.core" resolves to "C:\x.core", which
            // lies outside and is rejected. A rooted id replaces the directory in Path.Combine and
            // is rejected the same way unless it lies below that directory.
            if (!IsInsideDirectory(stDirectory, stFile))
            {
                throw new ArgumentException("Archive item does not denote a file in the project directory.", "stArchiveItemId");
            }
            return FileWriteHelper(stFile, stream, notifyHandler);

        }

        private static bool IsInsideDirectory(string stDirectory, string stPath)
        {
            // A null or empty directory stands for the current directory.
            string stBase = Path.GetFullPath(string.IsNullOrEmpty(stDirectory) ? "." : stDirectory);
            // The trailing separator keeps "C:\P" from accepting "C:\Project2\x"; the prefix
            // comparison ignores case.
            if (!stBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                stBase += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(stPath).StartsWith(stBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Nothing is left to finish, since ExtractArchiveItem writes each item completely.
        /// </summary>
        public void FinishArchiveItems(string stProjectFilePath, string[] stArchiveItemIds)
        {
        }

        public static bool FileWriteHelper(string stFile, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler)
        {
            AuthFileStream file = null;
            try
            {
                PromptOverwriteResult promptOverWriteResult = PromptOverwriteResult.Overwrite;
                // Without a notify handler an existing file is overwritten without a prompt; a new
                // file needs no prompt at all.
                if (AuthFile.Exists(stFile) && notifyHandler != null)
                    promptOverWriteResult = notifyHandler.PromptOverwrite(stFile, null);

                if (promptOverWriteResult == PromptOverwriteResult.Overwrite)
                {
                    file = AuthFile.Create(stFile);

                    int nLength;
                    while ((nLength = stream.Read(s_buffer, 0, s_buffer.Length)) > 0)
                    {
                        file.Write(s_buffer, 0, nLength);
                    }
                    // Closed and cleared inside the try, so the finally block does not close it a
                    // second time.
                    file.Close();
                    file = null;
                }
                else if (promptOverWriteResult == PromptOverwriteResult.Skip)
                    return true;
                else if (promptOverWriteResult == PromptOverwriteResult.Cancel)
                    return false;
            }
            finally
            {
                if (file != null)
                {
                    file.Close();
                }
            }
            // Reached after a write, and also for any prompt result other than Overwrite, Skip and
            // Cancel, in which case nothing is written.
            return true;
        }
        #endregion
    }
}
