/*
 * Runs the plug-in on a Host built from a per-test copy of the sample project and gives the tests
 * shared steps: start, create a dump, open a dump, read a dump and check the printed output. Each
 * test object gets its own temporary folder, Dir. The project and the dump file name are built
 * from ProjectName, and Dispose closes any dump that is still open and deletes the folder. Start
 * must run first, because every other member reaches the Host it sets. The classes at the end
 * implement the address interfaces with fixed types, so that tests can build addresses the project
 * itself has none of.
 */
using System;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.CoreDump;
using PELTELOR.ElreVia.CoreDump.Commands;
using PELTELOR.ElreVia.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoreDump.Tests
{
    /// <summary>
    /// Runs the plug-in on the host stand-in with the sample project (stubs/Plant.project) copied
    /// into a folder of its own, with lines added at its end.
    /// </summary>
    public abstract class PlantTest : IDisposable
    {
        /// <summary>
        /// A new GUID for each test object keeps each test's project, dumps and plc folder apart
        /// from every other test.
        /// </summary>
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "coredump-" + Guid.NewGuid().ToString("N"));

        protected Host Host { get; private set; }

        /// <summary>
        /// Tests may change ProjectName before Start; the project file, DumpFile and the archive
        /// item ids all derive from it.
        /// </summary>
        protected string ProjectName = "Plant";

        protected Guid AppGuid => Host.Plant.AppGuid;

        /// <summary>
        /// For example, Dir/Plant.Dev.App.&lt;AppGuid&gt;.core; the archive tests depend on this
        /// pattern.
        /// </summary>
        protected string DumpFile => Path.Combine(Dir, ProjectName + ".Dev.App." + AppGuid + ".core");

        protected Host Start(params string[] extraLines)
        {
            // The plc subfolder is created before the host starts.
            Directory.CreateDirectory(Path.Combine(Dir, "plc"));
            string sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plant.project");
            // The lines passed to Start are appended after the sample text, for example "byteorder
            // motorola" or "state halt_on_bp", so each test can change the project without a
            // sample file of its own.
            File.WriteAllLines(Path.Combine(Dir, ProjectName + ".project"), File.ReadAllLines(sample).Concat(extraLines));
            Host = Host.Start(Path.Combine(Dir, ProjectName + ".project"));
            // Returns the Host so that a test can chain calls such as Start().Login().
            return Host;
        }

        /// <summary>
        /// Logs in and writes a dump of the running application into DumpFile.
        /// </summary>
        protected void CreateDump(bool bMonitorable = false)
        {
            // Login runs only when needed, so the method also works for tests that have already
            // logged in.
            if (!Host.Live.IsLoggedIn)
                Host.Login();
            // CoreDumpCreator is used directly, without the command, so no prompt is shown. The
            // assertion fails the test if the dump cannot be stored.
            Assert.True(new CoreDumpCreator(AppGuid) { IncludeMonitorableProperties = bMonitorable }.CreateAndStore(DumpFile));
        }

        protected void LoadDump(string file)
        {
            // The session logs out before the load command runs; every test opens its dump in this
            // logged-out state.
            Host.Logout();
            new LoadCoreDumpCommand().ExecuteBatch(new[] { file });
        }

        internal CoreDumpReader ReadDump(string file)
        {
            CoreDumpReader reader = new CoreDumpReader(file, AppGuid);
            // The reader is returned only after every section has loaded; the caller must close it
            // before the file is written or moved again.
            Assert.True(reader.LoadAllSections());
            return reader;
        }

        /// <summary>
        /// Matches any line printed since Start, so a message printed earlier still counts later in
        /// the same test.
        /// </summary>
        protected bool Printed(string text) => Host.Messages.Lines.Any(l => l.Contains(text));

        public void Dispose()
        {
            // A dump left open is closed before the folder is deleted. The check skips tests whose
            // Start never ran.
            if (Host != null && CoreDumpCommandHelper.CoreDumpIsLoaded(AppGuid))
                CoreDumpCommandHelper.CloseCoreDump();
            try
            {
                // An IOException from deleting the folder is ignored, so a file that is still held
                // does not make a passing test fail.
                Directory.Delete(Dir, true);
            }
            catch (IOException)
            {
            }
        }
    }

    #region addresses the sample project does not describe
    class Typed : Address
    {
        /// <summary>
        /// Every derived address gets a simple type and a byte size here.
        /// </summary>
        public Typed(TypeClass type, int nSize)
        {
            Type = new SimpleType(type);
            Size = nSize;
        }
    }

    class Compo : Typed, ICompoAddressInfo
    {
        /// <summary>
        /// A member of a base address at a byte offset, typed as Int.
        /// </summary>
        public Compo(IAddressInfo baseAddress, int nOffset, int nSize) : base(TypeClass.Int, nSize) { Base = baseAddress; Offset = nOffset; }
        public IAddressInfo Base { get; }
        public int Offset { get; }
    }

    class Bit : Typed, IBitAddressInfo
    {
        /// <summary>
        /// Typed as Bool and sized like its base address, and picks the bit at BitOffset within it.
        /// </summary>
        public Bit(IAddressInfo baseAddress, int nBitOffset) : base(TypeClass.Bool, baseAddress.Size) { Base = baseAddress; BitOffset = nBitOffset; }
        public IAddressInfo Base { get; }
        public int BitOffset { get; }
    }

    class Bounds : IArrayBounds
    {
        public long LowerBound { get; set; }
        public long UpperBound { get; set; }
    }

    class ArrayElement : Typed, IArrayAccessAddressInfo2
    {
        /// <summary>
        /// An Int element of 2 bytes. BaseSize returns that same Size, and Indexes and Bounds line
        /// up position by position.
        /// </summary>
        public ArrayElement(IAddressInfo baseAddress, IAddressInfo[] indexes, IArrayBounds[] bounds) : base(TypeClass.Int, 2) { Base = baseAddress; Indexes = indexes; Bounds = bounds; }
        public IAddressInfo Base { get; }
        public int BaseSize => Size;
        public IAddressInfo[] Indexes { get; }
        public IArrayBounds[] Bounds { get; }
    }

    class OperatorAddress : Typed, IOperatorAddressInfo
    {
        public OperatorAddress(Operator op, params IAddressInfo[] operands) : base(TypeClass.Int, 2) { Operator = op; Operands = operands; }
        public Operator Operator { get; }
        public IAddressInfo[] Operands { get; }
    }

    class SignedConstant : Typed, ISignedConstantAddressInfo
    {
        /// <summary>
        /// A Lint constant of 8 bytes.
        /// </summary>
        public SignedConstant(long value) : base(TypeClass.Lint, 8) { Value = value; }
        public long Value { get; }
    }

    class Literal : Typed, ILiteralAddressInfo, ILiteralValue
    {
        /// <summary>
        /// Acts as its own ILiteralValue. It carries only a signed or a boolean value; Float and
        /// UnsignedLong always read 0.
        /// </summary>
        public Literal(KindOfLiteral kind, TypeClass type, long value = 0, bool bValue = false) : base(type, 2) { KindOf = kind; SignedLong = value; Bool = bValue; }
        public ILiteralValue Value => this;
        public KindOfLiteral KindOf { get; }
        public bool Bool { get; }
        public double Float => 0;
        public long SignedLong { get; }
        public ulong UnsignedLong => 0;
    }

    class ExtendedProperty : Typed, IPropertyAddressInfoExtended
    {
        /// <summary>
        /// The slot number is passed on as VFTableOffsetGet.
        /// </summary>
        public ExtendedProperty(IAddressInfo instance, bool bInterfaceCall, int nSlot) : base(TypeClass.Int, 2) { InfoInstance = instance; InterfaceCall = bInterfaceCall; VFTableOffsetGet = nSlot; }
        public IAddressInfo InfoInstance { get; }
        public bool InterfaceCall { get; }
        public int VFTableOffsetGet { get; }
    }

    class AddressOf : Typed, IAddressAddressInfo
    {
        /// <summary>
        /// The address is kept as a boxed uint behind an object property.
        /// </summary>
        public AddressOf(uint address) : base(TypeClass.Int, 2) { Address = address; }
        public object Address { get; }
    }
    #endregion
}
