using System;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// One TOCEntry of Type TOC_TAGS with a Tag, offset and size.
    /// </summary>
    internal class TOCEntry
    {
        private TOC_TAGS _tag;
        private TocEntryFlags _flags;
        private ICoreDumpSection _section;
        private bool _bLoadFailed;
        private int _pointerSize;
        private Guid _appGuid = Guid.Empty;

        internal TOCEntry(Guid appGuid, int pointerSize)
        {
            this._appGuid = appGuid;
            this._pointerSize = pointerSize;
        }

        internal void Load(SwappingBinaryReader binReader)
        {
            uint offset = 0;
            uint size = 0;
            long currentPos = -1;

            // Any failure marks this entry invalid instead of aborting the whole table, so the
            // remaining entries are still read.
            try // if anything went wrong while loading toc
            {
                this._flags = (TocEntryFlags)binReader.ReadByte();
                this._tag = (TOC_TAGS)binReader.MetaReadUInt32();
                offset = binReader.MetaReadUInt32(); //first entry for the decompression of the section
                size = binReader.MetaReadUInt32();  //entry for the decompression of the section

                // Each section seeks to its own offset to load; the position is saved so the next
                // TOC entry is read right after this one.
                currentPos = binReader.Position;   // section has to Load ifself, cause of en/decompression
                // An unknown tag leaves the section null, and the entry is kept without content.
                switch (this._tag)
                {
                    case TOC_TAGS.AREA_DATA:
                        _section = new MemoryAreaSection(binReader, _flags, offset, size, _pointerSize);
                        break;
                    case TOC_TAGS.CALLSTACK:
                        _section = new CallstackSection(binReader, _flags, offset, size, _appGuid);
                        break;
                    case TOC_TAGS.RAWSTACK:
                        _section = new RawStackSection(binReader, _flags, offset, size, _pointerSize);
                        break;
                    case TOC_TAGS.DEVICE_LOG:
                        _section = new DeviceLogSection(binReader, _flags, offset, size);
                        break;
                    case TOC_TAGS.MONITORING_CALL:
                        _section = new MonitoringCallSection(binReader, _flags, offset, size);
                        break;
                }

                if (_section != null)
                {
                    _section.Load();
                }

                binReader.Position = currentPos;
            }
            catch (Exception) // TOC-Entry is broken
            { // coreDump was broken, because of reconnect in middle of writing
                // When the entry itself was read, the reader goes back behind it, so the next entry
                // is read where it stands.
                _flags = TocEntryFlags.Invalid;
                _bLoadFailed = true;
                if (currentPos >= 0)
                    binReader.Position = currentPos;
            }
        }
        
        internal TOC_TAGS Tag
        {
            get { return _tag; }
        }

        internal ICoreDumpSection Section
        {
            get { return _section; }
        }

        internal bool Invalid
        {
            get { return (_flags & TocEntryFlags.Invalid) != 0; }
        }

        /// <summary>
        /// True when the entry or its section could not be read; Section is then only partly
        /// loaded, or null.
        /// </summary>
        internal bool LoadFailed
        {
            get { return _bLoadFailed; }
        }
    }
}
