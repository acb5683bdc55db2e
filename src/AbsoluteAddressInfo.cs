/*
 * Describes a fixed memory location by area, byte offset and size, which RawDataLoader wraps in a
 * VarRef so the bytes there can be read from the online application.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
namespace PELTELOR.ElreVia.CoreDump
{
    class AbsoluteAddressInfo : IAbsoluteAddressInfo
    {
        ushort _area;
        public AbsoluteAddressInfo(ushort area, int offset, int size)
        {
            _area = area;
            Offset = offset;
            Size = size;
        }

        public int Area => _area;

        public int Offset { get; }

        public byte BitOffset => 0xFF;

        public int Size { get; }
    }
}
