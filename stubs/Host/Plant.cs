// Stand-in of the ElreVia host (not the host itself): the described project, its compiled
// application (the reference compile context) and what the PLC holds, read from a plain text file.
//
// One item a line, words split by blanks, '#' starts a comment; numbers are decimal or 0x hex,
// HEX is a row of byte pairs; a line may only name what earlier lines declared.
//   device NAME GUID                          the device object of the project
//   application NAME GUID                     the application object below the device
//   pointersize 4|8
//   byteorder intel|motorola                  of the code generator and the PLC
//   compiled CODEID DATAID                    ids of the compiled application
//   downloaded CODEID DATAID                  ids of the application on the PLC
//   state Run|stop|halt_on_bp                 state of the application on the PLC
//   setting NAME VALUE                        a target setting of the device
//   area INDEX SIZE START                     memory area of the application, START its address
//   memory AREA OFFSET HEX                    bytes the PLC holds in an area
//   pou NAME ID Program|Function|FunctionBlock CALLEESIZE SIZE AREA:OFFSET     (code location)
//   var POU.NAME TYPE abs AREA OFFSET [BIT]
//   var POU.NAME TYPE deref POINTERVAR OFFSET
//   var POU.NAME TYPE array ARRAYVAR INDEXVAR LOWER UPPER
//   var POU.NAME TYPE stack OFFSET            a local of the POU, on the stack
//   var POU.NAME TYPE property AREAINSTANCE OFFSETINSTANCE AREAPROPERTY OFFSETGET   callable property
//   call POU AREA:OFFSET INSTANCEAREA:INSTANCEOFFSET STACKPOINTER   call stack entry, innermost first
//   stack START HEX                           stack memory of the PLC
//   propvalue POU.NAME HEX                    what the PLC's getter of a callable property gives
//   log FORMAT TIMESTAMP SEVERITY COMPONENTID COMPONENTNAME INFOID TEXT...   device log entry
//   files DIR                                 folder of the PLC's files, relative to this file
// TYPE is BOOL, BYTE, INT, UINT, DINT, UDINT, LINT, REAL or POINTER. A stack local lies at the
// frame's stack pointer + callee size + OFFSET.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.StandIn
{
    public class Plant : ICompileContext10, ICodeGenerator
    {
        public string Path { get; private set; }
        public string DeviceName { get; private set; }
        public Guid DeviceGuid { get; private set; }
        public string AppName { get; private set; }
        public Guid AppGuid { get; private set; }
        public int PointerSize { get; set; } = 4;
        public bool MotorolaByteOrder { get; set; }
        public Guid CompiledCodeId { get; set; }
        public Guid CompiledDataId { get; set; }
        public Guid DownloadedCodeId { get; set; }
        public Guid DownloadedDataId { get; set; }
        public ApplicationState State { get; set; } = ApplicationState.Run;
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();
        public List<Area> Areas { get; } = new List<Area>();
        public List<Pou> Pous { get; } = new List<Pou>();
        public Dictionary<string, VarRef> Variables { get; } = new Dictionary<string, VarRef>();
        public List<CallEntry> CallStack { get; } = new List<CallEntry>();
        public ulong StackStart { get; set; }
        public byte[] Stack { get; set; } = new byte[0];
        public Dictionary<Tuple<int, int, int, int>, byte[]> PropertyValues { get; } = new Dictionary<Tuple<int, int, int, int>, byte[]>();
        public List<LogEntry> Log { get; } = new List<LogEntry>();
        public string FilesFolder { get; set; }

        public ByteOrder ByteOrder => MotorolaByteOrder ? ByteOrder.Motorola : ByteOrder.Intel;

        public static Plant Load(string stPath)
        {
            Plant plant = new Plant { Path = System.IO.Path.GetFullPath(stPath) };
            plant.FilesFolder = System.IO.Path.GetDirectoryName(plant.Path);
            int nLine = 0;
            foreach (string line in File.ReadAllLines(stPath))
            {
                nLine++;
                string[] w = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (w.Length > 0)
                        plant.Read(w);
                }
                catch (Exception ex)
                {
                    throw new FormatException(string.Format("{0}({1}): {2}", stPath, nLine, ex.Message), ex);
                }
            }
            return plant;
        }

        private void Read(string[] w)
        {
            switch (w[0])
            {
                case "device": DeviceName = w[1]; DeviceGuid = new Guid(w[2]); break;
                case "application": AppName = w[1]; AppGuid = new Guid(w[2]); break;
                case "pointersize": PointerSize = (int)Number(w[1]); break;
                case "byteorder": MotorolaByteOrder = w[1] == "motorola"; break;
                case "compiled": CompiledCodeId = new Guid(w[1]); CompiledDataId = new Guid(w[2]); break;
                case "downloaded": DownloadedCodeId = new Guid(w[1]); DownloadedDataId = new Guid(w[2]); break;
                case "state": State = (ApplicationState)Enum.Parse(typeof(ApplicationState), w[1]); break;
                case "setting": Settings[w[1]] = w[2]; break;
                case "area": Areas.Add(new Area((int)Number(w[1]), (int)Number(w[2]), Number(w[3]))); break;
                case "memory": Hex(w[3]).CopyTo(Area((int)Number(w[1])).Bytes, (int)Number(w[2])); break;
                case "pou": Pous.Add(new Pou(w[1], (int)Number(w[2]), (Operator)Enum.Parse(typeof(Operator), w[3]), (int)Number(w[4]), (int)Number(w[5]), Location(w[6]))); break;
                case "var": ReadVariable(w); break;
                case "call": CallStack.Add(new CallEntry(Location(w[2]), Location(w[3]), Number(w[4]), GetInformation(Location(w[2]), Location(w[3])))); break;
                case "stack": StackStart = Number(w[1]); Stack = Hex(w[2]); break;
                case "propvalue": PropertyValues[Key((PropertyAddress)Variables[w[1]].AddressInfo)] = Hex(w[2]); break;
                case "log": Log.Add(new LogEntry(w)); break;
                case "files": FilesFolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), w[1]); break;
                default: throw new FormatException("unknown item " + w[0]);
            }
        }

        private void ReadVariable(string[] w)
        {
            string stPou = w[1].Substring(0, w[1].IndexOf('.'));
            Pou pou = (Pou)GetSignature(stPou);
            TypeClass type = (TypeClass)Enum.Parse(typeof(TypeClass), w[2], true);
            Address address;
            switch (w[3])
            {
                case "abs": address = new AbsoluteAddress((int)Number(w[4]), (int)Number(w[5]), w.Length > 6 ? (byte)Number(w[6]) : (byte)0xFF); break;
                case "deref": address = new DeRefAddress(Variables[w[4]].AddressInfo, (int)Number(w[5])); break;
                case "array": address = new ArrayElementAddress(Variables[w[4]].AddressInfo, Variables[w[5]].AddressInfo, Number(w[6]), Number(w[7])); break;
                case "stack": address = new StackRelativeAddress((int)Number(w[4])); pou.Locals.Add(new Variable(w[1].Substring(stPou.Length + 1))); break;
                case "property": address = new PropertyAddress((int)Number(w[4]), (int)Number(w[5]), (int)Number(w[6]), (int)Number(w[7])); break;
                default: throw new FormatException("unknown kind of address " + w[3]);
            }
            address.Type = new SimpleType(type);
            address.Size = address is AbsoluteAddress && w.Length > 6 ? 1 : SizeOf(type);
            address.SignatureID = pou.Id;
            Variables[w[1]] = new VarRef(address);
        }

        public static ulong Number(string stNumber)
        {
            return stNumber.StartsWith("0x") ? ulong.Parse(stNumber.Substring(2), NumberStyles.HexNumber) : (ulong)long.Parse(stNumber);
        }

        private static byte[] Hex(string stHex)
        {
            return Enumerable.Range(0, stHex.Length / 2).Select(i => Convert.ToByte(stHex.Substring(2 * i, 2), 16)).ToArray();
        }

        private static Location Location(string stLocation)
        {
            string[] parts = stLocation.Split(':');
            return new Location((int)Number(parts[0]), (int)Number(parts[1]));
        }

        public static Tuple<int, int, int, int> Key(IPropertyAddressInfo property)
        {
            return Tuple.Create(property.AreaInstance, property.OffsetInstance, property.AreaProperty, property.OffsetGet);
        }

        public int SizeOf(TypeClass type)
        {
            switch (type)
            {
                case TypeClass.Int:
                case TypeClass.Uint: return 2;
                case TypeClass.Dint:
                case TypeClass.Udint:
                case TypeClass.Real: return 4;
                case TypeClass.Lint: return 8;
                case TypeClass.Pointer: return PointerSize;
                default: return 1;
            }
        }

        public Area Area(int nIndex)
        {
            return Areas.First(a => a.Index == nIndex);
        }

        /// <summary>
        /// The POU whose code holds the location (the last that starts at or before it), with the
        /// instance path in the application and, but for a function, the instance; null for a
        /// location in no POU.
        /// </summary>
        public IDataLocationInformation GetInformation(IDataLocation locationPOU, IDataLocation locationInstance)
        {
            Pou pou = Pous.Where(p => p.Code.Area == locationPOU.Area && p.Code.Offset <= locationPOU.Offset).OrderBy(p => p.Code.Offset).LastOrDefault();
            if (pou == null)
                return null;
            VarRef instance = pou.POUType == Operator.Function ? null : new VarRef(
                new AbsoluteAddress(locationInstance.Area, locationInstance.Offset, 0xFF) { Size = pou.Size, SignatureID = pou.Id }) { WatchExpression = new Expression(pou.Name) };
            return new LocationInformation(AppName + "." + pou.Name, instance, pou);
        }

        public VarRef Variable(string stName)
        {
            VarRef varRef;
            if (!Variables.TryGetValue(stName, out varRef))
                throw new ArgumentException("No variable " + stName);
            return varRef;
        }

        #region ICompileContext10
        public ICodeGenerator Codegenerator => this;

        public ISignature GetSignature(string stName) => Pous.FirstOrDefault(p => p.Name == stName);

        public ISignature GetSignatureById(int nId) => Pous.FirstOrDefault(p => p.Id == nId);

        public IMemoryArea[] MemoryAreas => Areas.ToArray();

        public IPropertyAddressInfo[] CallableProperties => Variables.Values.Select(v => v.AddressInfo).OfType<IPropertyAddressInfo>().ToArray();
        #endregion
    }

    public class Area : IMemoryArea
    {
        public Area(int nIndex, int nSize, ulong start)
        {
            Index = nIndex;
            Size = nSize;
            Start = start;
            Bytes = new byte[nSize];
        }

        public int Index { get; }
        public int Size { get; }
        public ulong Start { get; }
        public byte[] Bytes { get; }
    }

    public class Pou : ISignature, ICompiledPOU
    {
        public Pou(string stName, int nId, Operator type, int nCalleeSize, int nSize, Location code)
        {
            Name = stName;
            Id = nId;
            POUType = type;
            CalleeSize = nCalleeSize;
            Size = nSize;
            Code = code;
        }

        public string Name { get; }
        public int Id { get; }
        public Operator POUType { get; }
        public int CalleeSize { get; }
        public int Size { get; }
        public Location Code { get; }
        public List<IVariable> Locals { get; } = new List<IVariable>();
        public IVariable[] Inputs => new IVariable[0];
        public IVariable[] Outputs => new IVariable[0];
        IVariable[] ISignature.Locals => Locals.ToArray();
        public int SignatureId => Id;
    }

    public class Variable : IVariable
    {
        public Variable(string stName) { Name = stName; }
        public string Name { get; }
    }

    public class SimpleType : IType
    {
        public SimpleType(TypeClass typeClass) { Class = typeClass; }
        public TypeClass Class { get; }
    }

    public class Location : IDataLocation
    {
        public Location(int nArea, int nOffset) { Area = nArea; Offset = nOffset; }
        public int Area { get; }
        public int Offset { get; }
    }

    public class LocationInformation : IDataLocationInformation
    {
        public LocationInformation(string stInstancePath, IVarRef instance, ICompiledPOU pou) { InstancePath = stInstancePath; VarRef = instance; CompiledPOU = pou; }
        public string InstancePath { get; }
        public IVarRef VarRef { get; }
        public ICompiledPOU CompiledPOU { get; }
    }

    public class CallEntry : ICallStackEntry2
    {
        public CallEntry(IDataLocation locationPOU, IDataLocation locationInstance, ulong stackPointer, IDataLocationInformation info)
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

    public class LogEntry : ILoggerEntries
    {
        public LogEntry(string[] w)
        {
            TimestampFormat = (byte)Plant.Number(w[1]);
            Timestamp = Plant.Number(w[2]);
            Severity = (uint)Plant.Number(w[3]);
            ComponentId = (uint)Plant.Number(w[4]);
            ComponentName = w[5];
            InfoId = (uint)Plant.Number(w[6]);
            Text = string.Join(" ", w.Skip(7));
        }

        public byte TimestampFormat { get; }
        public ulong Timestamp { get; }
        public uint Severity { get; }
        public uint ComponentId { get; }
        public string ComponentName { get; }
        public uint InfoId { get; }
        public string Text { get; }
    }

    public class VarRef : IVarRef3
    {
        public VarRef(IAddressInfo addressInfo) { AddressInfo = addressInfo; }
        public IAddressInfo AddressInfo { get; }
        public IExpression WatchExpression { get; set; }
        public object ConstantValue => null;
    }

    public class Expression : IExpression
    {
        private readonly string _text;
        public Expression(string stText) { _text = stText; }
        public override string ToString() => _text;
    }

    #region addresses of the described variables
    public class Address : IAddressInfo3
    {
        public int Size { get; set; }
        public int SignatureID { get; set; }
        public IType Type { get; set; }
    }

    public class AbsoluteAddress : Address, IAbsoluteAddressInfo
    {
        public AbsoluteAddress(int nArea, int nOffset, byte byBitOffset) { Area = nArea; Offset = nOffset; BitOffset = byBitOffset; }
        public int Area { get; }
        public int Offset { get; }
        public byte BitOffset { get; }
    }

    public class DeRefAddress : Address, IDeRefAccessInfo2
    {
        public DeRefAddress(IAddressInfo pointer, int nOffset) { Base = pointer; Offset = nOffset; }
        public IAddressInfo Base { get; }
        public int Offset { get; }
    }

    public class ArrayElementAddress : Address, IArrayAccessAddressInfo2, IArrayBounds
    {
        public ArrayElementAddress(IAddressInfo array, IAddressInfo index, ulong lower, ulong upper)
        {
            Base = array;
            Indexes = new[] { index };
            LowerBound = (long)lower;
            UpperBound = (long)upper;
        }

        public IAddressInfo Base { get; }
        public int BaseSize => Size;
        public IAddressInfo[] Indexes { get; }
        public IArrayBounds[] Bounds => new IArrayBounds[] { this };
        public long LowerBound { get; }
        public long UpperBound { get; }
    }

    public class StackRelativeAddress : Address, IStackRelativeAddressInfo3
    {
        public StackRelativeAddress(int nOffset) { Offset = nOffset; }
        public int Offset { get; }
        /// <summary>
        /// Set by the online manager from the call stack; 0 means the innermost frame of the POU.
        /// </summary>
        public ulong BasePointer { get; set; }
    }

    public class PropertyAddress : Address, IPropertyAddressInfo
    {
        public PropertyAddress(int nAreaInstance, int nOffsetInstance, int nAreaProperty, int nOffsetGet)
        {
            AreaInstance = nAreaInstance;
            OffsetInstance = nOffsetInstance;
            AreaProperty = nAreaProperty;
            OffsetGet = nOffsetGet;
        }

        public int AreaInstance { get; }
        public int OffsetInstance { get; }
        public int AreaProperty { get; }
        public int OffsetGet { get; }
    }
    #endregion
}
