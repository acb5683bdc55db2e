/*
 * Contract for writing data and runs of zeros to a BinaryWriter, and for decoding data from a
 * BinaryReader.
 */
using System.IO;

namespace PELTELOR.ElreVia.CoreDump
{
    interface ICompression
    {
        void Encode(BinaryWriter binWriter, byte[] data, int dataLength);
        void WriteZero(BinaryWriter binWriter, int count);
        uint Decode(byte[] data, BinaryReader binReader);
    }
}
