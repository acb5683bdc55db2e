/*
 * Presents a core dump file as an online application to the rest of the environment. Initialize
 * stores the application object and download ids, Login opens the dump through CoreDumpReader and
 * sets the halt or exception state, then starts a 200 ms UI timer that refreshes registered
 * monitoring expressions from the snapshot. The reader is the shared state behind the timer,
 * CallStack, CurrentPosition, area reads and variable writes. Control commands such as Start,
 * Stop, Logout, forcing and breakpoints throw CommandNotsupportedException, while download-related
 * members do nothing or return fixed values. CloseCoreDump ends the session by stopping the timer,
 * closing the reader and raising AfterApplicationLogout.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.LanguageModelManager.InternalInterfaces;
using PELTELOR.ElreVia.Utilities;
using System.Linq;
using System.IO;

namespace PELTELOR.ElreVia.CoreDump
{
	/// <summary>
	/// Answers the whole chain of online application interfaces from a static snapshot, so most
	/// state is read from the dump file or is a constant rather than coming from a device.
	/// </summary>
	public class OnlineApplication :
		IOnlineApplication,
		IOnlineApplication2,
		IOnlineApplication3,
		IOnlineApplication4,
		IOnlineApplication5,
		IOnlineApplication6,
		IOnlineApplication7,
		IOnlineApplication8,
		IOnlineApplication9,
		IOnlineApplication10,
		IOnlineApplication11,
		IOnlineApplication12,
		IOnlineApplication13,
		IOnlineApplication14,
		IOnlineApplication15,
		IOnlineApplication16,
		IOnlineApplication17,
		IOnlineApplication18,
		IOnlineApplication19,
		IOnlineApplication20,
		IOnlineApplication21,
		IOnlineApplication22,
		ICustomOnlineApplication
	{
		#region private members

		/// <summary>
		/// Created in Login and null before it; CallStack, CurrentPosition, the area reads and
		/// WriteVariables use it without a null check, while CloseCoreDump and
		/// RemoveMonitoringExpression do check.
		/// </summary>
		private CoreDumpReader _coreDumpReader;

		private string _coreDumpFilePath = string.Empty;
		private IOnlineApplicationObject _oapplobj;
		private FakeOnlineDevice _onlineDevice = new FakeOnlineDevice();
		/// <summary>
		/// Set at the start of Login even when loading then fails, and cleared only by
		/// CloseCoreDump.
		/// </summary>
		private bool _bLoggedIn;
		/// <summary>
		/// Together with _guidData, filled by Initialize from the language model manager; both stay
		/// Guid.Empty until then.
		/// </summary>
		private Guid _guidCode = Guid.Empty;
		private Guid _guidData = Guid.Empty;
		/// <summary>
		/// Remains stop unless Login finds the dump was created while halting on a breakpoint.
		/// </summary>
		private ApplicationState _appState = ApplicationState.stop;
		/// <summary>
		/// Together with _varrefCurrentInstance, set only by InitCurrentInstancePath; both stay
		/// null without a call stack, without language model utilities, or when the top location
		/// has an empty instance path.
		/// </summary>
		string _stInstancePath;
		IVarRef _varrefCurrentInstance;
		/// <summary>
		/// Login ORs in the exception flag for dumps not taken at a breakpoint, so the value then
		/// carries both coredump_loading and exception.
		/// </summary>
		OperatingState _opState = OperatingState.coredump_loading;

		/// <summary>
		/// Filled by AddMonitoringExpression and emptied by RemoveMonitoringExpression; the timer
		/// works on a copy each tick.
		/// </summary>
		private LList<PELTELOR.ElreVia.Core.Online.IMonitoringExpression> _monExpressions = new LList<PELTELOR.ElreVia.Core.Online.IMonitoringExpression>();
		/// <summary>
		/// A Windows Forms timer, so Tick runs on the UI thread; it is started by a successful
		/// Login and stopped by CloseCoreDump.
		/// </summary>
		private Timer _timer = new Timer();

		#endregion private members

		#region public methods

		/// <summary>
		/// Only keeps the path; the file is not opened until Login.
		/// </summary>
		internal OnlineApplication(string coreDumpFile)
		{
			_coreDumpFilePath = coreDumpFile;
		}

		public void Initialize(IOnlineApplicationObject oapplobj)
		{
			_oapplobj = oapplobj;
			// ApplicationGuid reads _oapplobj, so the assignment above must come first.
			APEnvironment.LanguageModelMgr.GetDownloadIds(_oapplobj.ApplicationGuid, out _guidCode, out _guidData);
			// The handler is attached here but the timer is not started; calling Initialize twice
			// would attach it twice.
			_timer.Tick += new EventHandler(MonitoringSimulationThread);
			_timer.Interval = 200;
		}

		/// <summary>
		/// Timer callback that runs every 200 ms on the UI thread and refreshes the raw values of
		/// active monitoring expressions from the snapshot. It skips expressions that are
		/// NotAvailable or FlowControlSuppressed.
		/// </summary>
		private void MonitoringSimulationThread(object sender, EventArgs e)
		{
			// Iterating a copy lets expressions be added or removed from handlers during the loop
			// without breaking enumeration.
			foreach (IMonitoringExpression monexp in _monExpressions.ToArray())
			{
				try
				{
					if (monexp.State != VarRefState.FlowControlSuppressed
						&& monexp.State != VarRefState.NotAvailable)
					{
						bool bSimulated = true;
						
						// For stack-relative references the online manager selects the stack frame
						// first; a false result marks the expression NotAvailable, and the state
						// check above then skips it on later ticks.
						if (monexp.VarRef is IVarRef3)
						{
							bSimulated =  APEnvironment.OnlineMgr.SetStackFrameInStackRelativeVarRef(this, monexp.VarRef as IVarRef3);
						}
						if(bSimulated)
						{
							monexp.RawValue = _coreDumpReader.GetValueForMonitoringExpression(monexp);
						} else monexp.State = VarRefState.NotAvailable;
					}
				}
				catch (Exception ex)
				{
					// Exceptions are swallowed so that one failing expression does not stop the
					// later expressions or ticks.
					string message = ex.Message;
				}
			}
		}

		/// <summary>
		/// Method to start the coredump simulation. The opening of the corresponding coredump file starts in this method
		/// </summary>
		public bool Login(bool bTest)
		{
			bool loaded = false;
			_bLoggedIn = true;
			try
			{
				// ApplicationGuid needs Initialize to have run, otherwise _oapplobj is null and
				// the exception path below reports it.
				_coreDumpReader = new CoreDumpReader(_coreDumpFilePath, ApplicationGuid);
				// A false result makes Login return false without starting the timer or raising
				// any event.
				loaded = _coreDumpReader.LoadAllSections();
			}
			catch (Exception ex)
			{
				// Any exception while opening or loading is shown as an error and handled like a
				// failed load.
				APEnvironment.MessageService.Error(ex.Message, "OpenCoreDumpEx");
				loaded = false;
			}
			if (loaded)
			{
				if (_coreDumpReader.GetHeader().CreatedHaltingOnBreakpoint)
				{
					_appState = ApplicationState.halt_on_bp;
				}
				else
				{
					_opState = _opState | OperatingState.exception;
				}
				// Invalid sections only produce a warning; the login still completes with the
				// sections that did load.
				if (_coreDumpReader.AllInvalidSections.Any())
				{
					ReportIncompleteCoreDump(_coreDumpReader.AllInvalidSections);
				}

				// Run before the timer and AfterApplicationLogin so that handlers already see
				// CurrentInstancePath and CurrentInstanceVarRef.
				InitCurrentInstancePath();
				_timer.Start();
				if (AfterApplicationLogin != null)
				{
					OnlineEventArgs args = new OnlineEventArgs(this.ApplicationGuid);
					AfterApplicationLogin(this, args);
				}
				// we need only the CurrentPositionChanged at beginning. It moves cursor in Editor and clear 
				// callstack element selection
				if (CurrentPositionChanged != null && _coreDumpReader.HasCallstack())
				{
					CurrentPositionChanged(this, new OnlineEventArgs(this.ApplicationGuid));
				}
			}

			return loaded;
		}

		/// <summary>
		/// Shows a single warning that lists each distinct description of an invalid section once;
		/// an entry that failed before its section was made has none to list.
		/// </summary>
		private static void ReportIncompleteCoreDump(IEnumerable<ICoreDumpSection> incomplete)
		{
			LStringBuilder builder = new LStringBuilder();
			builder.AppendLine(Strings.IncompleteCoreDump);
			builder.AppendLine();
			// Null entries are skipped and duplicates collapsed, so two invalid sections with the
			// same description produce one line.
			foreach (string s in incomplete.Where(i=>i != null).Select(i=>i.Description).Distinct())
			{
				builder.AppendLine(s);
			}
			APEnvironment.MessageService.Warning(builder.ToString(), "IncompleteCoreDump");
		}

		private void InitCurrentInstancePath()
		{
			// Without language model utilities the instance path simply stays unset.
			ILanguageModelUtilities2 languageModelUtilities = APEnvironment.LanguageModelUtilitiesOrNull;
			if (languageModelUtilities == null)
			{
				return;
			}

			if (!_coreDumpReader.HasCallstack())
			{
				return;
			}

			if (this.CallStack.Length > 0)
			{
				PELTELOR.ElreVia.Core.Online.ICallStackEntry firstEntry = this.CallStack[0];
				// Resolves the top call stack entry's POU and instance locations to an instance
				// path and variable reference for this application.
				PELTELOR.ElreVia.Core.LanguageModel.IDataLocationInformation dli = (languageModelUtilities.CompileUtils as ICompileUtilities2).GetInformationForDataLocation(ApplicationGuid, firstEntry.LocationPOU, firstEntry.LocationInstance, true);
				if (dli == null)
				{
					return;
				}

				if (dli.InstancePath != string.Empty)		// no Instance path if current location is in Library
				{
					_stInstancePath = dli.InstancePath;
					_varrefCurrentInstance = dli.VarRef;
				}
			}
		}

		public void Logout()
		{
			// A core dump session is ended through CloseCoreDump, not through Logout.
			throw new CommandNotsupportedException();
		}

		/// <summary>
		/// Method ist called when the Coredump gets to be be closed.
		/// </summary>
		internal void CloseCoreDump()
		{
			_bLoggedIn = false;

			// The timer is stopped before the reader is closed so no further tick reads from a
			// closed reader.
			_timer.Stop();
			if(_coreDumpReader !=null)
				_coreDumpReader.Close();

			if (AfterApplicationLogout != null)
			{
				AfterApplicationLogout(this, new OnlineEventArgs(this.ApplicationGuid));
			}
		}
		public IOnlineDevice OnlineDevice
		{
			get 
			{ 
				return _onlineDevice;
			}
		}

		public void CreateAppOnDevice(string stParentObjectName)
		{
		}

		public Guid CodeId
		{
			get
			{
				return _guidCode;
			}
		}

		public Guid DataId
		{
			get
			{
				return _guidData;
			}
		}

		/// <summary>
		/// Fixed session id, since there is no device session.
		/// </summary>
		public int ApplicationSessionId
		{
			get
			{
				return 1;
			}
		}

		public IAsyncResult BeginLogin(AsyncCallback callback, object state)
		{
			// Login, logout and download are reported as finished immediately; the callback is not
			// invoked by this code.
			return new AlwaysCompletedAsyncResult(state);
		}

		public void EndLogin(IAsyncResult asyncResult)
		{
		}

		public IAsyncResult BeginLogout(AsyncCallback callback, object state)
		{
			return new AlwaysCompletedAsyncResult(state);
		}

		public void EndLogout(IAsyncResult asyncResult)
		{
		}

		public bool IsLoggedIn
		{
			get
			{
				return _bLoggedIn;
			}
		}

		public void Download(bool bOnlineChange)
		{
		}

		public void StreamDownloadCommand(BinaryWriter writer)
		{
		}

		public IAsyncResult BeginDownload(AsyncCallback callback, object state, bool bOnlineChange)
		{
			return new AlwaysCompletedAsyncResult(state);
		}

		public void EndDownload(IAsyncResult asyncResult)
		{
		}

		public PELTELOR.ElreVia.Core.Online.IOnlineVarRef[] PreparedVarRefs
		{
			get
			{
				return new PELTELOR.ElreVia.Core.Online.IOnlineVarRef[0];
			}
		}

		/// <summary>
		/// Writes only into the dump's watch-variable area: each variable whose absolute address
		/// carries the watch-variable signature id is written, and the first one that does not
		/// match throws. With three variables where the second is not a watch variable, the first
		/// is written, the second throws and the third is not reached. A null or empty array also
		/// throws.
		/// </summary>
		public void WriteVariables(PELTELOR.ElreVia.Core.Online.IOnlineVarRef[] variables)
		{
			if (variables != null && variables.Any())
			{
				// The returned expressions are paired with variables by index n, so both arrays
				// are assumed to be in the same order.
				IMonitoringExpression[] monExpression = APEnvironment.OnlineMgr.GetMonitoringExpressions(variables);
				ICompileContext context = APEnvironment.LanguageModelMgr.GetReferenceContextIfAvailable(ApplicationGuid);
				ISignature watchVarSignature = null;
				for (int n = 0; n < monExpression.Length; n++)
				{
					if(watchVarSignature == null)
					{
						// Looked up once, on the first loop pass, and reused for the remaining
						// variables.
						watchVarSignature = context.GetSignature(IdentifierConstants.WatchVarsName);
					}
					bool variableWrite = true;
					IAbsoluteAddressInfo absaddr = monExpression[n].VarRef.AddressInfo as IAbsoluteAddressInfo;
					PELTELOR.ElreVia.Core.LanguageModel.IAddressInfo2 absaddr2 = (absaddr as IAddressInfo2);
					if(absaddr != null && absaddr2 !=null && watchVarSignature!=null)
					{
						if (absaddr2.SignatureID == watchVarSignature.Id)
						{
							_coreDumpReader.WriteVariable(absaddr, variables[n].PreparedValue);
							variableWrite = false;
						}
					}
					
					if (variableWrite)
					{
						throw new CommandNotsupportedException();
					}
				}
			}
			else
			{
				throw new CommandNotsupportedException();
			}
		}

		public void ForceVariables(PELTELOR.ElreVia.Core.Online.IOnlineVarRef[] variables)
		{
			throw new CommandNotsupportedException();
		}

		/// <summary>
		/// Nothing can be forced, so there is nothing to release and success is reported.
		/// </summary>
		public bool ReleaseForceValues()
		{
			return true;
		}

		public void Start()
		{
			throw new CommandNotsupportedException();
		}

		public void Stop()
		{
			throw new CommandNotsupportedException();
		}

		public void SingleCycle()
		{
			throw new CommandNotsupportedException();
		}

		public void Reset(ResetOption option)
		{
			throw new CommandNotsupportedException();
		}

		public void SetPermanentBreakpoint(ICompiledPOU compiledPOU, IBreakpoint breakpoint, string stInstancePath, string[] tasks, HitCountCondition hitCountCondition, int nHitCount)
		{
			throw new CommandNotsupportedException();
		}

		public void ClearPermanentBreakpoint(ICompiledPOU compiledPOU, IBreakpoint breakpoint)
		{
			throw new CommandNotsupportedException();
		}

		public void SetTemporaryBreakpoint(ICompiledPOU compiledPOU, IBreakpoint breakpoint, string stInstancePath, string[] tasks)
		{
			throw new CommandNotsupportedException();
		}

		public void SetNextStatement(IBreakpoint breakpoint, ICompiledPOU compiledPOU)
		{
			throw new CommandNotsupportedException();
		}

		public ApplicationState ApplicationState
		{
			get
			{
				return _appState;
			}
		}

		public OperatingState OperatingState
		{
			get
			{
				return _opState;
			}
		}

		public IDataLocation CurrentPosition
		{
			get 
			{ 
				// Top entry of the call stack, or null when the dump has no call stack.
				IDataLocation location = null;
				if (_coreDumpReader.HasCallstack())
					location = this.CallStack[0].LocationPOU;
				return location;
			}
		}

		public int CurrentHitCount
		{
			get { return 0; }
		}

		public PELTELOR.ElreVia.Core.Online.ICallStackEntry[] CallStack
		{
			get 
			{
				// Looked up on every access; a dump without a call stack section yields an empty
				// array instead of null.
				CallstackSection store = _coreDumpReader.GetSection(TOC_TAGS.CALLSTACK) as CallstackSection;
				if (store != null)
				{
					return store.CallStackList;
				}
				else
				{
					return new PELTELOR.ElreVia.Core.Online.ICallStackEntry[0];
				}
			}
		}

		public string CurrentInstancePath
		{
			get { return _stInstancePath; }
		}

		public IVarRef CurrentInstanceVarRef
		{
			get { return _varrefCurrentInstance; }
		}

		public Guid ApplicationGuid
		{
			// Valid only after Initialize has stored the application object.
			get { return _oapplobj.ApplicationGuid; }
		}

		internal Guid DeviceGuid
		{
			get { return _oapplobj.DeviceGuid; }
		}

		public void AddMonitoringExpression(IMonitoringExpression monexp)
		{
			_monExpressions.Add(monexp);
		}

		public void RemoveMonitoringExpression(IMonitoringExpression monexp)
		{
			_monExpressions.Remove(monexp);
			if (_coreDumpReader != null)
			{
				// Also drops any stack-related state the reader keeps for this expression; skipped
				// before Login when there is no reader.
				_coreDumpReader.RemoveStackMonExp(monexp);
			}
		}

		public void SetConditionalBreakpoint(ICompiledPOU compiledPOU, IBreakpoint breakpoint, string stInstancePath, string[] tasks, HitCountCondition hitCountCondition, int nHitCount, bool bWatchpoint, string stCondition, string stCodeToExecute, string stLogMessageFormat)
		{
			throw new CommandNotsupportedException();
		}

		public void SetConditionalBreakpoint(ICompiledPOU compiledPOU, IBreakpoint breakpoint, string stInstancePath, string[] tasks, HitCountCondition hitCountCondition, int nHitCount, string stCondition)
		{
			throw new CommandNotsupportedException();
		}

		public string FindIoVariableForDirectAddress(IAddressInfo addressInfo)
		{
			throw new CommandNotsupportedException();
		}

		public IApplicationContent ReadApplicationContent()
		{
			throw new CommandNotsupportedException();
		}

		/// <summary>
		/// Flow control is not supported, so the flow expression members are no-ops and
		/// FlowControlEnabled always reads false.
		/// </summary>
		public void AddFlowExpression(IMonitoringExpression monexp)
		{
		}

		public void RemoveFlowExpression(IMonitoringExpression monexp)
		{
		}

		public void SuspendFlowExpression(IMonitoringExpression monexp)
		{
		}

		public void ResumeFlowExpression(IMonitoringExpression monexp)
		{
		}

		public bool FlowControlEnabled
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public void StreamDownloadCommandForHexFile(BinaryWriter writer)
		{
			throw new CommandNotsupportedException();
		}

		public void DownloadNoGenerateCode(bool bOnlineChange)
		{

		}

		public IOnlineApplicationInfo ReadApplicationInfo()
		{
			throw new CommandNotsupportedException();
		}

		public void CheckFileConsistency(out bool bBootProjectUpToDate,
			out bool bArchiveUpToDate)
		{
			// Both are reported up to date because nothing is downloaded for a dump.
			bBootProjectUpToDate = true;
			bArchiveUpToDate = true;			
		}

		public void DownloadSystemApplication(string stLibraryId)
		{
		}

		public IOnlineVarRef[] GetForcedVarRefs()
		{
			return new IOnlineVarRef[0];
		}

		public void GetPersistentInfo(out uint uiCRC, out uint uiLength)
		{
			// No persistent data exists for a dump, so both values are zero.
			uiCRC = 0;
			uiLength = 0;
		}

		public void ReinitAppOnDevice(string stParentAppName, bool bForceCreate)
		{
		}

		public void CreateBootProject()
		{
			throw new CommandNotsupportedException();
		}

		public ulong GetAreaStartAddress(int pointerSize, int areaIndex)
		{
			// pointerSize is not used; the start address comes from the dump's area table.
			return _coreDumpReader.GetAreaStartAddress(areaIndex);
		}

		public byte[] ReadFromArea(int pointerSize, int areaIndex, int offset, int size, out int sizeRead)
		{
			// areaIndex is narrowed to ushort for the address info, and sizeRead is the length of
			// the data actually returned.
			byte[] data = _coreDumpReader.GetValueForAddressInfo(new AbsoluteAddressInfo((ushort)areaIndex, offset, size));
			sizeRead = data.Length;
			return data;
		}

		public void SetConditionalBreakpoint(ICompiledPOU compiledPOU, IBreakpoint breakpoint, string stInstancePath, string[] tasks, HitCountCondition hitCountCondition, int nHitCount, bool bExecutionpoint, IExpression condition, string stCodeToExecute, string stLogMessageFormat)
		{
			throw new CommandNotsupportedException();
		}

		public void SetDataBreakpoint(string stData, int nLength, string[] tasks, HitCountCondition hitCountCondition, int nHitCount, bool bExecutionpoint, string stCondition, string stCodeToExecute, string stLogMessageFormat)
		{
			throw new CommandNotsupportedException();
		}

		public void ClearDataBreakpoint(string stData, int nLength)
		{
			throw new CommandNotsupportedException();
		}

		public void Download(bool bOnlineChange, BootProjectTransferMode transferMode)
		{
			throw new CommandNotsupportedException();
		}

		public void ClearExecutionpoint(ICompiledPOU compiledPOU, IBreakpoint breakpoint)
		{
			throw new CommandNotsupportedException();
		}

		public bool ClaimExecutionpoints(uint crc)
		{
			throw new CommandNotsupportedException();
		}

		/// <summary>
		/// Gives other core dump code direct access to the reader created by Login.
		/// </summary>
		internal CoreDumpReader CoreDumpReader
		{
			get { return _coreDumpReader; }
		}

		#endregion public methods

		#region implementation of interface IOnlineApplication22
		/// <summary>
		/// Fixed false; the setter ignores the value.
		/// </summary>
		public bool DoUpDateCurrentPositionInRunState
		{
			get
			{
				return false;
			}
			set
			{
			}
		}
		#endregion implementation of interface IOnlineApplication22

		#region implementation of interface IOnlineApplication21
		/// <summary>
		/// Fixed false; the setter ignores the value.
		/// </summary>
		public bool ExecutionpointsRemainActive
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		#endregion implementation of interface IOnlineApplication21


		#region implementation of interface IOnlineApplication18
		/// <summary>
		/// Of the events declared here, only CurrentPositionChanged, AfterApplicationLogin and
		/// AfterApplicationLogout are raised in this class; the rest exist to satisfy the
		/// interfaces.
		/// </summary>
		public event CurrentPositionChangedEventHandler CurrentPositionChanged;
		public event BeforeApplicationLoginEventHandler BeforeApplicationLogin;
		public event AfterApplicationLoginEventHandler AfterApplicationLogin;
		public event BeforeApplicationLogoutEventHandler BeforeApplicationLogout;
		public event AfterApplicationLogoutEventHandler AfterApplicationLogout;
		public event ApplicationStateChangedEventHandler ApplicationStateChanged;
		public event OperatingStateChangedEventHandler OperatingStateChanged;
		public event BeforeApplicationDownloadEventHandler BeforeApplicationDownload;
		public event DuringApplicationDownloadEventHandler DuringApplicationDownload;
		public event AfterApplicationDownloadEventHandler AfterApplicationDownload;
		public event System.EventHandler FlowControlEnabledChanged;
		#endregion implementation of interface IOnlineApplication18


		#region implementation of interface IOnlineApplication8
		public event BeforeMonitoringCycleStartingEventHandler BeforeMonitoringCycleStarting;
		public event AfterMonitoringCycleFinishedEventHandler AfterMonitoringCycleFinished;
		public event BeforeApplicationResetEventHandler BeforeApplicationReset;
		public event AfterApplicationDownload2EventHandler AfterApplicationDownload2;
		public event AfterApplicationResetEventHandler AfterApplicationReset;
		#endregion implementation of interface IOnlineApplication8

		#region implementation of interface IOnlineApplication13
		public event BeforeOfflineBootApplicationEventHandler BeforeOfflineBootapplication;
		public event AfterOfflineBootApplicationEventHandler AfterOfflineBootapplication;
		#endregion implementation of interface IOnlineApplication13

		#region implementation of interface ICustomOnlineApplication
		public event OnForcingVariablesEventHandler OnForcingVariables;
		public event OnWritingVariablesEventHandler OnWritingVariables;
		#endregion implementation of interface ICustomOnlineApplication

		#region implementation of interface IOnlineApplication17
		public event EventHandler<OnlineCancelEventArgs2> BeforeWriteVariables;
		public event EventHandler<OnlineCancelEventArgs2> BeforeForceVariables;
		#endregion implementation of interface IOnlineApplication17
	}

}
