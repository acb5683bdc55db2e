using System;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// This class represents the slot of the local stack with may contain callee and/or local and/or input variables etc. depending on the type and the size of the function
    /// </summary>
    class RawStackFrame
    {
        private byte[] _data;

        /// <summary>
        /// Default UInt32.MaxValue marks an unset size.
        /// </summary>
        public uint Size
        {
            get;
            set;
        } = UInt32.MaxValue;

        public object Pointer
        {
            get;
            set;
        } = 0;

        public RawStackFrame()
        {
        }

        /// <summary>
        /// Returns a copy of the first Size bytes; Size must not exceed the stored array length,
        /// and with Size still at the default the getter fails.
        /// </summary>
        public byte[] Data
        {
            get
            {
                byte[] dataRead = new byte[Size];
                Array.Copy(_data, dataRead, Size);
                return dataRead;
            }
            set { _data = value; }
        }
    }
}
