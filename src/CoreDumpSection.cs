/*
 * Base for the dump sections. It keeps the offset, size and TOC flags a section was listed with,
 * plus the shared reader. Each subclass does its own reading in Load.
 */
namespace PELTELOR.ElreVia.CoreDump
{
    internal abstract class CoreDumpSection : ICoreDumpSection
    {
        private readonly TocEntryFlags _flags;

        protected CoreDumpSection(SwappingBinaryReader binReader, TocEntryFlags flags, uint offset, uint size)
        {
            this.Offset = offset;
            this.Size = size;
            this._flags = flags;
            this.BinReader = binReader;
        }

        protected uint Size { get; }

        protected uint Offset { get; set; }

        protected SwappingBinaryReader BinReader { get; }

        /// <summary>
        /// True when any bit of flag is also set in the entry's flags.
        /// </summary>
        protected bool HasFlag(TocEntryFlags flag)
        {
            return (this._flags & flag) != 0;
        }

        public abstract void Load();

        public abstract string Description { get; }
    }
}
