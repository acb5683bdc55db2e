/*
 * Tests each core dump job of the plug-in end to end by running its commands against the started
 * host and then checking the files, the printed messages and the online application that result.
 * Every test begins with Start from PlantTest, which copies the sample project into a fresh
 * folder. Most tests go through the same sequence: log in, create a dump with CreateDump, then
 * open it with LoadDump, which logs out first. Prompts read their answers from
 * Host.Messages.Answers in the order they were queued. A test that opens a readers closes it
 * before the next command so that the dump file can be used again.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.CoreDump;
using PELTELOR.ElreVia.CoreDump.Commands;
using PELTELOR.ElreVia.StandIn;
using PELTELOR.ElreVia.Utilities.Diagnostics;
using Xunit;

namespace CoreDump.Tests
{
    /// <summary>
    /// One test a job of the plug-in, each started as the host starts it.
    /// </summary>
    public class JobTests : PlantTest
    {
        [Fact]
        public void J1_CreateWritesADumpThatReadsBack()
        {
            Start().Login();
            new CreateCoreDumpCommand().ExecuteBatch(new[] { "--force-create" });

            CoreDumpReader reader = ReadDump(DumpFile);
            Assert.Equal(Host.Plant.DownloadedCodeId, reader.GetHeader().CodeId);
            Assert.Equal(Host.Plant.DownloadedDataId, reader.GetHeader().DataId);
            Assert.False(reader.GetHeader().CreatedHaltingOnBreakpoint);
            // Area 1 must start at 0x20000, the base that J4 relies on when it reads pValue.
            Assert.Equal(0x20000UL, reader.GetAreaStartAddress(1));
            // A 512-byte absolute read has to give back the plant's area 0 bytes exactly, so area
            // 0 must survive compression unchanged.
            Assert.Equal(Host.Plant.Area(0).Bytes, reader.GetValueForAddressInfo(new AbsoluteAddress(0, 0, 0xFF) { Size = 512 }));
            ICallStackEntry[] callStack = ((CallstackSection)reader.GetSection(TOC_TAGS.CALLSTACK)).CallStackList;
            // The stack pointers come back in this order; the same value 0x7010 appears as the
            // first frame pointer in RuleTests.
            Assert.Equal(new ulong[] { 0x7010, 0x7000 }, callStack.Cast<ICallStackEntry2>().Select(e => e.StackPointer));
            // The raw stack holds the bytes of Calc.tmp; J4 later sees them as the value -5.
            Assert.Equal(new byte[] { 0xFB, 0xFF, 0xFF, 0xFF }, ((RawStackSection)reader.GetSection(TOC_TAGS.RAWSTACK)).GetRawData(0, new AddressInfoWrapper(Host.Plant.Variable("Calc.tmp").AddressInfo)));
            Assert.Equal(new[] { "CmpApp", "CmpApp", "CmpIecTask" }, ((DeviceLogSection)reader.GetSection(TOC_TAGS.DEVICE_LOG)).LoggerEntries.Select(e => e.ComponentName));
            Assert.Null(reader.GetSection(TOC_TAGS.MONITORING_CALL));
            // An empty AllInvalidSections shows that every section written by the creator also
            // reads back.
            Assert.Empty(reader.AllInvalidSections);
            // The reader is closed here, before the next creation writes to the same DumpFile.
            reader.Close();

            // the login drops while the memory is read: the reading expression is removed
            Host.Logout();
            // Creating a dump while logged out fails with ConnectionLostException instead of
            // writing a partial file.
            Assert.Throws<ConnectionLostException>(() => new CreateCoreDumpCommand().ExecuteBatch(new[] { "--force-create" }));
            // The private _expressions field is read through reflection, so this test breaks if
            // the field is renamed. The field must be empty, which shows that the expression added
            // to read memory was taken off again even though the read failed.
            Assert.Empty((System.Collections.IList)typeof(LiveApplication).GetField("_expressions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Host.Live));
        }

        [Fact]
        public void J2_InteractiveCreateAsksForMonitorableData()
        {
            Start().Login();
            // With no arguments the command prompts; the queued Yes includes monitorable data,
            // which fills MONITORING_CALL.
            Host.Messages.Answers.Enqueue(PromptResult.Yes);
            new CreateCoreDumpCommand().ExecuteBatch(new string[0]);
            CoreDumpReader reader = ReadDump(DumpFile);
            Assert.Equal(new byte[] { 0x4C, 0x1D }, ((MonitoringCallSection)reader.GetSection(TOC_TAGS.MONITORING_CALL)).GetRawData(0, 64, 1, 32));
            reader.Close();

            // A No answer to the same prompt leaves the section out altogether, and the section
            // reads as null.
            Host.Messages.Answers.Enqueue(PromptResult.No);
            new CreateCoreDumpCommand().ExecuteBatch(new string[0]);
            reader = ReadDump(DumpFile);
            Assert.Null(reader.GetSection(TOC_TAGS.MONITORING_CALL));
            reader.Close();
        }

        [Fact]
        public void J3_UploadsTheDumpThatThePlcHolds()
        {
            Start();
            CreateDump();
            // Moving the dump into the PLC's core dump file means that the PLC holds a dump and no
            // local copy remains.
            File.Move(DumpFile, Host.Plc.CoreDumpFile);

            new CreateCoreDumpCommand().ExecuteBatch(new[] { "--force-upload" });

            Assert.Equal(File.ReadAllBytes(Host.Plc.CoreDumpFile), File.ReadAllBytes(DumpFile));
            Assert.True(Printed("Uploading core dump finished"));
        }

        [Fact]
        public void J4_OpenDumpShowsTheValuesThePlcHeld()
        {
            Start("var PLC_PRG.local DINT stack 0");
            // True includes the monitorable data, which the value of PLC_PRG.fb.Speed comes from.
            CreateDump(true);
            LoadDump(DumpFile);

            // After loading, the application registered under AppGuid is the dump's
            // OnlineApplication and no longer Host.Live, so every watch below reads from the dump.
            Assert.IsType<OnlineApplication>(Host.Online.GetApplication(AppGuid));
            Assert.Equal((short)42, Host.Watch("PLC_PRG.counter"));
            Assert.Equal(true, Host.Watch("PLC_PRG.running"));
            Assert.Equal(0x20010u, Host.Watch("PLC_PRG.pValue"));
            Assert.Equal(123456, Host.Watch("PLC_PRG.pValue^"));
            // The index i is itself read from the dump, so this checks that an array access is
            // resolved through another variable.
            Assert.Equal((short)30, Host.Watch("PLC_PRG.arr[i]"));
            Assert.Equal(-5, Host.Watch("Calc.tmp"));
            Assert.Equal(1, Host.Watch("PLC_PRG.local"));
            Assert.Equal((short)7500, Host.Watch("PLC_PRG.fb.Speed"));

            OnlineApplication dump = (OnlineApplication)Host.Online.GetApplication(AppGuid);
            Assert.Equal(2, dump.CallStack.Length);
            Assert.Equal(0x410, dump.CurrentPosition.Offset);
            Assert.Equal("App.Calc", dump.CurrentInstancePath);
            // A dump of a running application opens with both the coredump_loading flag and the
            // exception flag. A dump of a halted one has only coredump_loading, as ReadingTests
            // shows.
            Assert.Equal(OperatingState.coredump_loading | OperatingState.exception, dump.OperatingState);
            Assert.Equal(0x20000UL, dump.GetAreaStartAddress(4, 1));
            int nRead;
            Assert.Equal(new byte[] { 0x40, 0xE2, 0x01, 0x00 }, dump.ReadFromArea(4, 1, 16, 4, out nRead));

            MonitoringExpression enabled = new MonitoringExpression(Host.Plant.Variable("PLC_PRG.counter")) { State = VarRefState.Enabled };
            dump.AddMonitoringExpression(enabled);
            // Pump keeps working until the expression turns Good; the dump supplies values through
            // the same monitoring path as a live PLC.
            Host.Pump(() => enabled.State == VarRefState.Good);
            Assert.Equal(new byte[] { 42, 0 }, enabled.RawValue);
        }

        [Fact]
        public void J5_WritingAWatchVariableChangesItsValueInTheDump()
        {
            Start();
            CreateDump();
            LoadDump(DumpFile);

            // Watch variables can be written while a dump is open and keep the new value.
            Host.Write("__WATCHVARS.pWatch", "0x20010");

            Assert.Equal(0x20010u, Host.Watch("__WATCHVARS.pWatch"));
            // A program variable cannot be written while a dump is open; the write throws
            // CommandNotsupportedException.
            Assert.Throws<CommandNotsupportedException>(() => Host.Write("PLC_PRG.pValue", "0x20010"));
        }

        [Fact]
        public void J6_ShowsTheDeviceLogOfTheDump()
        {
            Start();
            CreateDump();
            LoadDump(DumpFile);

            new LoadDeviceLogFromCoreDumpCommand().ExecuteBatch(new string[0]);

            // Printed matches substrings, so each check needs only a distinctive part of the line
            // that was printed.
            Assert.True(Printed("device log <All>:"));
            Assert.True(Printed("1765600005 (format 0) severity 8 CmpApp (1001) info 7: Exception: access violation in Calc"));
            Assert.True(Printed("(format 1) severity 2 CmpIecTask (1002) info 3: Task MainTask exceeded its cycle time"));
        }

        [Fact]
        public void J7_CloseReturnsToTheOnlineApplication()
        {
            Start();
            CreateDump();
            LoadDump(DumpFile);

            // Closing the dump puts Host.Live back under AppGuid. Afterwards the close command is
            // disabled because no dump is open.
            new CloseCoreDumpCommand().ExecuteBatch(new string[0]);

            Assert.Same(Host.Live, Host.Online.GetApplication(AppGuid));
            Assert.False(new CloseCoreDumpCommand().Enabled);
        }

        [Fact]
        public void J8_CrashReportArchivesANewDump()
        {
            // The project archive includes dumps only when CoreDumpProjectArchive is registered as
            // a category.
            Start().Engine.ArchiveCategories.Add(new CoreDumpProjectArchive());
            Host.Login();

            new CreatePlcCrashReportCommand().ExecuteBatch(new string[0]);

            using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(Dir, "Plant.projectarchive")))
                Assert.Equal(Path.GetFileName(DumpFile), archive.Entries.Single().Name);
        }

        [Fact]
        public void J9_ArchiveSavesAndExtractsDumpsWithOverwritePrompt()
        {
            Start().Engine.ArchiveCategories.Add(new CoreDumpProjectArchive());
            CreateDump();
            byte[] dump = File.ReadAllBytes(DumpFile);
            // Save and extract are looked up through the engine by their command words, the way a
            // batch would call them.
            ICommand save = Host.Engine.GetBatchCommand(new[] { "file", "archive", "save" });
            ICommand extract = Host.Engine.GetBatchCommand(new[] { "file", "archive", "extract" });
            string zip = Path.Combine(Dir, "a.zip");
            string other = Path.Combine(Dir, "other");
            string extracted = Path.Combine(other, Path.GetFileName(DumpFile));

            save.ExecuteBatch(new[] { zip });
            // Extracting into the folder named other writes the dump under its own file name,
            // which the extracted path expects.
            extract.ExecuteBatch(new[] { zip, other });
            Assert.Equal(dump, File.ReadAllBytes(extracted));

            File.WriteAllText(extracted, "changed");
            // When the file already exists, No keeps the changed file and Yes overwrites it with
            // the archived dump.
            Host.Messages.Answers.Enqueue(PromptResult.No);
            extract.ExecuteBatch(new[] { zip, other });
            Assert.Equal("changed", File.ReadAllText(extracted));
            Host.Messages.Answers.Enqueue(PromptResult.Yes);
            extract.ExecuteBatch(new[] { zip, other });
            Assert.Equal(dump, File.ReadAllBytes(extracted));
        }

        [Fact]
        public void J10_LoginWarnsOfADumpOnThePlcAndDeviceUpdateClosesTheDump()
        {
            Start();
            // The watcher is registered before login; the first login finds no dump on the PLC and
            // prints no warning.
            new CoreDumpEventWatcher().OnAllSystemInstancesAvailable();
            Host.Login();
            Assert.False(Printed("Core dump on PLC"));
            CreateDump();
            // Copying the dump to the PLC's file makes the next login find it and print the
            // availability message.
            File.Copy(DumpFile, Host.Plc.CoreDumpFile);
            Host.Login();
            Assert.True(Printed("Core dump on PLC for 'App' is available. File was created on"));

            LoadDump(DumpFile);
            // A device update while a dump is open closes the dump and puts Host.Live back.
            Host.UpdateDevice();
            Assert.Same(Host.Live, Host.Online.GetApplication(AppGuid));
        }

        [Fact]
        public void J11_CommandStatesFollowLoginAndLoadedDump()
        {
            Start();
            IStandardCommand create = new CreateCoreDumpCommand(), report = new CreatePlcCrashReportCommand(), load = new LoadCoreDumpCommand(),
                log = new LoadDeviceLogFromCoreDumpCommand(), close = new CloseCoreDumpCommand();
            IStandardCommand[] all = { create, report, load, log, close };
            // Reads every command's Enabled flag in the fixed order of the all array.
            Func<bool[]> enabled = () => all.Select(c => c.Enabled).ToArray();

            // Before login only loading is enabled; after login create and report are enabled;
            // with a dump open only device log and close are enabled.
            Assert.Equal(new[] { false, false, true, false, false }, enabled());
            Host.Login();
            Assert.Equal(new[] { true, true, false, false, false }, enabled());
            CreateDump();
            LoadDump(DumpFile);
            Assert.Equal(new[] { false, false, false, true, true }, enabled());

            Assert.All(all, c => Assert.True(c.IsVisible(false)));
            Assert.All(all, c => Assert.False(c.IsVisible(true)));
            Assert.Equal("Core Dump", new OnlineCommandCategory().Text);
        }
    }
}
