/*
 * Reads the device log section of a core dump back into logger entries. Load seeks to the
 * section's offset and reads a count and then the fields of each entry. The field order and widths
 * are those of CoreDumpCreator.WriteDeviceLog. The nested entry class keeps the format and
 * severity as enums, and the interface hands them out again as the raw numbers.
 */
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// The device log. Per entry: timestamp format (byte), timestamp, severity, component id,
    /// component name, info id, text.
    /// </summary>
    internal class DeviceLogSection : CoreDumpSection
    {
        internal DeviceLogSection(SwappingBinaryReader binReader, TocEntryFlags flags, uint offset, uint size)
            : base(binReader, flags, offset, size)
        {
        }

        /// <summary>
        /// An empty array until Load has run.
        /// </summary>
        internal ILoggerEntries[] LoggerEntries { get; private set; } = new ILoggerEntries[0];

        public override void Load()
        {
            // The reader is shared by all sections, so Load seeks to its own offset first.
            this.BinReader.Position = this.Offset;
            ILoggerEntries[] entries = new ILoggerEntries[this.BinReader.MetaReadInt32()];
            for (int i = 0; i < entries.Length; i++)
            {
                LoggerEntry entry = new LoggerEntry();
                // A single byte, written without Meta, so it is read without swapping.
                entry.Format = (TimeStampFormats)this.BinReader.ReadByte();
                entry.Timestamp = this.BinReader.MetaReadUInt64();
                // A number with no enum member is still kept, since the cast does not check it.
                entry.LogSeverity = (RuntimeLogSeverity)this.BinReader.MetaReadUInt32();
                entry.ComponentId = this.BinReader.MetaReadUInt32();
                // Possibly an empty string, which is what the creator writes when the device gave
                // no name.
                entry.ComponentName = this.BinReader.MetaReadString();
                entry.InfoId = this.BinReader.MetaReadUInt32();
                entry.Text = this.BinReader.MetaReadString();
                entries[i] = entry;
            }
            // The property is assigned only after every entry has been read, so a read that throws
            // leaves the previous entries in place.
            LoggerEntries = entries;
        }

        public override string Description
        {
            get { return Strings.SectionDescription_DeviceLog; }
        }

        private class LoggerEntry : ILoggerEntries
        {
            internal TimeStampFormats Format { get; set; }

            internal RuntimeLogSeverity LogSeverity { get; set; }

            public byte TimestampFormat => (byte)Format;

            public ulong Timestamp { get; set; }

            public uint Severity => (uint)LogSeverity;

            public uint ComponentId { get; set; }

            public string ComponentName { get; set; }

            public uint InfoId { get; set; }

            public string Text { get; set; }
        }
    }
}
