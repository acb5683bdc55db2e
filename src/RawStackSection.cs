using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// The raw stack as StackDataLoader collects it. Per frame: size, pointer (by pointer size, 0
    /// for none), data. A frame with a pointer starts the frame of the next call stack entry (its
    /// callee part); the frames after it without a pointer hold that entry's locals.
    /// </summary>
    internal class RawStackSection : CoreDumpSection
    {
        private readonly int _pointerSize;
        private readonly LList<RawStackFrame> _frames = new LList<RawStackFrame>();

        internal RawStackSection(SwappingBinaryReader binReader, TocEntryFlags flags, uint offset, uint size, int pointerSize)
            : base(binReader, flags, offset, size)
        {
            _pointerSize = pointerSize;
        }

        public override void Load()
        {
            this.BinReader.Position = this.Offset;
            int count = this.BinReader.MetaReadInt32();
            for (int i = 0; i < count; i++)
            {
                RawStackFrame frame = new RawStackFrame();
                frame.Size = this.BinReader.MetaReadUInt32();
                if (_pointerSize == 4)
                    frame.Pointer = this.BinReader.MetaReadUInt32();
                else
                    frame.Pointer = this.BinReader.MetaReadUInt64();
                frame.Data = this.BinReader.ReadRawBytes((int)frame.Size);
                _frames.Add(frame);
            }
        }

        public override string Description
        {
            get { return Strings.SectionDescription_RawStack; }
        }

        /// <summary>
        /// Reads aiw.Size bytes at the stack relative offset within the locals of call stack entry
        /// stackFrameIndex.
        /// </summary>
        internal byte[] GetRawData(int stackFrameIndex, AddressInfoWrapper aiw)
        {
            int offset = (aiw.AddressInfo as IStackRelativeAddressInfo).Offset;
            byte[] locals = GetLocals(stackFrameIndex);
            if (offset < 0 || aiw.Size < 0 || (long)offset + aiw.Size > locals.Length)
            {
                throw new AddressNotTranslatableException(string.Format("The Core-Dump does not contain this variable of stack frame {0}", stackFrameIndex));
            }
            byte[] data = new byte[aiw.Size];
            Array.Copy(locals, offset, data, 0, aiw.Size);
            return data;
        }

        private byte[] GetLocals(int stackFrameIndex)
        {
            LList<byte> locals = new LList<byte>();
            int entry = -1;
            foreach (RawStackFrame frame in _frames)
            {
                if (Convert.ToUInt64(frame.Pointer) != 0)
                    entry++;
                else if (entry == stackFrameIndex)
                    locals.AddRange(frame.Data);
                if (entry > stackFrameIndex)
                    break;
            }
            return locals.ToArray();
        }
    }
}
