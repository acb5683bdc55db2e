/*
 * Holds one memory area of the dump. Load seeks to the section offset and reads the area index,
 * the content size and the start address, which is 4 or 8 bytes wide depending on pointer size. It
 * then decodes the compressed content into a buffer. Reads by area offset or by pointer are served
 * from that buffer, except at offsets overridden through WriteAddressValue, which are answered
 * from a dictionary. Pointers become area offsets by subtracting the start address.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.CoreDump
{
    internal class MemoryAreaSection : CoreDumpSection, IIECPointerDestination
    {
        /// <summary>
        /// Stays -1 until Load reads the index from the file.
        /// </summary>
        internal int AreaIndex { get; private set; } = -1;

        private readonly int _pointerSize;
        private          byte[] _data;
        private          uint _areaSize;
        /// <summary>
        /// Holds a uint or a ulong depending on pointer size, so later comparisons and Convert
        /// calls work with either width.
        /// </summary>
        private          dynamic _areaStartAddress = 0;
        private readonly ICompression _compression = new RLECompression();
        /// <summary>
        /// Overrides keyed by area offset; a second write at the same offset replaces the first.
        /// </summary>
        private readonly Dictionary<int, ulong> _htWrittenValues = new Dictionary<int, ulong>();

        internal MemoryAreaSection(SwappingBinaryReader binReader, TocEntryFlags flags, uint offset, uint size, int pointerSize)
            : base(binReader, flags, offset, size)
        {
            this._pointerSize = pointerSize;
        }

        public override void Load()
        {
            // Sections are read out of file order, so the position is set explicitly here;
            // TOCEntry moves the reader back afterwards.
            this.BinReader.Position = this.Offset;
            this.AreaIndex = this.BinReader.MetaReadInt32();
            this._areaSize = this.BinReader.MetaReadUInt32(); //sizeof(areaContentWithOffset)
            if (this._pointerSize == 4)
            {
                this._areaStartAddress = this.BinReader.MetaReadUInt32(); //uint32 offsetFromStart;
            }
            else
            {
                this._areaStartAddress = this.BinReader.MetaReadUInt64(); //uint64 offsetFromStart;
            }

            //Allocate the memory
            this._data = new byte[this._areaSize];
            //Decode in data
            this._areaSize = this._compression.Decode(this._data, this.BinReader.BinReader);
        }

        /// <summary>
        /// Startaddress of the area
        /// </summary>
        public UInt64 AreaStartAddress
        {
            get { return Convert.ToUInt64(_areaStartAddress); }
        }
        
        internal void WriteAddressValue(int iOffsetToOverwrite, UInt64 newValue)
        {
            _htWrittenValues[iOffsetToOverwrite] = newValue;
        }

        internal byte[] GetRawData(AddressInfoWrapper aiw)
        {
            byte[] preparedResult = null;
            ElreVia.Core.LanguageModel.IAbsoluteAddressInfo absAddressInfo = aiw.AddressInfo as ElreVia.Core.LanguageModel.IAbsoluteAddressInfo;
            // A BitOffset of 255 marks a value that is not a single bit; any other value picks one
            // bit of the byte at Offset.
            if (absAddressInfo.BitOffset != 255)
            {// Bool
                preparedResult = GetRawData(absAddressInfo.Offset, 1);
                if(preparedResult.Length > 0)
                {
                    // Moves the addressed bit down to bit 0: byte 0x04 gives 1 with BitOffset 2
                    // and 0 with BitOffset 3.
                    preparedResult[0] = (byte)((preparedResult[0] >> absAddressInfo.BitOffset) & 1);
                }
            }
            else
            {// weder array mit länge noch bool
                preparedResult = GetRawData(absAddressInfo.Offset, aiw.Size);
            }

            return preparedResult;
        }

        internal byte[] GetRawData(Int32 offset, Int32 size)
        {
            // Out-of-range requests return an empty array instead of throwing, and the long sum
            // keeps offset+size from overflowing int. For example, offset 10 with size 4 on a
            // 12-byte area returns empty.
            if (offset < 0 || size < 0 || ((long)offset + size) > _areaSize || ((long)offset + size) > _data.Length)
                return new byte[0];

            // An override matches only its exact start offset, so a read that starts inside an
            // overridden value still gets the dumped bytes.
            if (_htWrittenValues.ContainsKey(offset))
            {
                // An overwritten value comes back as the asked number of bytes in the target's
                // byte order, like the dumped bytes.
                byte[] written = new byte[size];
                for (int i = 0; i < size; i++)
                    written[this.BinReader.TargetMotorola ? size - 1 - i : i] = (byte)(_htWrittenValues[offset] >> (8 * i));
                return written;
            }

            byte[] data = new byte[size];
            Array.Copy(_data, offset, data, 0, size);
            return data;
        }
        
        public bool IsPointerInsideSection(object pointerValue)
        {
            // An area whose start address is 0 never claims a pointer, so a null pointer falls in
            // no section.
            if (_areaStartAddress == 0)
                return false;

            if (this._pointerSize == 4)
            {
                UInt32 ptrAddress = Convert.ToUInt32(pointerValue);
                UInt32 segmentStart = Convert.ToUInt32(_areaStartAddress);

                // The upper bound is exclusive, so a pointer one byte past the end belongs to the
                // next area.
                return (ptrAddress >= segmentStart) && (ptrAddress < (segmentStart + _areaSize));
            }
            else
            {
                UInt64 ptrAddress = Convert.ToUInt64(pointerValue);
                UInt64 segmentStart = Convert.ToUInt64(_areaStartAddress);

                // The end is exclusive: with start 0x1000 and size 0x100, 0x10FF is inside and
                // 0x1100 is not.
                return (ptrAddress >= segmentStart) && (ptrAddress < (segmentStart + _areaSize));
            }
        }

        public override string Description
        {
            get { return string.Format(Strings.SectionDescription_MemoryArea, AreaIndex); }
        }

        /// <summary>
        /// Turns the pointer into an offset within this area, adds offset and reads size bytes. A
        /// pointer below the start wraps to a negative offset, so the read returns an empty array.
        /// </summary>
        public byte[] DeRefPointer(object nativePointer, int offset, int size)
        {
            int addrOffset = -1;
            addrOffset = CalculateAreaOffset(nativePointer);
            addrOffset += offset;
            
            return GetRawData(addrOffset, size);
        }

        /// <summary>
        /// Always returns true; the offset is not checked against the area size here.
        /// </summary>
        internal bool CalculateAreaOffset(object pointer, out int areaIndex, out int areaOffset)
        {
            areaIndex = this.AreaIndex;
            areaOffset = CalculateAreaOffset(pointer);
            return true;
        }

        private int CalculateAreaOffset(object nativePointer)
        {
            int offset = -1;

            if (this._pointerSize == 4)
            {
                UInt32 segmentStart = Convert.ToUInt32(this._areaStartAddress);
                // For example, pointer 0x1010 with start 0x1000 gives offset 16.
                offset = (int)(Convert.ToUInt32(nativePointer) - segmentStart);
            }
            else
            {
                UInt64 segmentStart = Convert.ToUInt64(this._areaStartAddress);
                offset = (int)(Convert.ToUInt64(nativePointer) - segmentStart);
            }

            return offset;
        }
    }
}
