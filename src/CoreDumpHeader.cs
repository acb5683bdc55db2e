/*
 * Reads the dump header in one pass from a BinaryReader: a two-byte version, one flag byte and two
 * 16-byte ids, 35 bytes in all, in that order. Load must run before the properties are used. Until
 * then the flags read false and both ids are Guid.Empty.
 */
using System;
using System.IO;

namespace PELTELOR.ElreVia.CoreDump
{
    internal class CoreDumpHeader : ICoreDumpHeader
    {
        private            BinaryReader binReader = null;

        private            int      _version = 0;

        private            byte     _flags = 0x00;

        private            Guid     _codeId = Guid.Empty;
        private            Guid     _dataId = Guid.Empty;

        internal CoreDumpHeader() { }

        internal void Load(BinaryReader binReader)
        {
            this.binReader = binReader;
            ReadVersion();
            ReadFlags();
            ReadDownloadIds();
        }
        
        private void ReadVersion()
        {
            byte v1 = this.binReader.ReadByte();
            byte v2 = this.binReader.ReadByte();

            // The first byte is the high byte, whatever byte order the dump uses: bytes 0x01, 0x02
            // give 0x0102, which is 258.
            _version = v1 << 8;
            _version = _version | v2;
        }

        private void ReadFlags()
        {
            _flags = this.binReader.ReadByte();
        }

        private void ReadDownloadIds()
        {
            // Guid(byte[]) throws when fewer than 16 bytes remain at the end of the stream.
            _codeId = new Guid(this.binReader.ReadBytes(16));
            _dataId = new Guid(this.binReader.ReadBytes(16));
        }

        // ICoreDumpHeader Members

        public bool MotorolaByteOrder
        {
            // Bit 0 of the flag byte marks big-endian data and bit 1 marks a dump taken at a
            // breakpoint, so a flag byte of 0x03 sets both.
            get { return (_flags & 0x01) != 0x00; }
        }

        public bool CreatedHaltingOnBreakpoint
        {
            get { return (_flags & 0x02) != 0x00; }
        }

        public Guid CodeId
        {
            get { return _codeId; }
        }

        public Guid DataId
        {
            get { return _dataId; }
        }
    }
}
