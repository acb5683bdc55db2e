using System;
using System.IO;
using System.Text;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// Reads a core dump: the numbers of the dump's own structure (Meta...) in the byte order the
    /// dump was written in, raw target bytes through BinReader as the target holds them.
    /// </summary>
    internal class SwappingBinaryReader
    {
        private readonly bool _swapMeta;

        /// <summary>
        /// dumpMotorola is the byte order of the dump's structure; targetMotorola the one of the
        /// compiled application, which the raw bytes keep.
        /// </summary>
        internal SwappingBinaryReader(BinaryReader binReader, bool dumpMotorola, bool targetMotorola)
        {
            BinReader = binReader;
            TargetMotorola = targetMotorola;
            _swapMeta = dumpMotorola == BitConverter.IsLittleEndian;
        }

        internal BinaryReader BinReader { get; }

        internal bool TargetMotorola { get; }

        internal long Position
        {
            get { return BinReader.BaseStream.Position; }
            set { BinReader.BaseStream.Position = value; }
        }

        internal byte ReadByte()
        {
            return BinReader.ReadByte();
        }

        internal int MetaReadInt32()
        {
            return BitConverter.ToInt32(MetaReadBytes(4), 0);
        }

        internal uint MetaReadUInt32()
        {
            return BitConverter.ToUInt32(MetaReadBytes(4), 0);
        }

        internal ulong MetaReadUInt64()
        {
            return BitConverter.ToUInt64(MetaReadBytes(8), 0);
        }

        /// <summary>
        /// A text: its length in bytes (MetaReadInt32), then the UTF-8 bytes.
        /// </summary>
        internal string MetaReadString()
        {
            int length = MetaReadInt32();
            return Encoding.UTF8.GetString(ReadRawBytes(length));
        }

        /// <summary>
        /// Exactly count bytes as stored; a dump that ends before throws EndOfStreamException.
        /// </summary>
        internal byte[] ReadRawBytes(int count)
        {
            byte[] data = BinReader.ReadBytes(count);
            if (data.Length != count)
                throw new EndOfStreamException();
            return data;
        }

        private byte[] MetaReadBytes(int count)
        {
            byte[] data = ReadRawBytes(count);
            if (_swapMeta)
                Array.Reverse(data);
            return data;
        }
    }
}
