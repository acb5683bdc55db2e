/*
 * Resolves a variable's address description into the bytes that variable held, reading them from
 * sections of a core dump found through its table of contents. GetRawValue wraps the root address
 * info and hands it to TranslateAddressInfoToValue, which picks a translator by the address info's
 * interface. Many translators call back into that dispatcher for their base address, index or
 * operands, so nested descriptions (a component of an array element reached through a pointer)
 * resolve from the inside out. Pointer bytes are turned into pointer objects with the shared
 * pointer type, application GUID and byte order, then located in a section. Most unresolvable
 * cases throw AddressNotTranslatableException.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// translates AddressInfo into raw data via Core-Dump sections
    /// </summary>
    class AddressInfoTranslator
    {
        /// <summary>
        /// Root address description given to the constructor; GetRawValue translates it.
        /// </summary>
        private IAddressInfo _addressInfo;
        /// <summary>
        /// Table of contents used to find sections by memory area, by tag or by the address a
        /// pointer holds.
        /// </summary>
        private TableOfContents _toc;
        /// <summary>
        /// Supplies the target's pointer size for pointer reads and the big-endian flag used in bit
        /// extraction.
        /// </summary>
        private ICompileContext10 _comcon;
        /// <summary>
        /// Builder for the simple types used here: the pointer type and the LINT type for signed
        /// constants.
        /// </summary>
        private ILanguageModelBuilder5 _lmb;
        /// <summary>
        /// Created once in the constructor and reused wherever raw bytes must be read as a pointer
        /// before they can be looked up in the table of contents.
        /// </summary>
        private IType _pointerType;
        /// <summary>
        /// Byte order passed to every raw conversion, in both directions.
        /// </summary>
        private ByteOrder _bo;
        /// <summary>
        /// Passed to every conversion call; the constructor always overwrites this initializer.
        /// </summary>
        private Guid _appGuid = Guid.Empty;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="appGuid">application's GUID</param>
        /// <param name="comcon">compile context for the current application</param>
        /// <param name="addressInfo">the variable's address info to be retrieved</param>
        /// <param name="toc">table of content section</param>
        /// <param name="bo">the target's byte order</param>
        internal AddressInfoTranslator(Guid appGuid, ICompileContext10 comcon, IAddressInfo addressInfo, TableOfContents toc, ByteOrder bo)
        {
            _appGuid = appGuid;
            _comcon = comcon;
            _addressInfo = addressInfo;
            _toc = toc;
            // The pointer type on the next line is created through this builder, so the builder
            // has to be obtained first.
            _lmb = APEnvironment.LanguageModelMgr.CreateLanguageModelBuilder() as ILanguageModelBuilder5;
            _pointerType = _lmb.CreateSimpleType(TypeClass.Pointer);
            _bo = bo;
        }

        /// <summary>
        /// read the variable's raw data
        /// </summary>
        /// <returns></returns>
        internal byte[] GetRawValue()
        {
            // The root is wrapped without an explicit size, while the recursive calls below pass
            // the number of bytes they need from their base.
            return TranslateAddressInfoToValue(new AddressInfoWrapper(_addressInfo));
        }

        /// <summary>
        /// delegates task to other methods
        /// </summary>
        /// <param name="aiw">wrapper object for the variable's address info</param>
        /// <returns>raw data</returns>
        private byte[] TranslateAddressInfoToValue(AddressInfoWrapper aiw)
        {
            // Tests run in this order and the first match wins, so an address info that implements
            // several of these interfaces goes to the earliest one.
            if (aiw.AddressInfo is IAbsoluteAddressInfo)
            {
                return TrAbsoluteAddressInfo(aiw);
            }
            if (aiw.AddressInfo is IStackRelativeAddressInfo2)
            {
                return TrStackRelativeAddressInfo(aiw);
            }
            if (aiw.AddressInfo is IDeRefAccessInfo2)
            {
                return TrDerefAccessInfo(aiw);
            }
            if (aiw.AddressInfo is ICompoAddressInfo)
            {
                return TrCompoAddressInfo(aiw);
            }
            if (aiw.AddressInfo is IBitAddressInfo)
            {
                return TrBitAddressInfo(aiw);
            }
            if (aiw.AddressInfo is IArrayAccessAddressInfo2)
            {
                return TrArrayAccessAddressInfo(aiw);
            }
            if (aiw.AddressInfo is IOperatorAddressInfo)
            {
                return TrOperatorAddressInfo(aiw);
            }
            if (aiw.AddressInfo is ISignedConstantAddressInfo)
            {
                return TrSignedConstantAddressInfo(aiw);
            }
            if (aiw.AddressInfo is ILiteralAddressInfo)
            {
                return TrLiteralValueAddressInfo(aiw);
            }
            // Checked before the extended interface, so an object that implements both takes the
            // plain property path.
            if (aiw.AddressInfo is IPropertyAddressInfo)
            {
                return TrPropertyAddressInfo(aiw);
            }
            if (aiw.AddressInfo is IPropertyAddressInfoExtended)
            {
                return TrExtendedPropertyAddressInfo(aiw);
            }
            if (aiw.AddressInfo is IAddressAddressInfo)
            {
                return TrAddressAddressInfo(aiw);
            }
            // Reached when no interface matches; the message names the runtime type to show which
            // kind is unhandled.
            throw new AddressNotTranslatableException(string.Format("Unknown type of addressinfo: {0}", aiw.AddressInfo.GetType().FullName));
        }

        /// <summary>
        /// translates IAbsoluteAddressInfo
        /// </summary>
        /// <param name="aiw"></param>
        /// <returns>the raw data</returns>
        private byte[] TrAbsoluteAddressInfo(AddressInfoWrapper aiw)
        {
            IAbsoluteAddressInfo absAdrInfo = aiw.AddressInfo as IAbsoluteAddressInfo;
            // The area number selects the section; a missing section and a section that is not a
            // MemoryAreaSection both yield null through the 'as' cast.
            MemoryAreaSection absMemorySection = _toc.GetSectionForArea(absAdrInfo.Area) as MemoryAreaSection;
            if (absMemorySection == null)
            {
                throw new AddressNotTranslatableException(string.Format("The Core-Dump does not contain area {0}", absAdrInfo.Area));
            }
            // The section reads the bytes for the location and size carried by the wrapper.
            return absMemorySection.GetRawData(aiw);

        }

        /// <summary>
        /// translate IStackRelativeAddressInfo
        /// </summary>
        /// <param name="aiw"></param>
        /// <returns>the raw data</returns>
        private byte[] TrStackRelativeAddressInfo(AddressInfoWrapper aiw)
        {
            IStackRelativeAddressInfo3 stackAdrInfo = aiw.AddressInfo as IStackRelativeAddressInfo3;
            CallstackSection callstackSection = _toc.GetSection(TOC_TAGS.CALLSTACK) as CallstackSection;
            RawStackSection rawStackSection = _toc.GetSection(TOC_TAGS.RAWSTACK) as RawStackSection;

            if ((callstackSection == null) || (rawStackSection == null))
            {
                throw new AddressNotTranslatableException("No stack found in the Core-Dump");
            }

            // Frame 0 is used when BasePointer is 0; a base pointer that matches no call-stack
            // entry has no frame.
            int stackFrameIndex = (stackAdrInfo.BasePointer != 0) ? -1 : 0;
            ICallStackEntry[] stack = callstackSection.CallStackList;
            // With a nonzero base pointer, the first call-stack entry whose stack pointer equals
            // it gives the frame; if it equals entry 2's stack pointer, frame 2 is read.
            if (stackAdrInfo.BasePointer != 0)
            {
                for (int i = 0; i < stack.Length; i++)
                {
                    if ((stack[i] as ICallStackEntry2).StackPointer == stackAdrInfo.BasePointer)
                    {
                        stackFrameIndex = i;
                        break;
                    }
                }
            }
            if (stackFrameIndex < 0)
            {
                throw new AddressNotTranslatableException("There is no stackframe for this variable available");
            }

            // The raw stack section reads the variable's bytes relative to the chosen frame.
            return rawStackSection.GetRawData(stackFrameIndex, aiw);
        }

        /// <summary>
        /// translate IDeRefAccessInfo
        /// </summary>
        /// <param name="aiw"></param>
        /// <returns>the raw data</returns>
        private byte[] TrDerefAccessInfo(AddressInfoWrapper aiw)
        {
            IDeRefAccessInfo2 drefAddrInfo = aiw.AddressInfo as IDeRefAccessInfo2;
            // The base holds the pointer, so exactly one pointer's worth of bytes (4 or 8
            // depending on the target) is read from it, whatever its own kind.
            byte[] ptrValue = TranslateAddressInfoToValue(new AddressInfoWrapper(drefAddrInfo.Base, _comcon.PointerSize));

            // Raw bytes become a pointer object in the target's byte order so the table of
            // contents can find the section that contains its target.
            object ptr = APEnvironment.LanguageModelMgr.ConvertRaw(ptrValue, _pointerType, _appGuid, _bo);

            IIECPointerDestination dest = _toc.GetSectionFromIECPointer(ptr);
            if (dest == null)
            {
                throw new AddressNotTranslatableException("Pointer target is not inside any area");
            }
            // Reads aiw.Size bytes starting Offset bytes past the pointer's target.
            return dest.DeRefPointer(ptr, drefAddrInfo.Offset, aiw.Size);
        }

        /// <summary>
        /// translate ICompoAddressInfo
        /// </summary>
        /// <param name="aiw"></param>
        /// <returns>the raw data</returns>
        private byte[] TrCompoAddressInfo(AddressInfoWrapper aiw)
        {
            ICompoAddressInfo compoAdrInfo = aiw.AddressInfo as ICompoAddressInfo;
            // The base is read far enough to hold the component: with Offset 4 and Size 2, six
            // bytes are requested and bytes 4 and 5 are copied below.
            byte[] compoAdrValue = TranslateAddressInfoToValue(new AddressInfoWrapper(compoAdrInfo.Base, compoAdrInfo.Offset + aiw.Size));

            byte[] components = new byte[aiw.Size];
            Array.Copy(compoAdrValue, compoAdrInfo.Offset, components, 0, aiw.Size);
            return components;
        }

        /// <summary>
        /// translate IBitAddressInfo
        /// </summary>
        /// <param name="aiw"></param>
        /// <returns>the raw data</returns>
        private byte[] TrBitAddressInfo(AddressInfoWrapper aiw)
        {
            IBitAddressInfo bitAdrInfo = aiw.AddressInfo as IBitAddressInfo;
            // The base is read at its own size; the bit is picked out of those bytes.
            byte[] bitAdrValue = TranslateAddressInfoToValue(new AddressInfoWrapper(bitAdrInfo.Base));

            // BitOffset 11 gives byte 1, bit 3.
            int byteIdx = bitAdrInfo.BitOffset / 8;
            int bitIdx = bitAdrInfo.BitOffset % 8;
            if (_comcon.Codegenerator.MotorolaByteOrder)
            {
                // With Motorola byte order bytes are counted from the end: for a 4-byte value byte
                // 1 becomes byte 2, while the bit inside the byte keeps its index.
                byteIdx = bitAdrInfo.Size - 1 - byteIdx;
            }
            // The result is always a single byte holding 0 or 1.
            return new byte[] { ((bitAdrValue[byteIdx] & (1 << bitIdx)) != 0) ? (byte)1 : (byte)0 };
        }

        /// <summary>
        /// translate IArrayAccessInfo
        /// </summary>
        /// <param name="aiw"></param>
        /// <returns>the raw data</returns>
        private byte[] TrArrayAccessAddressInfo(AddressInfoWrapper aiw)
        {
            IArrayAccessAddressInfo2 arrayAdrInfo = aiw.AddressInfo as IArrayAccessAddressInfo2;

            int arrayDimensions = arrayAdrInfo.Indexes.Length;
            // Entry i holds the byte size of one slice spanning dimensions i onward, and the extra
            // last entry holds the element size.
            int[] arrayElements = new int[arrayDimensions + 1];

            arrayElements[arrayDimensions] = arrayAdrInfo.BaseSize;
            // first calculate the number of array elements per dimension
            for (int i = arrayDimensions - 1; i >= 0; i--)
            {
                IArrayBounds curBounds = arrayAdrInfo.Bounds[i];
                // For ARRAY[1..3, 0..4] of 2-byte elements: entry 2 is 2, entry 1 is 2*5 = 10,
                // entry 0 is 10*3 = 30, the whole array.
                arrayElements[i] = arrayElements[i + 1] * (int)(curBounds.UpperBound - curBounds.LowerBound + 1);
            }
            int sizeOfArray = arrayElements[0];

            // The entire array is read once, and the element is copied out of it afterwards.
            byte[] arrayVariable = TranslateAddressInfoToValue(new AddressInfoWrapper(arrayAdrInfo.Base, sizeOfArray));

            // using this values the index metric can be applied to calculate the offset within the array
            int offset = 0;
            for (int i = arrayDimensions - 1; i >= 0; i--)
            {
                IArrayBounds curBounds = arrayAdrInfo.Bounds[i];
                IAddressInfo curIndex = arrayAdrInfo.Indexes[i];

                // Each index is itself an address, read and converted to a typed value; dynamic
                // lets its runtime integer type mix with the int bounds. For [2, 3] on the array
                // above: (3-0)*2 + (2-1)*10 = 16.
                offset += ((dynamic)ReadIECVariableValue(curIndex) - (int)curBounds.LowerBound) * arrayElements[i + 1];
            }

            // read the array element's value
            byte[] arrayElementVar = new byte[arrayAdrInfo.BaseSize];
            // Copies one element, BaseSize bytes, from the computed byte offset.
            Array.Copy(arrayVariable, offset, arrayElementVar, 0, arrayAdrInfo.BaseSize);

            return arrayElementVar;
        }

        /// <summary>
        /// translate IOperatorAddressInfo
        /// </summary>
        /// <param name="aiw"></param>
        /// <returns>the raw data</returns>
        private byte[] TrOperatorAddressInfo(AddressInfoWrapper aiw)
        {
            IOperatorAddressInfo opAdrInfo = aiw.AddressInfo as IOperatorAddressInfo;

            // Only the five arithmetic operators and Indirection get past this test; every other
            // operator throws at the end.
            if (IsArithmeticOperator(opAdrInfo.Operator))
            {
                // Indirection returns the first operand's raw bytes unchanged, with no arithmetic
                // and no retyping.
                if (opAdrInfo.Operator == Operator.Indirection)
                {
                    return TranslateAddressInfoToValue(new AddressInfoWrapper(opAdrInfo.Operands[0]));
                }

                // Operands are read as typed values, so dynamic dispatch applies the arithmetic of
                // their runtime types, including integer division and remainder for integer
                // operands.
                dynamic op1 = ReadIECVariableValue(opAdrInfo.Operands[0]);
                dynamic op2 = ReadIECVariableValue(opAdrInfo.Operands[1]);

                dynamic result;

                switch (opAdrInfo.Operator)
                {
                    case Operator.Plus:
                        result = op1 + op2;
                        break;
                    case Operator.Minus:
                        result = op1 - op2;
                        break;
                    case Operator.Times:
                        result = op1 * op2;
                        break;
                    case Operator.Divide:
                        result = op1 / op2;
                        break;
                    case Operator.Modulus:
                        result = op1 % op2;
                        break;
                    default:
                        throw new AddressNotTranslatableException(string.Format("Operator '{0}' is not supported", opAdrInfo.Operator));
                }

                // The result is encoded with the operator node's own type, which must implement
                // IAddressInfo3.
                IAddressInfo3 typedAddr = opAdrInfo as IAddressInfo3;

                return APEnvironment.LanguageModelMgr.ConvertToRaw(result, typedAddr.Type, _appGuid, _bo);
            }
            throw new AddressNotTranslatableException(string.Format("Operator '{0}' is not supported", opAdrInfo.Operator));
        }

        /// <summary>
        /// translate ISignedConstantAddressInfo
        /// </summary>
        /// <param name="aiw"></param>
        /// <returns>the raw data</returns>
        private byte[] TrSignedConstantAddressInfo(AddressInfoWrapper aiw)
        {
            ISignedConstantAddressInfo signedAdrInfo = aiw.AddressInfo as ISignedConstantAddressInfo;
            // A signed constant is always encoded as LINT, a 64-bit signed integer in IEC 61131-3,
            // whatever type its user expects.
            IType type = _lmb.CreateSimpleType(TypeClass.Lint);
            return APEnvironment.LanguageModelMgr.ConvertToRaw(signedAdrInfo.Value, type, _appGuid, _bo);
        }

        /// <summary>
        /// translate ILiteralAddressInfo
        /// </summary>
        /// <param name="aiw"></param>
        /// <returns>the raw data</returns>
        private byte[] TrLiteralValueAddressInfo(AddressInfoWrapper aiw)
        {
            ILiteralAddressInfo litAdrInfo = aiw.AddressInfo as ILiteralAddressInfo;
            dynamic litValue = null;

            // Double and String literals are rejected; the listed kinds are read from their
            // matching member.
            switch (litAdrInfo.Value.KindOf)
            {
                case KindOfLiteral.Bool:
                    litValue = litAdrInfo.Value.Bool;
                    break;
                case KindOfLiteral.Float:
                    litValue = litAdrInfo.Value.Float;
                    break;
                case KindOfLiteral.SignedLong:
                    litValue = litAdrInfo.Value.SignedLong;
                    break;
                case KindOfLiteral.UnsignedLong:
                    litValue = litAdrInfo.Value.UnsignedLong;
                    break;
                case KindOfLiteral.Double:
                case KindOfLiteral.String:
                    throw new AddressNotTranslatableException(string.Format("Literals of type '{0}' are not supported", litAdrInfo.Value.KindOf.ToString()));
            }

            // The literal's declared type decides the width and format of the encoded bytes.
            return APEnvironment.LanguageModelMgr.ConvertToRaw(litValue, litAdrInfo.Type, _appGuid, _bo);
        }

        /// <summary>
        /// translate IPropertyAddressInfo
        /// </summary>
        /// <param name="aiw"></param>
        /// <returns>the raw data</returns>
        private byte[] TrPropertyAddressInfo(AddressInfoWrapper aiw)
        {
            IPropertyAddressInfo propAdrInfo = aiw.AddressInfo as IPropertyAddressInfo;
            // The monitoring call section holds values recorded for property getters; this path
            // passes the instance and getter area/offset pairs from the address info straight
            // through.
            MonitoringCallSection monitoringCallSection = _toc.GetSection(TOC_TAGS.MONITORING_CALL) as MonitoringCallSection;

            if (monitoringCallSection == null)
            {
                throw new AddressNotTranslatableException("The Core-Dump does not contain values for callable properties");
            }

            return monitoringCallSection.GetRawData(propAdrInfo.AreaInstance, propAdrInfo.OffsetInstance, propAdrInfo.AreaProperty, propAdrInfo.OffsetGet);
        }

        /// <summary>
        /// translate IPropertyAddressInfoExtended
        /// </summary>
        /// <param name="aiw"></param>
        /// <returns>the raw data</returns>
        private byte[] TrExtendedPropertyAddressInfo(AddressInfoWrapper aiw)
        {
            // Filled by CalculateAreaOffset below; these replace the area/offset pairs that the
            // plain property path gets directly.
            int index_instance = -1, offset_instance = -1, index_getprop = -1, offset_getprop = -1;
            IPropertyAddressInfoExtended propAdrInfo = aiw.AddressInfo as IPropertyAddressInfoExtended;
            IAddressInfo instanceInfo = propAdrInfo.InfoInstance;

            // For a dereferenced instance its base is used, so the pointer variable itself is read
            // rather than the data it points to.
            if (propAdrInfo.InfoInstance is IDeRefAccessInfo2)
            {
                instanceInfo = (propAdrInfo.InfoInstance as IDeRefAccessInfo2).Base;
            }

            byte[] propAdrValue = TranslateAddressInfoToValue(new AddressInfoWrapper(instanceInfo, _comcon.PointerSize));

            object monitoringPtr = APEnvironment.LanguageModelMgr.ConvertRaw(propAdrValue, _pointerType, _appGuid, _bo);

            // The first pointer-sized value at the instance address is the base used for the
            // getter table lookup below.
            object instanceBaseAddr = DeRefPointer(monitoringPtr, 0);

            // For an interface call the pointer is shifted down by the value found at
            // instanceBaseAddr, in unsigned arithmetic at the target's pointer width: UInt64 for
            // 8-byte pointers, UInt32 otherwise.
            if (propAdrInfo.InterfaceCall)
            {
                object pinstance = DeRefPointer(instanceBaseAddr, 0);
                if (_comcon.PointerSize == 8)
                {
                    monitoringPtr = (UInt64)Convert.ToUInt64(monitoringPtr) - Convert.ToUInt64(pinstance);
                }
                else
                {
                    monitoringPtr = (UInt32)Convert.ToUInt32(monitoringPtr) - Convert.ToUInt32(pinstance);
                }
            }

            // The getter's entry sits VFTableOffsetGet pointer slots into the table: slot 3 with
            // 4-byte pointers is offset 12.
            object getPointer = DeRefPointer(instanceBaseAddr, propAdrInfo.VFTableOffsetGet * _comcon.PointerSize);

            MemoryAreaSection dataAreaSection = _toc.GetSectionFromIECPointer(getPointer) as MemoryAreaSection;
            if (dataAreaSection == null)
            {
                throw new AddressNotTranslatableException("The Core-Dump does not contain values for callable properties");
            }

            MemoryAreaSection cfAreaSection = _toc.GetSectionFromIECPointer(monitoringPtr) as MemoryAreaSection;
            if (cfAreaSection == null)
            {
                throw new AddressNotTranslatableException("The Core-Dump does not contain values for callable properties");
            }

            // Both pointers are converted to an area index and an offset inside that area, the
            // form the monitoring call section is keyed by.
            cfAreaSection.CalculateAreaOffset(monitoringPtr, out index_instance, out offset_instance);
            dataAreaSection.CalculateAreaOffset(getPointer, out index_getprop, out offset_getprop);

            // The monitoring section is looked up only after both pointers resolved, so missing
            // areas are reported first.
            MonitoringCallSection monitoringCallSection = _toc.GetSection(TOC_TAGS.MONITORING_CALL) as MonitoringCallSection;

            if (monitoringCallSection == null)
            {
                throw new AddressNotTranslatableException("The Core-Dump does not contain values for callable properties");
            }

            return monitoringCallSection.GetRawData(index_instance, offset_instance, index_getprop, offset_getprop);
        }

        /// <summary>
        /// translate IAddressAddressInfo
        /// </summary>
        /// <param name="aiw"></param>
        /// <returns>the raw data</returns>
        private byte[] TrAddressAddressInfo(AddressInfoWrapper aiw)
        {
            // Unlike the other translators, this one returns this empty array instead of throwing
            // when the address is in no memory area or its offset cannot be computed.
            byte[] retValue = new byte[0];

            IAddressAddressInfo addrInfo = aiw.AddressInfo as IAddressAddressInfo;

            MemoryAreaSection maSection = _toc.GetSectionFromIECPointer(addrInfo.Address) as MemoryAreaSection;

            int index, offset;
            if ((maSection != null) && (maSection.CalculateAreaOffset(addrInfo.Address, out index, out offset)))
            {
                // Reads Size bytes at the offset the area calculation produced.
                retValue = maSection.GetRawData(offset, addrInfo.Size);
            }

            return retValue;
        }

        /// <summary>
        /// dereferences a pointer with a given offset and returns the adress to
        /// which the pointer actually points
        /// </summary>
        /// <param name="ptr">the pointer that should be dereferenced</param>
        /// <param name="offset">the offset within the target section</param>
        /// <returns>an adress within the target section</returns>
        private object DeRefPointer(object ptr, int offset)
        {
            // Unlike TrDerefAccessInfo, this reads exactly one pointer and converts it back to a
            // pointer object, so calls can be chained as the extended property path does.
            IIECPointerDestination dest = _toc.GetSectionFromIECPointer(ptr);
            if (dest == null)
            {
                throw new AddressNotTranslatableException("Pointer target is not inside any area");
            }
            byte[] rawPointer = dest.DeRefPointer(ptr, offset, _comcon.PointerSize);
            return APEnvironment.LanguageModelMgr.ConvertRaw(rawPointer, _pointerType, _appGuid, _bo);
        }

        /// <summary>
        /// reads the variables raw value and interprets it as an IEC data type
        /// </summary>
        /// <param name="adrInfo">address info for this variable</param>
        /// <returns>a primitive type - based on the variable's type</returns>
        private object ReadIECVariableValue(IAddressInfo adrInfo)
        {
            byte[] rawValue = TranslateAddressInfoToValue(new AddressInfoWrapper(adrInfo));
            // The address info must implement IAddressInfo3 to supply the type; the returned
            // primitive is used dynamically for array indexes and operator operands.
            IAddressInfo3 typedAddr = adrInfo as IAddressInfo3;
            return APEnvironment.LanguageModelMgr.ConvertRaw(rawValue, typedAddr.Type, _appGuid, _bo);
        }

        /// <summary>
        /// checks, wether the operator belongs to arithmetics
        /// </summary>
        /// <param name="op">operator to be checked</param>
        /// <returns>true if the operator is an arithmetic operator, otherwise false</returns>
        private bool IsArithmeticOperator(Operator op)
        {
            // Indirection counts here so TrOperatorAddressInfo accepts it and handles it before
            // the two-operand path.
            if (op == Operator.Plus ||
                op == Operator.Minus ||
                op == Operator.Times ||
                op == Operator.Modulus ||
                op == Operator.Divide ||
                op == Operator.Indirection)
            {
                return true;
            }
            return false;
        }
    }
}
