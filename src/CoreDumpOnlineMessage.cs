/*
 * Carries a free-standing message text with a severity and points to no source location: Position
 * and ProjectHandle are -1, Length and PositionOffset are 0, and ObjectGuid is empty.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.CoreDump
{
    [TypeGuid("{98CFD791-C555-45C5-A6C4-33332A865968}")]
    public class CoreDumpOnlineMessage : IMessage
    {
        #region Construction
        /// <summary>
        /// Leaves Text null and Severity at its default, because both are get-only and only the
        /// other constructor sets them.
        /// </summary>
        internal CoreDumpOnlineMessage()
        {
        }

        public CoreDumpOnlineMessage(
            string stMessage, 
            Core.Messages.Severity severity)
        {
            Text = stMessage;
            Severity = severity;
        }
        #endregion

        #region IMessage Member
        public short Length { get { return 0; } }

        public long Position { get { return -1; } }

        public Core.Messages.Severity Severity { get; }

        public Guid ObjectGuid { get { return Guid.Empty; } }

        public short PositionOffset { get { return 0; } }

        public string Text { get; }

        public int ProjectHandle { get { return -1; } }

        #endregion
    }
}
