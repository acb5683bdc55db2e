/*
 * Checks that CoreDumpReader.GetValueForAddressInfo turns each kind of address into bytes of a
 * dump of the sample project extended by the memory and property lines below, and gives an empty
 * array where the dump holds no value.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.CoreDump;
using PELTELOR.ElreVia.StandIn;
using Xunit;

namespace CoreDump.Tests
{
    /// <summary>
    /// Each kind of address, translated into the bytes of a dump of the sample project.
    /// </summary>
    public class AddressInfoTranslatorTests : PlantTest
    {
        private readonly CoreDumpReader _reader;

        public AddressInfoTranslatorTests()
        {
            Start(
                // an interface pointer to the instance at area 0 offset 120 (interface at +8), whose
                // table lies in area 1 at 64 with the getter at slot 2
                "memory 0 100 80000100", "memory 0 128 40000200", "memory 1 64 08000000", "memory 1 72 C8000200",
                "var PLC_PRG.itf.Prop INT property 0 120 1 200", "propvalue PLC_PRG.itf.Prop 0700",
                // ARRAY[1..2, 0..4] OF INT holding 1..10
                "memory 0 200 0100020003000400050006000700080009000A00");
            CreateDump(true);
            _reader = ReadDump(DumpFile);
        }

        private byte[] Value(IAddressInfo address) => _reader.GetValueForAddressInfo(address);

        /// <summary>
        /// Bit offset 0xFF marks a whole value rather than one bit, the same way Plc.Read treats
        /// it.
        /// </summary>
        private static AbsoluteAddress Absolute(int nArea, int nOffset, int nSize) => new AbsoluteAddress(nArea, nOffset, 0xFF) { Size = nSize, Type = new SimpleType(TypeClass.Int) };

        private static Literal Int(long value) => new Literal(KindOfLiteral.SignedLong, TypeClass.Int, value);

        [Fact]
        public void ComponentAndBitAreCutFromTheirBase()
        {
            Assert.Equal(new byte[] { 30, 0 }, Value(new Compo(Absolute(0, 16, 10), 4, 2)));
            Assert.Equal(new byte[] { 1 }, Value(new Bit(Absolute(0, 0, 2), 3)));
            Assert.Equal(new byte[] { 0 }, Value(new Bit(Absolute(0, 0, 2), 11)));
        }

        [Fact]
        public void MultiDimensionalArrayCountsFromItsLowerBounds()
        {
            // Row-major from the lower bounds: index (2, 3) is element (2 - 1) * 5 + (3 - 0) = 8,
            // two bytes each, so offset 200 + 16 = 216, which holds the ninth value, 9.
            ArrayElement element = new ArrayElement(Absolute(0, 200, 2), new IAddressInfo[] { Int(2), Int(3) },
                new IArrayBounds[] { new Bounds { LowerBound = 1, UpperBound = 2 }, new Bounds { LowerBound = 0, UpperBound = 4 } });
            Assert.Equal(new byte[] { 9, 0 }, Value(element));
        }

        [Fact]
        public void OperatorsComputeInTheirOperandsTypes()
        {
            // INT arithmetic stays integral: 7 / 2 gives 3 and 7 mod 2 gives 1, each as two
            // little-endian bytes.
            Assert.Equal(new byte[] { 3, 0 }, Value(new OperatorAddress(Operator.Divide, Int(7), Int(2))));
            Assert.Equal(new byte[] { 1, 0 }, Value(new OperatorAddress(Operator.Modulus, Int(7), Int(2))));
            Assert.Equal(new byte[] { 42, 0 }, Value(new OperatorAddress(Operator.Indirection, Absolute(0, 0, 2))));
            Assert.Empty(Value(new OperatorAddress(Operator.Program, Int(7), Int(2))));
        }

        [Fact]
        public void ConstantsAndLiteralsBecomeRawValues()
        {
            // A signed constant becomes eight little-endian bytes of two's complement, so -3 is FD
            // followed by seven FF.
            Assert.Equal(new byte[] { 0xFD, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, Value(new SignedConstant(-3)));
            Assert.Equal(new byte[] { 1 }, Value(new Literal(KindOfLiteral.Bool, TypeClass.Bool, bValue: true)));
            // A literal built without a value, or whose kind does not match its type, gives no
            // bytes.
            Assert.Empty(Value(new Literal(KindOfLiteral.Double, TypeClass.Real)));
            Assert.Empty(Value(new Literal(KindOfLiteral.String, TypeClass.Int)));
        }

        [Fact]
        public void ExtendedPropertyFollowsTheInterfaceToTheRecordedValue()
        {
            // With the flag set the reader follows the interface at area 0 offset 100 to the
            // recorded 0700; without it there is no value.
            Assert.Equal(new byte[] { 7, 0 }, Value(new ExtendedProperty(new AbsoluteAddress(0, 100, 0xFF) { Size = 4 }, true, 2)));
            Assert.Empty(Value(new ExtendedProperty(new AbsoluteAddress(0, 100, 0xFF) { Size = 4 }, false, 2)));
        }

        [Fact]
        public void AddressesOutsideTheDumpAndUnknownKindsGiveNoValue()
        {
            // 0x7FF0 and 0x90000 lie outside the dumped memory and area 5 is absent, so these give
            // empty arrays, while 0x10000 lies inside.
            Assert.Empty(Value(new StackRelativeAddress(0) { Size = 4, BasePointer = 0x7FF0 }));
            Assert.Equal(new byte[] { 42, 0 }, Value(new AddressOf(0x10000)));
            Assert.Empty(Value(new AddressOf(0x90000)));
            Assert.Empty(Value(Absolute(5, 0, 2)));
            Assert.Empty(Value(new Typed(TypeClass.Int, 2)));
        }
    }
}
