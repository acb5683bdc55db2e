// Stand-in of the ElreVia host (not the host itself): the language model of the described project:
// compiled and downloaded ids, the reference compile context, variable references by name, IEC
// values from and to raw bytes in either byte order, and the information of a code location.
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace PELTELOR.ElreVia.StandIn
{
    public class LanguageModel : ILanguageModelManager, ILanguageModelBuilder5, ILMServiceProvider, IDownloadedApplicationService,
        ILanguageModelUtilities2, ICompileUtilities2
    {
        private readonly Plant _plant;

        public LanguageModel(Plant plant)
        {
            _plant = plant;
        }

        public ILanguageModelBuilder CreateLanguageModelBuilder() => this;

        public IType CreateSimpleType(TypeClass typeClass) => new SimpleType(typeClass);

        /// <summary>
        /// None for an application without compiled ids, which is not compiled.
        /// </summary>
        public ICompileContext GetReferenceContextIfAvailable(Guid applicationGuid)
            => applicationGuid == _plant.AppGuid && _plant.CompiledCodeId != Guid.Empty ? _plant : null;

        public void GetCompiledIds(Guid applicationGuid, out Guid codeId, out Guid dataId)
        {
            codeId = _plant.CompiledCodeId;
            dataId = _plant.CompiledDataId;
        }

        public void GetDownloadIds(Guid applicationGuid, out Guid codeId, out Guid dataId)
        {
            codeId = _plant.DownloadedCodeId;
            dataId = _plant.DownloadedDataId;
        }

        public IVarRef GetVarReference(Guid applicationGuid, string stPOUName, string stVariable) => _plant.Variable(stPOUName + "." + stVariable);

        public void ProcessQueuedLibraryPreCompileContexts(bool bWait)
        {
        }

        public IDownloadedApplicationService DownloadedApplicationService => this;

        public bool IsUpToDate(Guid applicationGuid) => _plant.CompiledCodeId == _plant.DownloadedCodeId && _plant.CompiledDataId == _plant.DownloadedDataId;

        public ICompileUtilities CompileUtils => this;

        public IDataLocationInformation GetInformationForDataLocation(Guid applicationGuid, IDataLocation locationPOU, IDataLocation locationInstance, bool bWithInstancePath)
            => _plant.GetInformation(locationPOU, locationInstance);

        public object ConvertRaw(byte[] data, IType type, Guid applicationGuid, ByteOrder byteOrder)
        {
            int size = _plant.SizeOf(type.Class);
            if (data.Length < size)
                throw new ArgumentException(string.Format("{0} bytes are too few for {1}", data.Length, type.Class));
            byte[] value = new byte[size];
            Array.Copy(data, value, size);
            if ((byteOrder == ByteOrder.Motorola) == BitConverter.IsLittleEndian)
                Array.Reverse(value);
            switch (type.Class)
            {
                case TypeClass.Bool: return value[0] != 0;
                case TypeClass.Byte: return value[0];
                case TypeClass.Int: return BitConverter.ToInt16(value, 0);
                case TypeClass.Uint: return BitConverter.ToUInt16(value, 0);
                case TypeClass.Dint: return BitConverter.ToInt32(value, 0);
                case TypeClass.Udint: return BitConverter.ToUInt32(value, 0);
                case TypeClass.Lint: return BitConverter.ToInt64(value, 0);
                case TypeClass.Real: return BitConverter.ToSingle(value, 0);
                case TypeClass.Pointer: return size == 4 ? (object)BitConverter.ToUInt32(value, 0) : BitConverter.ToUInt64(value, 0);
                default: throw new NotSupportedException("No raw value of " + type.Class);
            }
        }

        public byte[] ConvertToRaw(object value, IType type, Guid applicationGuid, ByteOrder byteOrder)
        {
            byte[] data;
            switch (type.Class)
            {
                case TypeClass.Bool: data = new[] { Convert.ToBoolean(value) ? (byte)1 : (byte)0 }; break;
                case TypeClass.Byte: data = new[] { Convert.ToByte(value) }; break;
                case TypeClass.Int: data = BitConverter.GetBytes(Convert.ToInt16(value)); break;
                case TypeClass.Uint: data = BitConverter.GetBytes(Convert.ToUInt16(value)); break;
                case TypeClass.Dint: data = BitConverter.GetBytes(Convert.ToInt32(value)); break;
                case TypeClass.Udint: data = BitConverter.GetBytes(Convert.ToUInt32(value)); break;
                case TypeClass.Lint: data = BitConverter.GetBytes(Convert.ToInt64(value)); break;
                case TypeClass.Real: data = BitConverter.GetBytes(Convert.ToSingle(value)); break;
                case TypeClass.Pointer: data = _plant.PointerSize == 4 ? BitConverter.GetBytes(Convert.ToUInt32(value)) : BitConverter.GetBytes(Convert.ToUInt64(value)); break;
                default: throw new NotSupportedException("No raw value of " + type.Class);
            }
            if ((byteOrder == ByteOrder.Motorola) == BitConverter.IsLittleEndian)
                Array.Reverse(data);
            return data;
        }
    }
}
