/*
 * Closes the loaded core dump, both as a standard command and as the batch command "coredump
 * close". It is enabled only while a core dump is loaded for the active application, it appears
 * outside context menus only, and it takes no batch arguments.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.OnlineCommands;

namespace PELTELOR.ElreVia.CoreDump.Commands
{
    /// <summary>
    /// Command to leave a core dump.
    /// </summary>
    [TypeGuid("{7B3BD753-4E10-4DFA-A71A-A4B2E640A5BC}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_close_core_dump.htm")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/cmd_close_core_dump.htm")]
    public class CloseCoreDumpCommand : IStandardCommand
    {
        /// <summary>
        /// Word sequence for the batch form of this command; BatchCommand returns this same array
        /// instance, and it is also handed to the too-many-arguments exception.
        /// </summary>
        static readonly string[] BATCH_COMMAND =
            new[] { "coredump", "close" };

        #region IStandardCommand Member
        public CloseCoreDumpCommand()
        {
        }

        public string[] CreateBatchArguments()
        {
            // No arguments are produced, matching ExecuteBatch, which accepts only an empty array.
            return new string[] { };
        }

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        public Guid Category { get { return OnlineCommandCategory.Guid; } }

        public string Name { get { return Strings.LeaveCoreDump_Name; } }

        public string Description { get { return Strings.LeaveCoreDump_Description; } }

        public string ToolTipText { get { return Name; } }

        public Icon SmallIcon { get { return null; } }

        public Icon LargeIcon { get { return SmallIcon; } }

        public bool Enabled
        {
            get { return CoreDumpCommandHelper.CoreDumpIsLoaded(CoreDumpCommandHelper.ActiveAppObjectGuid); }
        }

        public bool IsVisible(bool bContextMenu)
        {
            // Hidden when asked for a context menu, shown otherwise.
            return !bContextMenu;
        }

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null) { throw new ArgumentNullException("arguments"); }
            // Any argument is rejected: "coredump close x" gives one argument and throws with the
            // counts 1 and 0.
            if (arguments.Length > 0)
            {
                throw new Core.Commands.BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            }
            CoreDumpCommandHelper.CloseCoreDump();
        }
        #endregion
    }
}
