// Stand-in of the ElreVia host's API (not the host itself): the language model's types that the
// plug-in names, with only the members that the plug-in or the stand-in calls.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum ByteOrder { Intel, Motorola }

    public enum TypeClass { Bool, Byte, Int, Uint, Dint, Udint, Lint, Real, Pointer, Implementation }

    /// <summary>
    /// Operators of expressions and kinds of POUs.
    /// </summary>
    public enum Operator { Plus, Minus, Times, Divide, Modulus, Indirection, Program, Function, FunctionBlock }

    public enum KindOfLiteral { Bool, Float, Double, SignedLong, UnsignedLong, String }

    public enum VarRefFlag { }

    public interface IType
    {
        TypeClass Class { get; }
    }

    public interface ILanguageModelBuilder
    {
    }

    public interface ILanguageModelBuilder5 : ILanguageModelBuilder
    {
        IType CreateSimpleType(TypeClass typeClass);
    }

    public interface ISourcePosition { }
    public interface IExpression { }
    public interface IExpression5 : IExpression { }
    public interface IScope { }
    public interface IPrecompileScope { }
    public interface IBreakpoint { }
    public interface ICodeGeneratorAttributes { }
    public interface IExprVisitor { }

    public interface ILiteralValue
    {
        KindOfLiteral KindOf { get; }
        bool Bool { get; }
        double Float { get; }
        long SignedLong { get; }
        ulong UnsignedLong { get; }
    }

    public interface IVariable
    {
        string Name { get; }
    }

    public interface ISignature
    {
        string Name { get; }
        int Id { get; }
        Operator POUType { get; }
        int CalleeSize { get; }
        int Size { get; }
        IVariable[] Inputs { get; }
        IVariable[] Outputs { get; }
        IVariable[] Locals { get; }
    }

    public interface ICodeGenerator
    {
        bool MotorolaByteOrder { get; }
    }

    public interface IMemoryArea
    {
        int Index { get; }
        int Size { get; }
    }

    public interface ICompileContext
    {
        ICodeGenerator Codegenerator { get; }
        ISignature GetSignature(string stName);
    }

    public interface ICompileContext10 : ICompileContext
    {
        int PointerSize { get; }
        ISignature GetSignatureById(int nId);
        IMemoryArea[] MemoryAreas { get; }
        IPropertyAddressInfo[] CallableProperties { get; }
    }

    public interface IDataLocation
    {
        int Area { get; }
        int Offset { get; }
    }

    public interface ICompiledPOU
    {
        int SignatureId { get; }
    }

    public interface IDataLocationInformation
    {
        string InstancePath { get; }
        IVarRef VarRef { get; }
        ICompiledPOU CompiledPOU { get; }
    }

    public interface IVarRef
    {
        IExpression WatchExpression { get; }
        IAddressInfo AddressInfo { get; }
        object ConstantValue { get; }
    }

    public interface IVarRef3 : IVarRef
    {
    }

    #region address infos
    public interface IAddressInfo
    {
        int Size { get; }
    }

    public interface IAddressInfo2 : IAddressInfo
    {
        int SignatureID { get; }
    }

    public interface IAddressInfo3 : IAddressInfo2
    {
        IType Type { get; }
    }

    public interface IAbsoluteAddressInfo : IAddressInfo
    {
        int Area { get; }
        int Offset { get; }
        byte BitOffset { get; }
    }

    public interface IStackRelativeAddressInfo : IAddressInfo
    {
        int Offset { get; }
    }

    public interface IStackRelativeAddressInfo2 : IStackRelativeAddressInfo { }

    public interface IStackRelativeAddressInfo3 : IStackRelativeAddressInfo2
    {
        ulong BasePointer { get; }
    }

    public interface IDeRefAccessInfo2 : IAddressInfo
    {
        IAddressInfo Base { get; }
        int Offset { get; }
    }

    public interface ICompoAddressInfo : IAddressInfo
    {
        IAddressInfo Base { get; }
        int Offset { get; }
    }

    public interface IBitAddressInfo : IAddressInfo
    {
        IAddressInfo Base { get; }
        int BitOffset { get; }
    }

    public interface IArrayBounds
    {
        long LowerBound { get; }
        long UpperBound { get; }
    }

    public interface IArrayAccessAddressInfo2 : IAddressInfo
    {
        IAddressInfo Base { get; }
        int BaseSize { get; }
        IAddressInfo[] Indexes { get; }
        IArrayBounds[] Bounds { get; }
    }

    public interface IOperatorAddressInfo : IAddressInfo
    {
        Operator Operator { get; }
        IAddressInfo[] Operands { get; }
    }

    public interface ISignedConstantAddressInfo : IAddressInfo
    {
        long Value { get; }
    }

    public interface ILiteralAddressInfo : IAddressInfo
    {
        ILiteralValue Value { get; }
        IType Type { get; }
    }

    public interface IPropertyAddressInfo : IAddressInfo
    {
        int AreaInstance { get; }
        int OffsetInstance { get; }
        int AreaProperty { get; }
        int OffsetGet { get; }
    }

    public interface IPropertyAddressInfoExtended : IAddressInfo
    {
        IAddressInfo InfoInstance { get; }
        bool InterfaceCall { get; }
        int VFTableOffsetGet { get; }
    }

    public interface IAddressAddressInfo : IAddressInfo
    {
        object Address { get; }
    }
    #endregion

    public interface IDownloadedApplicationService
    {
        bool IsUpToDate(Guid applicationGuid);
    }

    public interface ILMServiceProvider
    {
        IDownloadedApplicationService DownloadedApplicationService { get; }
    }

    public interface ILanguageModelManager
    {
        ILanguageModelBuilder CreateLanguageModelBuilder();
        ICompileContext GetReferenceContextIfAvailable(Guid applicationGuid);
        void GetCompiledIds(Guid applicationGuid, out Guid codeId, out Guid dataId);
        void GetDownloadIds(Guid applicationGuid, out Guid codeId, out Guid dataId);
        IVarRef GetVarReference(Guid applicationGuid, string stPOUName, string stVariable);
        object ConvertRaw(byte[] data, IType type, Guid applicationGuid, ByteOrder byteOrder);
        byte[] ConvertToRaw(object value, IType type, Guid applicationGuid, ByteOrder byteOrder);
        void ProcessQueuedLibraryPreCompileContexts(bool bWait);
    }
}

namespace PELTELOR.ElreVia.LanguageModelUtilities
{
    using PELTELOR.ElreVia.Core.LanguageModel;

    public interface ICompileUtilities
    {
    }

    public interface ICompileUtilities2 : ICompileUtilities
    {
        IDataLocationInformation GetInformationForDataLocation(Guid applicationGuid, IDataLocation locationPOU, IDataLocation locationInstance, bool bWithInstancePath);
    }

    public interface ILanguageModelUtilities2
    {
        ICompileUtilities CompileUtils { get; }
    }
}

namespace PELTELOR.ElreVia.LanguageModelManager.InternalInterfaces
{
    public static class IdentifierConstants
    {
        /// <summary>
        /// Name of the signature that holds the watch variables.
        /// </summary>
        public const string WatchVarsName = "__WATCHVARS";
    }
}
