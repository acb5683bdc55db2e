/*
 * Writes a binary core dump in three parts. First comes the header: version, flags, and the code
 * and data ids. Next is the table of contents, and after it the sections. Because section sizes
 * are not known in advance, CreateAndStore reserves room for the table and runs one writer
 * delegate per section in order. Each writer records its start offset, the bytes written and the
 * flags it returns, and the table is filled in at the end. The Meta methods put every structural
 * number into the target's byte order. Raw memory, stack data and property values are copied as
 * the device delivered them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// Writes a core dump of the running application: header, table of contents, one section per
    /// memory area, call stack, raw stack, device log and, when asked, the values of the callable
    /// properties. The numbers of the dump's structure are written in the compile context's byte
    /// order.
    /// </summary>
    internal class CoreDumpCreator
    {
        /// <summary>
        /// Written as two bytes, high byte first, whatever the target's byte order.
        /// </summary>
        private const ushort VERSION = 1;
        /// <summary>
        /// Flags byte, tag, offset and size.
        /// </summary>
        private const int TOC_ENTRY_SIZE = 13;

        private readonly Guid _appGuid;
        /// <summary>
        /// Used only for memory area chunks. Each chunk is encoded on its own.
        /// </summary>
        private readonly ICompression _compression = new RLECompression();
        /// <summary>
        /// These fields are set at the start of CreateAndStore and used by all writers, so one
        /// instance must not write two dumps at the same time.
        /// </summary>
        private IOnlineApplication _onlApp;
        private ICompileContext10 _comcon;
        private BinaryWriter _writer;
        private bool _motorola;

        internal CoreDumpCreator(Guid appGuid)
        {
            _appGuid = appGuid;
        }

        /// <summary>
        /// Adds the values of the callable properties (MONITORING_CALL).
        /// </summary>
        internal bool IncludeMonitorableProperties { get; set; }

        /// <summary>
        /// Returns false when the user aborted; no file is left then, nor after an error.
        /// </summary>
        internal bool CreateAndStore(string fileName)
        {
            // These lookups run before the file is opened, so a failure here throws without
            // creating a file.
            _onlApp = APEnvironment.OnlineMgr.GetApplication(_appGuid);
            _comcon = APEnvironment.LanguageModelMgr.GetReferenceContextIfAvailable(_appGuid) as ICompileContext10;
            _motorola = ((ICompileContext)_comcon).Codegenerator.MotorolaByteOrder;

            // The list order is also the order of the sections in the file and in the table of
            // contents. The writers run only later, once the file is open.
            LList<KeyValuePair<TOC_TAGS, Func<TocEntryFlags>>> sections = new LList<KeyValuePair<TOC_TAGS, Func<TocEntryFlags>>>();
            foreach (IMemoryArea area in _comcon.MemoryAreas)
            {
                // Each iteration has its own area variable, so every delegate writes its own area
                // and not the last one.
                sections.Add(new KeyValuePair<TOC_TAGS, Func<TocEntryFlags>>(TOC_TAGS.AREA_DATA, () => WriteMemoryArea(area)));
            }
            sections.Add(new KeyValuePair<TOC_TAGS, Func<TocEntryFlags>>(TOC_TAGS.CALLSTACK, WriteCallstack));
            sections.Add(new KeyValuePair<TOC_TAGS, Func<TocEntryFlags>>(TOC_TAGS.RAWSTACK, WriteRawStack));
            sections.Add(new KeyValuePair<TOC_TAGS, Func<TocEntryFlags>>(TOC_TAGS.DEVICE_LOG, WriteDeviceLog));
            if (IncludeMonitorableProperties)
            {
                sections.Add(new KeyValuePair<TOC_TAGS, Func<TocEntryFlags>>(TOC_TAGS.MONITORING_CALL, WriteMonitoringCalls));
            }

            bool stored = false;
            IProgressCallback progress = APEnvironment.Engine.StartLengthyOperation();
            try
            {
                // The using block sits inside the try. The file is therefore closed before the
                // finally block deletes it on abort or error.
                using (AuthFileStream file = AuthFile.Create(fileName))
                {
                    _writer = new BinaryWriter(file);
                    WriteHeader();
                    // The table of contents follows the header; its room is kept free until the
                    // sections are written.
                    long tocPosition = file.Position;
                    // This skips the table's room. With 3 memory areas and no monitoring there are
                    // 6 sections: 4 + 6 × 13 = 82 bytes, so the first section starts at offset 35
                    // + 82 = 117, after a header of 2 + 1 + 16 + 16 = 35 bytes.
                    file.Position += 4 + sections.Count * TOC_ENTRY_SIZE;
                    TocEntryFlags[] flags = new TocEntryFlags[sections.Count];
                    uint[] offsets = new uint[sections.Count];
                    uint[] sizes = new uint[sections.Count];
                    for (int i = 0; i < sections.Count; i++)
                    {
                        // Returning here leaves stored false, so the finally block deletes the
                        // partly written file.
                        if (progress.Aborting)
                            return false;
                        progress.NextTask(Strings.WritingSections + " " + Strings.ResourceManager.GetString(sections[i].Key.ToString(), Strings.Culture));
                        // Offset and size are measured on the stream, so the size is what was
                        // actually written, compressed or not. Both are stored as 32-bit values.
                        offsets[i] = (uint)file.Position;
                        flags[i] = sections[i].Value();
                        sizes[i] = (uint)(file.Position - offsets[i]);
                    }

                    if (progress.Aborting)
                        return false;
                    progress.NextTask(Strings.WritingTOC);
                    // The table is written back into the reserved room once all offsets and sizes
                    // are known.
                    file.Position = tocPosition;
                    Meta(sections.Count);
                    for (int i = 0; i < sections.Count; i++)
                    {
                        _writer.Write((byte)flags[i]);
                        Meta((uint)sections[i].Key);
                        Meta(offsets[i]);
                        Meta(sizes[i]);
                    }
                    _writer.Flush();
                    stored = true;
                }
            }
            finally
            {
                progress.Finish();
                if (!stored)
                {
                    // Runs on abort and on any exception. An exception still propagates after the
                    // deletion.
                    AuthFile.Delete(fileName);
                }
            }
            return true;
        }

        private void WriteHeader()
        {
            // The flags byte records the byte order that a reader must use for the Meta numbers,
            // and whether the application was halted at a breakpoint.
            HeaderFlags flags = _motorola ? HeaderFlags.MOTOROLA_BYTE_ORDER : 0;
            if (_onlApp.ApplicationState == ApplicationState.halt_on_bp)
            {
                flags |= HeaderFlags.STATE_HALT_ON_BP;
            }
            _writer.Write((byte)(VERSION >> 8));
            _writer.Write((byte)VERSION);
            _writer.Write((byte)flags);
            _writer.Write(_onlApp.CodeId.ToByteArray());
            _writer.Write(_onlApp.DataId.ToByteArray());
        }

        /// <summary>
        /// Area index, size and start address, then the area's bytes read in chunks the device can
        /// carry; a chunk that cannot be read is written as zeros and makes the section incomplete.
        /// </summary>
        private TocEntryFlags WriteMemoryArea(IMemoryArea area)
        {
            TocEntryFlags flags = TocEntryFlags.None;
            Meta(area.Index);
            Meta((uint)area.Size);
            WritePointer(GetAreaStartAddress(area.Index));
            // The area is read in chunks no larger than the device's communication buffer. With a
            // size of 10000 and a buffer of 4096, the chunks are 4096, 4096 and 1808 bytes.
            int chunkSize = ((IOnlineDevice10)_onlApp.OnlineDevice).CommunicationBufferSize;
            for (int offset = 0; offset < area.Size; offset += chunkSize)
            {
                int size = Math.Min(chunkSize, area.Size - offset);
                try
                {
                    byte[] data = RawDataLoader.LoadFromOnlineApplication(_onlApp, (ushort)area.Index, offset, size);
                    _compression.Encode(_writer, data, data.Length);
                }
                catch (LoadingRawDataException)
                {
                    // Zeros of the chunk's full size keep the later chunks at their proper offsets
                    // in the area.
                    _compression.WriteZero(_writer, size);
                    flags |= TocEntryFlags.Incomplete;
                }
            }
            return flags;
        }

        private ulong GetAreaStartAddress(int areaIndex)
        {
            IOnlineDevice onlDevice = _onlApp.OnlineDevice;
            // This asks the device for the area's address, using the application's session id and
            // the area index. The reply tags are scanned for the address tag, which is read as 32
            // or 64 bits by pointer size. If that tag is absent, the result is 0.
            ITaggedServiceWriter serviceWriter = onlDevice.CreateService((long)ServiceCommandGroups.APPLICATION, (int)AppServiceCommands.GET_AREA_ADDRESS);
            serviceWriter.AddDataTag((int)AppServiceTags.TAG_APPL_ID, ContentAlignment.Align40).Write(_onlApp.ApplicationSessionId);
            serviceWriter.AddDataTag((int)AppServiceTags.TAG_APPL_AREA_INDEX, ContentAlignment.Align40).Write(areaIndex);
            foreach (IServiceTagReader tag in onlDevice.ExecuteService(serviceWriter))
            {
                if (tag.TagId == (int)AppServiceTags.TAG_APPL_AREA_ADDRESS)
                    return _comcon.PointerSize == 4 ? tag.ReadUInt() : tag.ReadULong();
            }
            return 0;
        }

        private TocEntryFlags WriteCallstack()
        {
            // The layout per entry is POU area and offset, instance area and offset, then the
            // stack pointer. It is the layout that CallstackSection.Load reads.
            ICallStackEntry[] callStack = _onlApp.CallStack;
            Meta(callStack.Length);
            foreach (ICallStackEntry2 entry in callStack)
            {
                Meta(entry.LocationPOU.Area);
                Meta(entry.LocationPOU.Offset);
                Meta(entry.LocationInstance.Area);
                Meta(entry.LocationInstance.Offset);
                Meta(entry.StackPointer);
            }
            return TocEntryFlags.None;
        }

        private TocEntryFlags WriteRawStack()
        {
            RawStackFrame[] frames;
            bool bIncomplete;
            // Frames are written even when reading failed partly. The section is then flagged
            // incomplete, either when ReadStackValues returns false or when it reports incomplete.
            bool bRead = new StackDataLoader(_appGuid, _comcon.PointerSize).ReadStackValues(_onlApp.CallStack, out frames, out bIncomplete);
            Meta(frames.Length);
            foreach (RawStackFrame frame in frames)
            {
                Meta(frame.Size);
                WritePointer(frame.Pointer);
                // Frame data is written as raw bytes, with no compression or byte swapping.
                _writer.Write(frame.Data);
            }
            return (bRead && !bIncomplete) ? TocEntryFlags.None : TocEntryFlags.Incomplete;
        }

        private TocEntryFlags WriteDeviceLog()
        {
            DeviceLogDataLoader loader = new DeviceLogDataLoader(_appGuid);
            ILoggerEntries[] entries = loader.LoadLogEntries();
            ArrayList componentIds = new ArrayList();
            // Component ids are collected without duplicates, so each name is asked for once.
            foreach (ILoggerEntries entry in entries)
            {
                if (!componentIds.Contains(entry.ComponentId))
                    componentIds.Add(entry.ComponentId);
            }
            Hashtable componentNames = loader.LoadComponentNames(componentIds);

            Meta(entries.Length);
            foreach (ILoggerEntries entry in entries)
            {
                // The timestamp format is a single byte and is not swapped. The timestamp takes 8
                // bytes, and severity, component id and info id take 4 bytes each, as
                // DeviceLogSection.Load reads them.
                _writer.Write(entry.TimestampFormat);
                Meta(entry.Timestamp);
                Meta(entry.Severity);
                Meta(entry.ComponentId);
                // A missing name table or a missing name is written as an empty string, so the
                // reader always finds a length.
                Meta((componentNames != null ? componentNames[entry.ComponentId] as string : null) ?? string.Empty);
                Meta(entry.InfoId);
                Meta(entry.Text);
            }
            return TocEntryFlags.None;
        }

        /// <summary>
        /// The values of the callable properties, each read through a VarRef on its address; a
        /// value that cannot be read is left out and makes the section incomplete.
        /// </summary>
        private TocEntryFlags WriteMonitoringCalls()
        {
            TocEntryFlags flags = TocEntryFlags.None;
            LList<KeyValuePair<IPropertyAddressInfo, byte[]>> values = new LList<KeyValuePair<IPropertyAddressInfo, byte[]>>();
            // All values are read before anything is written, so the count written next equals the
            // properties that could actually be read.
            foreach (IPropertyAddressInfo property in _comcon.CallableProperties)
            {
                try
                {
                    values.Add(new KeyValuePair<IPropertyAddressInfo, byte[]>(property, RawDataLoader.LoadFromOnlineApplication(_onlApp, new VarRef(_appGuid, property))));
                }
                catch (LoadingRawDataException)
                {
                    flags |= TocEntryFlags.Incomplete;
                }
            }

            Meta(values.Count);
            foreach (KeyValuePair<IPropertyAddressInfo, byte[]> value in values)
            {
                Meta(value.Key.AreaInstance);
                Meta(value.Key.OffsetInstance);
                Meta(value.Key.AreaProperty);
                Meta(value.Key.OffsetGet);
                Meta(value.Value.Length);
                // The value's bytes follow its length unchanged, in the device's own layout.
                _writer.Write(value.Value);
            }
            return flags;
        }

        #region numbers of the dump's structure
        private void WritePointer(object pointer)
        {
            // A 4-byte pointer size gives 4 bytes in the file and any other size gives 8. Convert
            // throws when the value does not fit.
            if (_comcon.PointerSize == 4)
                Meta(Convert.ToUInt32(pointer));
            else
                Meta(Convert.ToUInt64(pointer));
        }

        private void Meta(int value)
        {
            MetaBytes(BitConverter.GetBytes(value));
        }

        private void Meta(uint value)
        {
            MetaBytes(BitConverter.GetBytes(value));
        }

        private void Meta(ulong value)
        {
            MetaBytes(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Length in bytes, then the UTF-8 bytes.
        /// </summary>
        private void Meta(string text)
        {
            // The length is a count of bytes, not characters: "Ä" gives 2. An empty string writes
            // only the length 0.
            byte[] data = Encoding.UTF8.GetBytes(text);
            Meta(data.Length);
            _writer.Write(data);
        }

        private void MetaBytes(byte[] data)
        {
            // BitConverter uses the machine's order, so bytes are reversed only when the target's
            // order differs. On a little-endian PC writing for a Motorola target, 0x12345678
            // becomes 12 34 56 78.
            if (_motorola == BitConverter.IsLittleEndian)
                Array.Reverse(data);
            _writer.Write(data);
        }
        #endregion
    }
}
