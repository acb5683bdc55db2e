/*
 * Minimal variable reference that carries only an application GUID and an address, so a raw memory
 * location can be monitored. It offers only an empty watch expression and has no flags, no
 * position and no constant value, so OnlineVariable always uses its stored state.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
namespace PELTELOR.ElreVia.CoreDump
{
    internal partial class VarRef : IVarRef
    {
        private readonly IAddressInfo _adrInfo;
        private readonly EmptyExpression _emptyExpression = new EmptyExpression();

        internal VarRef(Guid applicationGuid, IAddressInfo adrInfo)
        {
            ApplicationGuid = applicationGuid;
            _adrInfo = adrInfo;
        }

        internal byte[] RawData
        {
            get;
            set;
        }

        public Guid ApplicationGuid
        {
            get;
        }

        public IExpression WatchExpression => _emptyExpression;

        public bool GetFlag(VarRefFlag vrflag) => false;

        public ISourcePosition Position => null;

        public IAddressInfo AddressInfo => _adrInfo;

        public object ConstantValue => null;
    }
}
