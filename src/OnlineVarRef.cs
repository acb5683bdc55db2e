using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// Online reference to one OnlineVariable; monitoring, state and values are those of the
    /// variable, which raises Changed through RaiseChanged.
    /// </summary>
    internal class OnlineVarRef : IOnlineVarRef
    {
        private readonly OnlineVariable _variable;

        internal OnlineVarRef(OnlineVariable variable)
        {
            _variable = variable;
        }

        public event OnlineVarRefEventHandler Changed;

        internal void RaiseChanged()
        {
            Changed?.Invoke(this);
        }

        public void ResumeMonitoring()
        {
            _variable.ResumeMonitoring(this);
        }

        public void SuspendMonitoring()
        {
            _variable.SuspendMonitoring(this);
        }

        public VarRefState State => _variable.State;

        public byte[] RawValue => _variable.RawValue;

        public object PreparedValue => _variable.PreparedValue;
    }
}
