/*
 * Opens dumps that differ from the plain case and checks what the host does with them: target byte
 * order, broken sections, a build mismatch or an incomplete build, reads out of range, and a dump
 * that already sits on the PLC. Each test creates a normal dump through PlantTest and then changes
 * the file, the plant's build ids or the project lines before loading or creating again. Refusals
 * are checked through the printed message tags and by seeing that Host.Live is still the
 * registered application.
 */
using System;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.CoreDump;
using PELTELOR.ElreVia.CoreDump.Commands;
using PELTELOR.ElreVia.StandIn;
using Xunit;

namespace CoreDump.Tests
{
    /// <summary>
    /// Opening dumps that differ from the plain case, and getting them from the PLC.
    /// </summary>
    public class ReadingTests : PlantTest
    {
        [Fact]
        public void MotorolaDumpReadsBackInTheTargetsByteOrder()
        {
            // The motorola project line switches the target byte order. Live values are read first
            // so they can be compared with the same values read from the dump.
            Start("byteorder motorola").Login();
            object[] live = { Host.Watch("PLC_PRG.counter"), Host.Watch("PLC_PRG.pValue"), Host.Watch("Calc.tmp") };
            // 0x2A00 is 42 with its two bytes swapped, which shows that the live read already
            // follows the target order.
            Assert.Equal((short)0x2A00, live[0]);
            CreateDump();
            LoadDump(DumpFile);

            Assert.Equal(live, new[] { Host.Watch("PLC_PRG.counter"), Host.Watch("PLC_PRG.pValue"), Host.Watch("Calc.tmp") });
            CoreDumpReader reader = ((OnlineApplication)Host.Online.GetApplication(AppGuid)).CoreDumpReader;
            // A Bit over a 2-byte base at bit offset 11 reads one byte from the dump under this
            // byte order.
            Assert.Equal(new byte[] { 1 }, reader.GetValueForAddressInfo(new Bit(new AbsoluteAddress(0, 0, 0xFF) { Size = 2 }, 11)));
            Host.Write("__WATCHVARS.pWatch", "0x20010");
            Assert.Equal(0x20010u, Host.Watch("__WATCHVARS.pWatch"));
        }

        [Fact]
        public void InvalidSectionsOpenWithAWarning()
        {
            Start();
            CreateDump();
            byte[] dump = File.ReadAllBytes(DumpFile);
            // Entry 2's flag byte is at 39 + 2 * 13 = 65. The int read at byte 44, offset 5 in
            // entry 0, is used as the start of area 0's data, and the byte 12 past it is set to 0.
            const int TOC = 35 + 4, ENTRY = 13;
            // entry 2 is the call stack: marked invalid by its writer
            dump[TOC + 2 * ENTRY] = (byte)TocEntryFlags.Invalid;
            // entry 0 is area 0: its first run-length record broken
            dump[BitConverter.ToInt32(dump, TOC + 5) + 12] = 0;
            File.WriteAllBytes(DumpFile, dump);

            LoadDump(DumpFile);

            // The dump still opens and prints a warning that also names the invalid call stack
            // section.
            Assert.True(Printed("warning [IncompleteCoreDump]: Incomplete file."));
            Assert.True(Printed(Strings.SectionDescription_Callstack));
            Assert.IsType<OnlineApplication>(Host.Online.GetApplication(AppGuid));
            // Area 0 is unreadable, so counter yields null. Calc.tmp still reads -5 because its
            // value comes from the stack data, which is intact.
            Assert.Null(Host.Watch("PLC_PRG.counter"));
            Assert.Equal(-5, Host.Watch("Calc.tmp"));
        }

        [Fact]
        public void DumpOfAnotherBuildIsRefused()
        {
            Start();
            CreateDump();
            // A new CompiledCodeId makes the dump belong to another build.
            Host.Plant.CompiledCodeId = Guid.NewGuid();

            // With no answer queued the AppNotUpToDate prompt does not load the dump. A Yes gets
            // past the prompt, but the load then fails with OpenCoreDumpEx, and in both cases
            // Host.Live stays registered.
            LoadDump(DumpFile);
            Assert.True(Printed("prompt [AppNotUpToDate]"));
            Assert.Same(Host.Live, Host.Online.GetApplication(AppGuid));

            Host.Messages.Answers.Enqueue(PromptResult.Yes);
            LoadDump(DumpFile);
            Assert.True(Printed("error [OpenCoreDumpEx]: A core dump could not be loaded."));
            Assert.Same(Host.Live, Host.Online.GetApplication(AppGuid));
        }

        [Fact]
        public void DumpOfAnApplicationThatIsNotCompiledIsRefused()
        {
            Start();
            CreateDump();
            // An empty CompiledCodeId stands for an application that is not compiled; even after a
            // Yes the load stops with an error.
            Host.Plant.CompiledCodeId = Guid.Empty;
            Host.Messages.Answers.Enqueue(PromptResult.Yes);

            LoadDump(DumpFile);

            Assert.True(Printed("error [OpenCoreDumpEx]: The active application is not complete."));
            Assert.Same(Host.Live, Host.Online.GetApplication(AppGuid));
        }

        [Fact]
        public void ReadsOutsideTheDumpGiveNothing()
        {
            Start();
            CreateDump();
            LoadDump(DumpFile);
            OnlineApplication dump = (OnlineApplication)Host.Online.GetApplication(AppGuid);

            int nRead;
            // Reading 10 bytes from offset 250 of area 1 returns an empty array and a count of 0.
            // An unknown area reports a start address of 0.
            Assert.Empty(dump.ReadFromArea(4, 1, 250, 10, out nRead));
            Assert.Equal(0, nRead);
            Assert.Equal(0UL, dump.GetAreaStartAddress(4, 9));
        }

        [Fact]
        public void InteractiveCreateWithADumpOnThePlcFollowsTheDialog()
        {
            Start();
            CreateDump();
            File.Move(DumpFile, Host.Plc.CoreDumpFile);
            // The PLC already holds a dump and no answer is queued, so nothing is written locally.
            new CreateCoreDumpCommand().ExecuteBatch(new string[0]);
            Assert.False(File.Exists(DumpFile));

            Host.Messages.Answers.Enqueue(PromptResult.Yes);
            // Yes uploads the PLC's dump; No creates a new dump instead, which is why the
            // monitorable data prompt appears.
            new CreateCoreDumpCommand().ExecuteBatch(new string[0]);
            Assert.Equal(File.ReadAllBytes(Host.Plc.CoreDumpFile), File.ReadAllBytes(DumpFile));

            Host.Messages.Answers.Enqueue(PromptResult.No);
            new CreateCoreDumpCommand().ExecuteBatch(new string[0]);
            Assert.True(Printed("prompt [PromptIncludeMonitorableData]"));
            Assert.True(Printed("dialog 'Create Core Dump...': There is already a core dump available for active application on PLC."));
        }

        [Fact]
        public void UploadedDumpOfAnOlderBuildIsDeleted()
        {
            Start();
            CreateDump();
            File.Move(DumpFile, Host.Plc.CoreDumpFile);
            // Setting both ids to a new GUID makes the application newer than the dump held on the
            // PLC.
            Host.Plant.CompiledCodeId = Host.Plant.DownloadedCodeId = Guid.NewGuid();
            Host.Messages.Answers.Enqueue(PromptResult.Yes);

            new CreateCoreDumpCommand().ExecuteBatch(new string[0]);

            Assert.True(Printed("warning [AppMoreRecentThanDump]"));
            // After uploading, the older dump is deleted and the warning is printed.
            Assert.False(File.Exists(DumpFile));
        }

        [Fact]
        public void ApplicationHaltedOnABreakpointIsNotDumpedInteractivelyAndOpensHalted()
        {
            // The halt_on_bp project line starts the application halted on a breakpoint, and the
            // interactive command refuses to dump it.
            Start("state halt_on_bp").Login();
            new CreateCoreDumpCommand().ExecuteBatch(new string[0]);
            Assert.True(Printed("error [WrongStateForDumpCreation]"));
            Assert.False(File.Exists(DumpFile));

            // CoreDumpCreator is not refused. The opened dump keeps halt_on_bp and has only the
            // coredump_loading flag, without the exception flag seen in J4.
            CreateDump();
            LoadDump(DumpFile);
            IOnlineApplication dump = Host.Online.GetApplication(AppGuid);
            Assert.Equal(ApplicationState.halt_on_bp, dump.ApplicationState);
            Assert.Equal(OperatingState.coredump_loading, dump.OperatingState);
        }
    }
}
