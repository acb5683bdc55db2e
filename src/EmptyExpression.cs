/*
 * Provides an IExpression5 that represents no expression. Its type is a simple Implementation type
 * made by a language model builder, and it reports itself as constant. Each lookup of signature,
 * variable, literal, data location, position or breakpoint returns null. Error, warning and
 * visitor calls are accepted and ignored, and the code generator attribute setter discards its
 * value.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace PELTELOR.ElreVia.CoreDump
{
    partial class EmptyExpression : IExpression5
    {
        public EmptyExpression()
        {
            // Each instance creates its own builder and fixes Type once here; later calls never
            // rebuild it.
            ILanguageModelBuilder5 builder5 = APEnvironment.LanguageModelMgr.CreateLanguageModelBuilder() as ILanguageModelBuilder5;
            Type = builder5.CreateSimpleType(TypeClass.Implementation);
        }

        public IType Type { get; }

        public ISignature GetSignatureEx(IScope scope)
        {
            return null;
        }

        /// <summary>
        /// Reports constant for any scope and either value of bAllocatedOK, while IsLiteral is
        /// false and Literal returns null.
        /// </summary>
        public bool IsConstant(IScope scope, bool bAllocatedOK)
        {
            return true;
        }

        public IVariable GetVariable(IScope scope)
        {
            return null;
        }

        public ISignature GetSignature(IScope scope)
        {
            return null; 
        }

        public ILiteralValue Literal(IPrecompileScope scope)
        {
            return null;
        }

        public int ScratchOffset
        {
            get { return 0; }
        }

        public bool IsStatement
        {
            get { return false; }
        }

        public bool IsLiteral
        {
            get { return false; }
        }

        public ILiteralValue Literal(IScope scope)
        {
            return null;
        }

        public IDataLocation DataLocation(IScope scope)
        {
            return null;
        }

        public ISourcePosition Position
        {
            get { return null; }
        }

        public IBreakpoint SetBreakpoint(int nOffset, byte bySize)
        {
            return null;
        }

        public IBreakpoint Breakpoint
        {
            get { return null; }
        }

        public ICodeGeneratorAttributes CGAttributes 
        { 
            get { return null; }
            set { }
        }

        public void AddError(string stError)
        {
        }

        public void AddWarning(string stWarning)
        {
        }

        public void AcceptVisitor(IExprVisitor visitor)
        {
        }
    }
}
