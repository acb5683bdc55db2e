/*
 * Implements a minimal monitoring expression that the online application fills with raw bytes.
 * Every change of state, reached flag or value is passed on to the OnlineVarRef objects created
 * from it. Monitoring clients and created var refs are both held through weak references, so
 * callers that have been dropped are pruned lazily as the lists are walked. Monitoring counts as
 * active while at least one live monitoring registration remains; while it is suspended, writes to
 * Reached and RawValue are ignored. Arbitrary tags can be attached through a dictionary that is
 * created on demand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
namespace PELTELOR.ElreVia.CoreDump
{
    internal class OnlineVariable : IMonitoringExpression3
    {
        private IVarRef _varRef;
        private VarRefState _state;
        private bool _bReached;
        private byte[] _byRaw;
        /// <summary>
        /// Registrations made by ResumeMonitoring; if this list is empty after pruning, the
        /// variable counts as suspended.
        /// </summary>
        private LList<WeakReference> _monitoringRefs = new LList<WeakReference>(2);
        /// <summary>
        /// Var refs handed out by CreateOnlineVarRef, each notified by OnStateChanged; a release
        /// that leaves this list empty raises NoMoreOnlineVarRefs.
        /// </summary>
        private LList<WeakReference> _onlineVarRefs = new LList<WeakReference>(2);
        private LDictionary<object, object> _dicSomething;

        internal OnlineVariable(IVarRef varRef, IAddressInfo addressInfo)
        {
            _varRef = varRef;
            // Starts as Updating, which the wait loops in RawDataLoader treat as not yet answered.
            _state = VarRefState.Updating;
            Timestamp = DateTime.Now;
            AddressInfo = addressInfo;
        }

        bool _bInvalidated =false;
        /// <summary>
        /// Invalidation is permanent: State then always reports InvalidRef, monitoring counts as
        /// suspended, and ResumeMonitoring does nothing.
        /// </summary>
        internal void Invalidate()
        {
            _bInvalidated = true;
            State = VarRefState.InvalidRef;
        }
        internal string GetStateMessage()
        {
            if (_bInvalidated)
                return "Invalid ref";
            else
                return _state.ToString();
        }

        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// A var ref with a constant value reports Good whatever the stored state is, but
        /// invalidation overrides even that.
        /// </summary>
        public VarRefState State
        {
            get
            {
                if (_bInvalidated)
                    return VarRefState.InvalidRef;
                else if (_varRef.ConstantValue != null)
                    return VarRefState.Good;
                else return _state;
            }
            set
            {
                Timestamp = DateTime.Now;
                // If no client is monitoring, the stored state is first forced to Suspended
                // without notifying, and the requested value is still applied afterwards. For
                // example, setting Updating while suspended stores Updating and notifies, but
                // setting Suspended while suspended does not notify.
                if (MonitoringSuspended)
                    _state = VarRefState.Suspended;
                if (_state != value)
                {
                    _state = value;
                    OnStateChanged();
                }
            }
        }

        public bool Forced
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public object PreparedValue
        {
            get { return null; }
            set { }
        }

        public object Value
        {
            get { return 0; }
        }

        public void ResumeMonitoring(IOnlineVarRef varRef)
        {
            if (_bInvalidated)
                return;
            _monitoringRefs.Add(new WeakReference(varRef));
            // A client that resumes after full suspension moves the state back to Updating, so it
            // waits for fresh data.
            if (State == VarRefState.Suspended)
                State = VarRefState.Updating;
        }

        public void SuspendMonitoring(IOnlineVarRef varRef)
        {
            // Only the first matching registration is removed, so a client that resumed twice must
            // suspend twice.
            for (int i = 0; i < _monitoringRefs.Count; i++)
            {
                if (_monitoringRefs[i].Target == varRef)
                {
                    _monitoringRefs.RemoveAt(i);
                    break;
                }
            }
            if (MonitoringSuspended)
                State = VarRefState.Suspended;
        }

        public bool MonitoringSuspended
        {
            get
            {
                if (_bInvalidated)
                    return true;
                // Dead entries are pruned only from the front of the list; a dead entry that sits
                // behind a live one stays until everything before it has gone.
                while (_monitoringRefs.Count > 0 && _monitoringRefs[0].Target == null)
                {
                    _monitoringRefs.RemoveAt(0);
                }
                return _monitoringRefs.Count == 0;
            }
        }

        public IOnlineVarRef CreateOnlineVarRef()
        {
            OnlineVarRef onlineVarRef = new OnlineVarRef(this);
            _onlineVarRefs.Add(new WeakReference(onlineVarRef));
            return onlineVarRef;
        }

        public void ReleaseVarRef(IOnlineVarRef onlineVarRef)
        {
            SuspendMonitoring(onlineVarRef);

            // Iterates backwards so that removals do not shift entries still to be visited; dead
            // targets are pruned in the same pass.
            for (int i = _onlineVarRefs.Count - 1; i >= 0; i--)
            {
                object target = null;
                try
                {
                    target = _onlineVarRefs[i].Target;
                }
                catch (InvalidOperationException)
                {
                    // alte Versionen von .NET Framework unterstützen keine Weak Reference Handles
                    // wenn man trotzdem versucht, generischen Zugriff zu benutzen, gibt's halt eine Exception
                    target = null;
                }
                if (target == null)
                {
                    // existierte schon gar nicht mehr
                    _onlineVarRefs.RemoveAt(i);
                }
                else if (target == onlineVarRef)
                {
                    // das Standardverhalten hat auch GetOnlineVarRefs berücksichtigt, deshalb
                    // lieber hier entfernen. Auch wenn SuspendMonitoring davon quasi ausgehen
                    // darf, von den Kompatibilitätsproblemen abgesehen.
                    _onlineVarRefs.RemoveAt(i);
                }
            }
            // Raised on every release that leaves no live var refs, even if the list was already
            // empty before the call.
            if (_onlineVarRefs.Count == 0)
                RaiseNoMoreOnlineVarRefs();
        }

        public OnlineVarRef[] GetOnlineVarRefs()
        {
            // Returns a snapshot of the var refs that are alive after pruning.
            CleanWeakReferenceList(_onlineVarRefs);

            OnlineVarRef[] onlineVarRefs = new OnlineVarRef[_onlineVarRefs.Count];
            for (int i = 0; i < _onlineVarRefs.Count; i++)
                onlineVarRefs[i] = ((OnlineVarRef)_onlineVarRefs[i].Target);
            return onlineVarRefs;
        }

        public bool Reached
        {
            get
            {
                return _bReached;
            }
            set
            {
                // Ignored completely while suspended, including the timestamp. Otherwise the
                // timestamp is refreshed on every write, and listeners are notified only when the
                // flag changes.
                if (!MonitoringSuspended)
                {
                    Timestamp = DateTime.Now;
                    if (_bReached != value)
                    {
                        _bReached = value;
                        OnStateChanged();
                    }
                }
            }
        }

        public byte[] RawValue
        {
            get
            {
                // Checks the stored state rather than the State property, so a constant value
                // alone does not make raw bytes readable.
                if (_state != VarRefState.Good)
                    throw new NoMonitoringValueException(GetStateMessage());
                return _byRaw;
            }
            set
            {
                if (!MonitoringSuspended)
                {
                    Timestamp = DateTime.Now;

                    bool same = ArraysEqual(value, _byRaw);

                    // Writing the same bytes again while Good only refreshes the timestamp, while
                    // new bytes or a first value switch the state to Good and notify once. For
                    // example, writing {1,2} twice notifies on the first write only.
                    if (_state != VarRefState.Good || !same)
                    {
                        _byRaw = value;
                        VarRefState oldState = _state;
                        _state = VarRefState.Good;
                        if (oldState != _state || !same)
                            OnStateChanged();
                    }
                }
            }
        }

        public bool ArraysEqual(byte[] a, byte[] b)
        {
            // Two references to the same array, including two nulls, count as equal; otherwise the
            // length is compared, then each byte.
            if (a == b)
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }
            if (a.Length != b.Length)
            {
                return false;
            }
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }


        public byte[] PreparedRawValue
        {
            get
            {
                return new byte[0];
            }
            set
            {
            }
        }

        public IExpression Expression
        {
            get
            {
                return _varRef.WatchExpression;
            }
        }

        public IVarRef VarRef
        {
            get
            {
                return _varRef;
            }
            set
            {
                // Takes over the address information of the new var ref and resets the state
                // through the State setter, so the suspension rule and change notification both
                // apply.
                _varRef = value;
                AddressInfo = _varRef.AddressInfo;
                State = VarRefState.Updating;
            }
        }


        internal IAddressInfo AddressInfo
        {
            get;
            private set;
        }

        internal event EventHandler NoMoreOnlineVarRefs;
        protected void CleanWeakReferenceList(IList list)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (((WeakReference)list[i]).Target == null)
                {
                    list.RemoveAt(i);
                }
            }
        }

        protected void OnStateChanged()
        {
            // Walks backwards so that dead var refs can be removed in the same pass that raises
            // Changed on the live ones.
            for (int i = _onlineVarRefs.Count - 1; i >= 0; i--)
            {
                OnlineVarRef onlVarRef = (OnlineVarRef)_onlineVarRefs[i].Target;
                if (onlVarRef == null)
                    _onlineVarRefs.RemoveAt(i);
                else
                {
                    onlVarRef.RaiseChanged();
                }
            }
        }

        protected void RaiseNoMoreOnlineVarRefs()
        {
            if (NoMoreOnlineVarRefs != null)
                NoMoreOnlineVarRefs(this, new EventArgs());
        }





        //IMonitoringExpression
        private void TestCreateDictionary()
        {
            // The tag dictionary is created only on the first write; the readers treat a missing
            // dictionary as having no tags.
            if (_dicSomething == null)
            {
                _dicSomething = new LDictionary<object, object>();
            }
        }
        public bool HasMonitoringExpressionTag(object key)
        {
            if (_dicSomething == null)
                return false;
            return _dicSomething.ContainsKey(key);
        }
        public object GetMonitoringExpressionTag(object key)
        {
            if (_dicSomething == null || !_dicSomething.ContainsKey(key))
                return null;
            return _dicSomething[key];
        }

        public void SetMonitoringExpressionTag(object key, object value)
        {
            TestCreateDictionary();
            _dicSomething[key] = value;
        }
    }
}
