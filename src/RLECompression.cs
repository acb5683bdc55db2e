using System;
using System.IO;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// Run-length code of dumped memory. Each record starts with an Int32 n: n &gt; 0 is followed by
    /// n bytes as they are, n &lt; 0 by one byte that stands -n times.
    /// </summary>
    class RLECompression : ICompression
    {
        /// <summary>
        /// A run record and the plain record after it cost 9 bytes; shorter runs stay plain.
        /// </summary>
        private const int MIN_RUN = 9;

        public void Encode(BinaryWriter binWriter, byte[] data, int dataLength)
        {
            int plainStart = 0;
            int i = 0;
            while (i < dataLength)
            {
                int run = 1;
                while (i + run < dataLength && data[i + run] == data[i])
                    run++;
                if (run >= MIN_RUN)
                {
                    WritePlain(binWriter, data, plainStart, i - plainStart);
                    WriteRun(binWriter, data[i], run);
                    plainStart = i + run;
                }
                i += run;
            }
            WritePlain(binWriter, data, plainStart, dataLength - plainStart);
        }

        public void WriteZero(BinaryWriter binWriter, int count)
        {
            if (count > 0)
                WriteRun(binWriter, 0, count);
        }

        /// <summary>
        /// Reads records until data is full; a record that does not fit or a dump that ends
        /// before throws.
        /// </summary>
        public uint Decode(byte[] data, BinaryReader binReader)
        {
            int filled = 0;
            while (filled < data.Length)
            {
                int n = binReader.ReadInt32();
                if (n > 0)
                {
                    byte[] plain = binReader.ReadBytes(n);
                    if (plain.Length != n)
                        throw new EndOfStreamException();
                    Array.Copy(plain, 0, data, filled, n);
                    filled += n;
                }
                else if (n < 0 && -n <= data.Length - filled)
                {
                    byte value = binReader.ReadByte();
                    for (int end = filled - n; filled < end; filled++)
                        data[filled] = value;
                }
                else
                {
                    throw new InvalidDataException("Broken run-length record");
                }
            }
            return (uint)filled;
        }

        private static void WritePlain(BinaryWriter binWriter, byte[] data, int start, int count)
        {
            if (count > 0)
            {
                binWriter.Write(count);
                binWriter.Write(data, start, count);
            }
        }

        private static void WriteRun(BinaryWriter binWriter, byte value, int count)
        {
            binWriter.Write(-count);
            binWriter.Write(value);
        }
    }
}
