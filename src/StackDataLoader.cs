/*
 * Reads the raw stack of the application identified by the GUID. It first uses a device service
 * that returns all frames. If that fails, it rebuilds only the first call stack entry from that
 * entry's monitored variables. Frames are collected as RawStackFrame objects holding a size, the
 * data and a pointer whose width follows the configured pointer size. The fallback marks the
 * result as incomplete, because it yields just the callee slot and the locals slot of one function
 * or program.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;
using System;

namespace PELTELOR.ElreVia.CoreDump
{
    class StackDataLoader
    {

        private IOnlineApplication _onlApp;
        Guid _appGuid = Guid.Empty;

        private int _pointerSize;

        internal StackDataLoader(Guid appGuid, int pointerSize)
        {
            _appGuid = appGuid;
            _onlApp = APEnvironment.OnlineMgr.GetApplication(_appGuid);
            _pointerSize = pointerSize;
        }

        /// <summary>
        /// Returns whether either route succeeded. Frames that the service added before failing
        /// stay in the list, and the fallback's frames are appended after them. bIncomplete is set
        /// whenever the fallback is attempted, even if it returns false.
        /// </summary>
        internal bool ReadStackValues(ICallStackEntry[] callStack, out RawStackFrame[] stackFrames, out bool bIncomplete)
        {
            bool bReadStackSuccessfully = false;
            LList<RawStackFrame> collectedStackFrames = new LList<RawStackFrame>();
            bIncomplete = false;
            bReadStackSuccessfully = ReadRawStack(collectedStackFrames);

            //Second try in case if the stack could not be read through the function ReadCallStack
            if (!bReadStackSuccessfully && callStack.Length > 0)
            {
                ICallStackEntry2 lastEntry = callStack[0] as ICallStackEntry2;
                if (lastEntry != null && IsCallstackEntryOnStack(lastEntry))
                {
                    bReadStackSuccessfully = ReadStackThroughMonitoring(lastEntry, collectedStackFrames);
                    bIncomplete = true;
                }
            }

            stackFrames = collectedStackFrames.ToArray();
            return bReadStackSuccessfully;
        }

        /// <summary>
        /// Only functions and programs qualify for the fallback; a missing compile context,
        /// location or compiled POU also yields false.
        /// </summary>
        private bool IsCallstackEntryOnStack(ICallStackEntry2 csEntry)
        {
            ICompileContext10 compContext = APEnvironment.LanguageModelMgr.GetReferenceContextIfAvailable(_appGuid) as ICompileContext10;
            if (compContext == null)
                return false;

            if (csEntry.LocationInformation != null && csEntry.LocationInformation.CompiledPOU != null)
            {
                ICompiledPOU poInfo = csEntry.LocationInformation.CompiledPOU;
                ISignature sig = compContext.GetSignatureById(poInfo.SignatureId);

                //Special case: __MAIN is allocated at a fixed address. No need to read the data!
                if (sig.Name == "__MAIN")
                    return false;

                if (sig.POUType == Operator.Function || sig.POUType == Operator.Program)
                    return true;
            }
            return false;
        }

        private bool ReadRawStack(LList<RawStackFrame> stackFrames)
        {
            //Read the stack
            bool withSuccess = true;
            try
            {
                IOnlineDevice onlDevice = _onlApp.OnlineDevice;
                // The request carries only the application session id. Each frame comes back as
                // its own tag 131, whose nested tags 4, 5 and 6 supply the size, the data and the
                // pointer.
                ITaggedServiceWriter serviceWriter = onlDevice.CreateService(31L, 1);
                serviceWriter.AddDataTag(2, ContentAlignment.Align40).Write(_onlApp.ApplicationSessionId);
                foreach (IServiceTagReader stream in onlDevice.ExecuteService(serviceWriter))
                {
                    // Tag 0xFF7F stops reading and reports failure; any other top-level tag is
                    // skipped.
                    if (stream.TagId == 131)
                    {
                        RawStackFrame rsf = new RawStackFrame();
                        foreach (IServiceTagReader tag in stream)
                        {
                            if (tag.TagId == 4)
                                rsf.Size = (uint)tag.ReadUInt();
                            else if (tag.TagId == 5)
                                rsf.Data = tag.ReadBytes();
                            else if (tag.TagId == 6)
                            {
                                // A pointer size of 4 reads a uint and any other size reads a
                                // ulong, so Pointer holds a boxed value of either type.
                                if (_pointerSize == 4)
                                    rsf.Pointer = tag.ReadUInt();
                                else
                                    rsf.Pointer = tag.ReadULong();
                            }

                        }
                        stackFrames.Add(rsf);
                    }
                    else if (stream.TagId == 0xFF7F)
                    {
                        withSuccess = false;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from the device service counts as failure, including one thrown
                // midway; frames already added stay in the list.
                withSuccess = false;
            }
            return withSuccess;
        }

        private bool ReadStackThroughMonitoring(ICallStackEntry2 csEntry, LList<RawStackFrame> stackFrames)
        {
            ICompileContext10 compContext = APEnvironment.LanguageModelMgr.GetReferenceContextIfAvailable(_appGuid) as ICompileContext10;
            if (compContext == null)
                return false;

            IDataLocationInformation localInfo = csEntry.LocationInformation;
            if (localInfo == null || localInfo.CompiledPOU == null)
                return false;
            ISignature sig = compContext.GetSignatureById(localInfo.CompiledPOU.SignatureId);
            // LoadVariables enlarges this buffer if a variable ends beyond it.
            byte[] data = new byte[sig.CalleeSize + sig.Size]; //At least, the callee size has to be included in the stack entry
            // Variables are resolved relative to the entry's instance path if it has one,
            // otherwise relative to the POU name.
            string watchExpression = localInfo.VarRef != null ? localInfo.VarRef.WatchExpression.ToString() : sig.Name;
            //Outputs have to be loaded first, because they might be located outside of the allocated (callee+local+input) range
            LoadVariables(sig.Outputs, sig.CalleeSize, watchExpression, ref data);
            LoadVariables(sig.Inputs, sig.CalleeSize, watchExpression, ref data);
            LoadVariables(sig.Locals, sig.CalleeSize, watchExpression, ref data);

            //Now parse the data
            int localsSize = data.Length - sig.CalleeSize;
            byte[] calleeData = new byte[sig.CalleeSize];
            byte[] localsData = new byte[localsSize];
            Array.Copy(data, 0, calleeData, 0, sig.CalleeSize);
            Array.Copy(data, sig.CalleeSize, localsData, 0, localsSize);

            RawStackFrame localsStackSlot = new RawStackFrame();
            localsStackSlot.Data = localsData;
            localsStackSlot.Size = (uint)localsData.Length;
            RawStackFrame calleeStackSlot = new RawStackFrame();
            calleeStackSlot.Data = calleeData;
            calleeStackSlot.Size = (uint)(calleeData.Length);
            // Only the callee slot receives the entry's stack pointer, and it is added first; the
            // locals slot keeps the default pointer of 0.
            calleeStackSlot.Pointer = csEntry.StackPointer;
            stackFrames.Add(calleeStackSlot);
            stackFrames.Add(localsStackSlot);
            return true;
        }

        /// <summary>
        /// Loads each variable through the primary-thread path of RawDataLoader, so each read may
        /// wait up to 5000 ms. It then copies Size bytes to the base offset plus the stack-relative
        /// offset, enlarging the buffer if needed. For example, base 8, offset 12 and size 4 need
        /// at least 24 bytes and fill bytes 20 to 23. A failed read throws out of this method and
        /// out of the fallback.
        /// </summary>
        private void LoadVariables(IVariable[] vars, int baseOffset, string stPOUName, ref byte[] destination)
        {
            foreach (IVariable v in vars)
            {
                IVarRef varRef = APEnvironment.LanguageModelMgr.GetVarReference(_appGuid, stPOUName, v.Name);

                byte[] varData = RawDataLoader.LoadFromOnlineApplication(_onlApp, varRef);
                int destIndex = baseOffset + (varRef.AddressInfo as IStackRelativeAddressInfo).Offset + varRef.AddressInfo.Size;
                if (destination.Length < destIndex)
                    Array.Resize(ref destination, destIndex);
                Array.Copy(varData, 0, destination, baseOffset + (varRef.AddressInfo as IStackRelativeAddressInfo).Offset, varRef.AddressInfo.Size);
            }
        }

    }

}
