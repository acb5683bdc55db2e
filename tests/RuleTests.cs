/*
 * Checks the separate rules that the dump jobs depend on: the run-length code, the state machine
 * of an online variable reference, the timeout of an asynchronous value load, the fallback when
 * reading the stack, which files the project archive accepts, and how commands check their
 * argument count. Most tests call one class directly instead of going through a command, and start
 * the host only when that class needs the plant or the live application.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.CoreDump;
using PELTELOR.ElreVia.CoreDump.Commands;
using Xunit;

namespace CoreDump.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: compression, monitoring, the stack, archives, arguments.
    /// </summary>
    public class RuleTests : PlantTest
    {
        [Fact]
        public void RunLengthCodeRoundTripsAndShortensRuns()
        {
            byte[] data = new byte[0x10000];
            new Random(1).NextBytes(data);
            // Clearing 0x8000 bytes from offset 100 leaves a single long zero run inside random,
            // uncompressible data.
            Array.Clear(data, 100, 0x8000);
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            RLECompression rle = new RLECompression();
            rle.Encode(writer, data, data.Length);
            rle.WriteZero(writer, 0x1000);
            // The encoded stream must be shorter than 0x10000 - 0x8000 + 100 = 32868 bytes. This
            // includes the 0x1000 zeros written after the data, so both zero runs together must
            // cost fewer than 100 bytes.
            Assert.True(stream.Length < data.Length - 0x8000 + 100);

            stream.Position = 0;
            byte[] decoded = new byte[data.Length + 0x1000];
            // Decode returns the number of bytes it filled; here that is the whole buffer of
            // 0x11000 bytes, and the buffer must equal the data followed by 0x1000 zeros.
            Assert.Equal((uint)decoded.Length, rle.Decode(decoded, new BinaryReader(stream)));
            Assert.Equal(data.Concat(new byte[0x1000]), decoded);

            stream.Position = 0;
            // A buffer 0x1000 bytes larger than the encoded content makes Decode throw, so the
            // buffer and the stream have to match exactly.
            Assert.ThrowsAny<Exception>(() => rle.Decode(new byte[data.Length + 0x2000], new BinaryReader(stream)));
        }

        [Fact]
        public void OnlineVariableReportsStateAndDropsValuesWhileSuspended()
        {
            Start();
            OnlineVariable variable = new OnlineVariable(Host.Plant.Variable("PLC_PRG.counter"), Host.Plant.Variable("PLC_PRG.counter").AddressInfo);
            IOnlineVarRef varRef = variable.CreateOnlineVarRef();
            int nChanged = 0;
            varRef.Changed += v => nChanged++;

            variable.RawValue = new byte[] { 1, 0 };
            // A reference that has not been resumed stays in Updating, and reading its value
            // throws, even though the variable already has a value.
            Assert.Equal(VarRefState.Updating, varRef.State);
            Assert.Throws<NoMonitoringValueException>(() => varRef.RawValue);

            varRef.ResumeMonitoring();
            variable.RawValue = new byte[] { 2, 0 };
            // The second write repeats the same bytes, and Changed fires only once for the two
            // writes.
            variable.RawValue = new byte[] { 2, 0 };
            Assert.Equal(VarRefState.Good, varRef.State);
            Assert.Equal(new byte[] { 2, 0 }, varRef.RawValue);
            Assert.Equal(1, nChanged);

            varRef.SuspendMonitoring();
            // While suspended, new values are dropped: the state reads Suspended and Changed does
            // not fire.
            variable.RawValue = new byte[] { 3, 0 };
            Assert.Equal(VarRefState.Suspended, varRef.State);
            Assert.Equal(1, nChanged);

            bool bNoMore = false;
            variable.NoMoreOnlineVarRefs += (s, e) => bNoMore = true;
            // Releasing the last reference raises NoMoreOnlineVarRefs.
            variable.ReleaseVarRef(varRef);
            Assert.True(bNoMore);
        }

        [Fact]
        public void WaitingForAValueEndsAtTheTimeout()
        {
            Start();
            // No login has taken place, so no value ever arrives, and the last argument, 100,
            // limits the wait.
            Task<byte[]> load = Task.Run(() => new AsyncRawDataLoaded().LoadFromOnlineApplication(Host.Live, Host.Plant.Variable("PLC_PRG.counter"), 100));

            Assert.True(((IAsyncResult)load).AsyncWaitHandle.WaitOne(5000));
            // The load fails with LoadingRawDataException, which the task wraps as the inner
            // exception; 5000 is only a generous limit for the test itself.
            Assert.IsType<LoadingRawDataException>(load.Exception.InnerException);
        }

        [Fact]
        public void StackIsReadThroughMonitoringWhenTheStackServiceFails()
        {
            Start().Login();
            // The stack service fails, so the loader has to read the stack through monitoring.
            Host.Plc.StackServiceFails = true;
            RawStackFrame[] frames;
            bool bIncomplete;

            Assert.True(new StackDataLoader(AppGuid, 4).ReadStackValues(Host.Live.CallStack, out frames, out bIncomplete));

            // The fallback still returns true but marks the frames incomplete. The data of frame 1
            // starts with the Calc.tmp bytes seen in J1, followed by zeros.
            Assert.True(bIncomplete);
            Assert.Equal(0x7010UL, frames[0].Pointer);
            Assert.Equal(new byte[] { 0xFB, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0 }, frames[1].Data);
        }

        [Fact]
        public void ArchiveHoldsOnlyValidDumpsOfTheProjectAndExtractsOnlyIntoIt()
        {
            // A project name that contains a dot checks that item ids are split correctly after
            // the project name.
            ProjectName = "Plant.v2";
            Start();
            CreateDump();
            // The three files are refused in turn: one has the right name pattern but holds no
            // dump, one is named for another project, and one has "v1" where the GUID should be.
            File.WriteAllText(Path.Combine(Dir, "Plant.v2.Dev.App." + Guid.NewGuid() + ".core"), "no dump");
            File.Copy(DumpFile, Path.Combine(Dir, "Other.Dev.App." + AppGuid + ".core"));
            File.WriteAllText(Path.Combine(Dir, "Plant.v2.Dev.App.v1.core"), "no guid");
            CoreDumpProjectArchive archive = new CoreDumpProjectArchive();

            Assert.Equal(new[] { Path.GetFileName(DumpFile) }, archive.GetArchiveItemIds(1));
            // The display name is the part of the id between the project name and the GUID.
            Assert.Equal("Dev.App", archive.GetArchiveItemDisplayName(Path.GetFileName(DumpFile)));
            // An item id containing "../" would be extracted outside the project folder and is
            // refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => archive.ExtractArchiveItem(Path.Combine(Dir, "Plant.v2.project"), "../Plant.Dev.App.core", new MemoryStream(), null));
        }

        [Fact]
        public void CommandsRefuseMissingAndExtraArguments()
        {
            Start();
            IStandardCommand[] takeNone = { new CloseCoreDumpCommand(), new LoadDeviceLogFromCoreDumpCommand() };
            IStandardCommand[] takeOne = { new CreateCoreDumpCommand(), new CreatePlcCrashReportCommand(), new LoadCoreDumpCommand() };

            // A null argument array is refused with ArgumentNullException; one argument too many
            // is refused with BatchTooManyArgumentsException.
            Assert.All(takeNone.Concat(takeOne), c => Assert.Throws<ArgumentNullException>(() => c.ExecuteBatch(null)));
            Assert.All(takeNone, c => Assert.Throws<BatchTooManyArgumentsException>(() => c.ExecuteBatch(new[] { "x" })));
            Assert.All(takeOne, c => Assert.Throws<BatchTooManyArgumentsException>(() => c.ExecuteBatch(new[] { "x", "y" })));
        }
    }
}
