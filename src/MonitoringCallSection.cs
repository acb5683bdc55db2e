using System;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// Values of callable properties, which are not in memory. Per value: instance area, instance
    /// offset, property area, getter offset, length, bytes.
    /// </summary>
    internal class MonitoringCallSection : CoreDumpSection
    {
        private readonly LDictionary<Tuple<int, int, int, int>, byte[]> _values = new LDictionary<Tuple<int, int, int, int>, byte[]>();

        internal MonitoringCallSection(SwappingBinaryReader binReader, TocEntryFlags flags, uint offset, uint size)
            : base(binReader, flags, offset, size)
        {
        }

        public override void Load()
        {
            this.BinReader.Position = this.Offset;
            int count = this.BinReader.MetaReadInt32();
            for (int i = 0; i < count; i++)
            {
                int areaInstance = this.BinReader.MetaReadInt32();
                int offsetInstance = this.BinReader.MetaReadInt32();
                int areaProperty = this.BinReader.MetaReadInt32();
                int offsetGet = this.BinReader.MetaReadInt32();
                byte[] value = this.BinReader.ReadRawBytes(this.BinReader.MetaReadInt32());
                _values[Tuple.Create(areaInstance, offsetInstance, areaProperty, offsetGet)] = value;
            }
        }

        public override string Description
        {
            get { return Strings.SectionDescription_MonitoredCalls; }
        }

        /// <summary>
        /// The value of the getter at (areaProperty, offsetGet) called on the instance at
        /// (areaInstance, offsetInstance).
        /// </summary>
        internal byte[] GetRawData(int areaInstance, int offsetInstance, int areaProperty, int offsetGet)
        {
            byte[] value;
            if (!_values.TryGetValue(Tuple.Create(areaInstance, offsetInstance, areaProperty, offsetGet), out value))
            {
                throw new AddressNotTranslatableException("The Core-Dump does not contain a value for this property");
            }
            return value;
        }
    }
}
