// Stand-in of the ElreVia host (not the host itself): the PLC as the host reaches it. A device that
// answers the services the plug-in sends, the logger and file upload, and the application on it,
// whose monitoring values come on a WinForms timer tick from the memory the project describes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.StandIn
{
    /// <summary>
    /// Answers the plug-in's device services, reads and logger requests from the memory, call
    /// stack, log and files held by a Plant. ExecuteService dispatches on group and command. For
    /// 31/1 it gives two frames per call-stack entry: first the callee bytes with the entry's stack
    /// pointer, then the POU's own bytes right after them. For 31/2 it gives the core dump's file
    /// name and write time in Unix seconds, for 2/56 an area's start sized by the pointer size, and
    /// for anything else a single error tag. Read takes an absolute address whole or as one bit, a
    /// stack local at its base pointer (or the first frame of its POU) plus callee size and offset,
    /// or a recorded property value; Slice throws when a range leaves the buffer. The logger and
    /// upload Begin methods finish at once in a CompletedResult and never call their callback,
    /// while LiveApplication polls every 20 ms on a WinForms timer while logged in, setting each
    /// expression's raw value or marking it NotAvailable when the read throws.
    /// </summary>
    public class Plc : IOnlineDevice10, ILoggerServiceHandler2
    {
        private const int TAG_ERROR = 0xFF7F;
        private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly Plant _plant;

        public Plc(Plant plant)
        {
            _plant = plant;
        }

        /// <summary>
        /// Makes the stack service (31/1) answer with an error, as an older runtime does.
        /// </summary>
        public bool StackServiceFails { get; set; }

        public bool IsConnected { get; private set; }

        public int CommunicationBufferSize => 0x100;

        public void Connect()
        {
            IsConnected = true;
        }

        /// <summary>
        /// The file of the PLC that holds the application's core dump.
        /// </summary>
        public string CoreDumpFile => Path.Combine(_plant.FilesFolder, _plant.AppName + ".core");

        public ITaggedServiceWriter CreateService(long lCommandGroup, int nCommand)
        {
            return new ServiceTag(0) { Group = lCommandGroup, Command = nCommand };
        }

        /// <summary>
        /// 31/1 the stack frames, 31/2 the core dump file, 2/56 an area's address; else an error.
        /// </summary>
        public IServiceReader ExecuteService(IServiceWriter service)
        {
            ServiceTag request = (ServiceTag)service;
            ServiceTag reply = new ServiceTag(0);
            if (request.Group == 31 && request.Command == 1 && !StackServiceFails)
            {
                foreach (CallEntry entry in _plant.CallStack)
                {
                    Pou pou = (Pou)_plant.GetSignatureById(entry.LocationInformation.CompiledPOU.SignatureId);
                    int start = (int)(entry.StackPointer - _plant.StackStart);
                    reply.Add(StackFrame(Slice(_plant.Stack, start, pou.CalleeSize), entry.StackPointer));
                    reply.Add(StackFrame(Slice(_plant.Stack, start + pou.CalleeSize, pou.Size), null));
                }
            }
            else if (request.Group == 31 && request.Command == 2 && File.Exists(CoreDumpFile))
            {
                ServiceTag info = reply.Add(new ServiceTag(132));
                info.Add(new ServiceTag(2, Encoding.UTF8.GetBytes(Path.GetFileName(CoreDumpFile))));
                info.Add(new ServiceTag(3, BitConverter.GetBytes((uint)(File.GetLastWriteTimeUtc(CoreDumpFile) - UNIX_EPOCH).TotalSeconds)));
            }
            else if (request.Group == 2 && request.Command == 56)
            {
                ulong start = _plant.Area((int)request.Child(19).ReadUInt()).Start;
                reply.Add(new ServiceTag(20, _plant.PointerSize == 4 ? BitConverter.GetBytes((uint)start) : BitConverter.GetBytes(start)));
            }
            else
            {
                reply.Add(new ServiceTag(TAG_ERROR));
            }
            return reply;
        }

        private ServiceTag StackFrame(byte[] data, object pointer)
        {
            ServiceTag frame = new ServiceTag(131);
            frame.Add(new ServiceTag(4, BitConverter.GetBytes((uint)data.Length)));
            frame.Add(new ServiceTag(5, data));
            if (pointer != null)
                frame.Add(new ServiceTag(6, _plant.PointerSize == 4 ? BitConverter.GetBytes(Convert.ToUInt32(pointer)) : BitConverter.GetBytes(Convert.ToUInt64(pointer))));
            return frame;
        }

        /// <summary>
        /// The value at an absolute (with bit), stack relative or callable property address.
        /// </summary>
        public byte[] Read(IAddressInfo addressInfo)
        {
            IAbsoluteAddressInfo absolute = addressInfo as IAbsoluteAddressInfo;
            if (absolute != null)
            {
                if (absolute.BitOffset == 0xFF)
                    return Slice(_plant.Area(absolute.Area).Bytes, absolute.Offset, absolute.Size);
                return new[] { (byte)((Slice(_plant.Area(absolute.Area).Bytes, absolute.Offset, 1)[0] >> absolute.BitOffset) & 1) };
            }
            IStackRelativeAddressInfo3 local = addressInfo as IStackRelativeAddressInfo3;
            if (local != null)
            {
                Pou pou = (Pou)_plant.GetSignatureById(((IAddressInfo2)local).SignatureID);
                ulong basePointer = local.BasePointer != 0 ? local.BasePointer
                    : _plant.CallStack.First(e => e.LocationInformation.CompiledPOU == pou).StackPointer;
                return Slice(_plant.Stack, (int)(basePointer - _plant.StackStart) + pou.CalleeSize + local.Offset, local.Size);
            }
            IPropertyAddressInfo property = addressInfo as IPropertyAddressInfo;
            if (property != null)
                return _plant.PropertyValues[Plant.Key(property)];
            throw new NotSupportedException("The PLC stand-in does not read " + addressInfo.GetType().Name);
        }

        public static byte[] Slice(byte[] data, int start, int count)
        {
            if (start < 0 || count < 0 || start + count > data.Length)
                throw new ArgumentOutOfRangeException("start", "Outside the memory");
            byte[] slice = new byte[count];
            Array.Copy(data, start, slice, 0, count);
            return slice;
        }

        #region logger
        public ILoggerServiceHandler CreateLoggerServiceHandler()
        {
            return this;
        }

        public IAsyncResult BeginGetLoggerEntries(AsyncCallback callback, object state, int nFirstEntry, int nMaxEntries, string stLogger)
        {
            return new CompletedResult(state, _plant.Log.ToArray());
        }

        public ILoggerEntries[] EndGetLoggerEntries(IAsyncResult asyncResult)
        {
            return (ILoggerEntries[])((CompletedResult)asyncResult).Value;
        }

        public IAsyncResult BeginGetComponentName(AsyncCallback callback, object state, uint[] componentIds)
        {
            Hashtable names = new Hashtable();
            foreach (LogEntry entry in _plant.Log.Where(e => componentIds.Contains(e.ComponentId)))
                names[entry.ComponentId] = entry.ComponentName;
            return new CompletedResult(state, names);
        }

        public Hashtable EndGetComponentName(IAsyncResult asyncResult)
        {
            return (Hashtable)((CompletedResult)asyncResult).Value;
        }
        #endregion

        public IFileUpload CreateFileUpload(Stream file, string stRuntimeFileName)
        {
            return new FileUpload(Path.Combine(_plant.FilesFolder, stRuntimeFileName), file);
        }

        private class FileUpload : IFileUpload
        {
            private readonly string _plcFile;
            private readonly Stream _file;

            internal FileUpload(string plcFile, Stream file)
            {
                _plcFile = plcFile;
                _file = file;
            }

            public IAsyncResult BeginUpload(AsyncCallback callback, object state)
            {
                using (FileStream source = File.OpenRead(_plcFile))
                    source.CopyTo(_file);
                return new CompletedResult(state, null);
            }

            public void EndUpload(IAsyncResult asyncResult)
            {
            }

            public void Cancel()
            {
            }
        }
    }

    /// <summary>
    /// A request or reply of a device service: a tag with data or with sub tags.
    /// </summary>
    public class ServiceTag : ITaggedServiceWriter, IDataTagWriter, IServiceReader, IServiceTagReader
    {
        private readonly List<ServiceTag> _children = new List<ServiceTag>();
        private byte[] _data;

        public ServiceTag(int nTagId, byte[] data = null)
        {
            TagId = nTagId;
            _data = data ?? new byte[0];
        }

        public long Group { get; set; }
        public int Command { get; set; }
        public int TagId { get; }

        public ServiceTag Add(ServiceTag child)
        {
            _children.Add(child);
            return child;
        }

        public ServiceTag Child(int nTagId) => _children.First(c => c.TagId == nTagId);

        public IDataTagWriter AddDataTag(int nTagId, ContentAlignment alignment) => Add(new ServiceTag(nTagId));

        public void Write(int nValue) => _data = BitConverter.GetBytes(nValue);

        public uint ReadUInt() => BitConverter.ToUInt32(_data, 0);

        public ulong ReadULong() => BitConverter.ToUInt64(_data, 0);

        public byte[] ReadBytes() => _data;

        public string ReadString() => Encoding.UTF8.GetString(_data);

        public IEnumerator<IServiceTagReader> GetEnumerator() => _children.Cast<IServiceTagReader>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CompletedResult : IAsyncResult
    {
        public CompletedResult(object state, object value)
        {
            AsyncState = state;
            Value = value;
        }

        public object Value { get; }
        public object AsyncState { get; }
        public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
        public bool CompletedSynchronously => true;
        public bool IsCompleted => true;
    }

    /// <summary>
    /// The application on the PLC as the host's online manager holds it.
    /// </summary>
    public class LiveApplication : IOnlineApplication11
    {
        private readonly Plant _plant;
        private readonly Plc _plc;
        private readonly List<IMonitoringExpression> _expressions = new List<IMonitoringExpression>();
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 20 };

        public LiveApplication(Plant plant, Plc plc)
        {
            _plant = plant;
            _plc = plc;
            _timer.Tick += DeliverValues;
            _timer.Start();
        }

        public Guid ApplicationGuid => _plant.AppGuid;
        public bool IsLoggedIn { get; set; }
        public ApplicationState ApplicationState => _plant.State;
        public OperatingState OperatingState => OperatingState.none;
        public Guid CodeId => _plant.DownloadedCodeId;
        public Guid DataId => _plant.DownloadedDataId;
        public int ApplicationSessionId => 7;
        public IOnlineDevice OnlineDevice => _plc;
        public ICallStackEntry[] CallStack => _plant.CallStack.ToArray();
        public IDataLocation CurrentPosition => _plant.CallStack.FirstOrDefault()?.LocationPOU;
        public string CurrentInstancePath => _plant.CallStack.FirstOrDefault()?.LocationInformation?.InstancePath;

        public void AddMonitoringExpression(IMonitoringExpression monexp) => _expressions.Add(monexp);

        public void RemoveMonitoringExpression(IMonitoringExpression monexp) => _expressions.Remove(monexp);

        public void WriteVariables(IOnlineVarRef[] variables)
        {
            throw new NotSupportedException("The PLC stand-in does not write variables");
        }

        public ulong GetAreaStartAddress(int pointerSize, int areaIndex) => _plant.Area(areaIndex).Start;

        public byte[] ReadFromArea(int pointerSize, int areaIndex, int offset, int size, out int sizeRead)
        {
            byte[] data = Plc.Slice(_plant.Area(areaIndex).Bytes, offset, size);
            sizeRead = data.Length;
            return data;
        }

        /// <summary>
        /// A value that the PLC cannot give makes the expression NotAvailable.
        /// </summary>
        private void DeliverValues(object sender, EventArgs e)
        {
            if (!IsLoggedIn)
                return;
            foreach (IMonitoringExpression monexp in _expressions.ToArray())
            {
                try
                {
                    monexp.RawValue = _plc.Read(monexp.VarRef.AddressInfo);
                }
                catch (Exception)
                {
                    monexp.State = VarRefState.NotAvailable;
                }
            }
        }
    }
}
