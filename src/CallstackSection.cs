/*
 * Reads the call stack section of a core dump back into entries that the host's online interfaces
 * accept. Load seeks to the section's offset and reads a count, then two locations and a stack
 * pointer per entry. This is exactly the order in which CoreDumpCreator.WriteCallstack writes them
 * through its Meta methods. Each entry is resolved to POU information for the application whose
 * Guid the constructor received. The result replaces CallStackList only after the whole section
 * has been read.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// The call stack of the application, innermost entry first. Per entry: POU location and
    /// instance location (area, offset each), then the stack pointer.
    /// </summary>
    internal class CallstackSection : CoreDumpSection
    {
        /// <summary>
        /// The application that the locations belong to, used when asking the compile utilities for
        /// location information.
        /// </summary>
        private readonly Guid _appGuid;

        internal CallstackSection(SwappingBinaryReader binReader, TocEntryFlags flags, uint offset, uint size, Guid appGuid)
            : base(binReader, flags, offset, size)
        {
            _appGuid = appGuid;
        }

        /// <summary>
        /// An empty array until Load has run, so readers never get null.
        /// </summary>
        internal ICallStackEntry[] CallStackList { get; private set; } = new ICallStackEntry[0];

        /// <summary>
        /// The location information of each entry comes from the host's language model utilities;
        /// without them it stays null.
        /// </summary>
        public override void Load()
        {
            // Sections lie at arbitrary offsets in one shared reader, so Load positions the reader
            // itself instead of relying on where the previous read stopped.
            this.BinReader.Position = this.Offset;
            ICompileUtilities2 compileUtils = APEnvironment.LanguageModelUtilitiesOrNull?.CompileUtils as ICompileUtilities2;
            // The count and areas are 32-bit and the stack pointer is 64-bit, matching the
            // creator's Meta(int) and Meta(ulong) writes. A count of 0 gives an empty array.
            ICallStackEntry[] entries = new ICallStackEntry[this.BinReader.MetaReadInt32()];
            for (int i = 0; i < entries.Length; i++)
            {
                // The POU location comes before the instance location. Swapping them would misread
                // every entry.
                DataLocation locationPOU = ReadLocation();
                DataLocation locationInstance = ReadLocation();
                ulong stackPointer = this.BinReader.MetaReadUInt64();
                IDataLocationInformation info = compileUtils?.GetInformationForDataLocation(_appGuid, locationPOU, locationInstance, true);
                entries[i] = new CallStackEntry(locationPOU, locationInstance, stackPointer, info);
            }
            // The property is assigned only after every entry has been read, so a read that throws
            // leaves the previous list in place.
            CallStackList = entries;
        }

        public override string Description
        {
            get { return Strings.SectionDescription_Callstack; }
        }

        /// <summary>
        /// Area is read before offset, in the same order as the creator writes them.
        /// </summary>
        private DataLocation ReadLocation()
        {
            int area = this.BinReader.MetaReadInt32();
            return new DataLocation(area, this.BinReader.MetaReadInt32());
        }

        private class DataLocation : IDataLocation
        {
            internal DataLocation(int area, int offset)
            {
                Area = area;
                Offset = offset;
            }

            public int Area { get; }

            public int Offset { get; }
        }

        private class CallStackEntry : ICallStackEntry2
        {
            internal CallStackEntry(IDataLocation locationPOU, IDataLocation locationInstance, ulong stackPointer, IDataLocationInformation info)
            {
                LocationPOU = locationPOU;
                LocationInstance = locationInstance;
                StackPointer = stackPointer;
                LocationInformation = info;
            }

            public IDataLocation LocationPOU { get; }

            public IDataLocation LocationInstance { get; }

            public ulong StackPointer { get; }

            public IDataLocationInformation LocationInformation { get; }
        }
    }
}
