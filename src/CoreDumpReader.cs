using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections.Generic;
using System.IO;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// Reads the content of a core dump file
    /// </summary>
    internal class CoreDumpReader
    {
        private AuthFileStream     _authFileStream = null;
        private BinaryReader       _binReader = null;
        private CoreDumpHeader     _header = null;
        private TableOfContents    _toc = null;

        private readonly Guid         _appGuid = Guid.Empty;
        private string                _filePath = string.Empty;
        private ICompileContext10     _comcon = null;

        /// <summary>
        /// Mapping from the IMonitoringExpr. which the StackIdx in the list of Callstacks
        /// </summary>
        private LDictionary<PELTELOR.ElreVia.Core.Online.IMonitoringExpression, int> _monExprToCallstackIdx = new LDictionary<PELTELOR.ElreVia.Core.Online.IMonitoringExpression, int>();
        
        #region Constructor
        /// <summary>
        /// Opens the file for reading with shared read access and looks up the reference compile
        /// context; nothing is parsed until LoadHeaderOnly or LoadAllSections is called.
        /// </summary>
        internal CoreDumpReader(string filePath, Guid appGuid)
        {
            _filePath = filePath;
            _appGuid = appGuid;
            _authFileStream = AuthFile.Open(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            _binReader = new BinaryReader(_authFileStream);
            // The cast yields null when no reference context exists or it is not an
            // ICompileContext10; LoadAllSections rejects a null context before reading anything.
            _comcon = APEnvironment.LanguageModelMgr.GetReferenceContextIfAvailable(_appGuid) as ICompileContext10;
        }
        #endregion

        /// <summary>
        /// Get Header of Dump
        /// </summary>
        /// <returns></returns>
        internal ICoreDumpHeader GetHeader()
        {
            // Null until LoadHeaderOnly or LoadAllSections has run.
            return _header;
        }
        
        /// <summary>
        /// Get TOC Entry
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        internal ICoreDumpSection GetSection(TOC_TAGS tag)
        {
            // Requires LoadAllSections to have run first; with several sections under one tag only
            // the first read is returned, and null when the tag is absent.
            return _toc.GetSection(tag);
        }

        /// <summary>
        /// Collection of sections that were marked as invalid when the TOC was read, e.g. because of a broken connection.
        /// </summary>
        public IReadOnlyCollection<ICoreDumpSection> AllInvalidSections
        {
            get { return _toc.InvalidSections; }
        }

        /// <summary>
        /// Gets the variable-value for the given monitoringexpression throuth the varRef 
        /// </summary>
        /// <param name="monExp"></param>
        /// <returns></returns>
        internal byte[] GetValueForMonitoringExpression(IMonitoringExpression monExp)
        {
            return GetValueForAddressInfo(monExp.VarRef.AddressInfo);
        }

        /// <summary>
        /// Gets the variable-value for the given AddressInfo 
        /// </summary>
        /// <param name="addressInfo"></param>
        /// <returns></returns>
        internal byte[] GetValueForAddressInfo(IAddressInfo addressInfo)
        {
            // Any failure in translation, including an unloaded table of contents, is turned into
            // an empty array, so callers must treat a zero-length result as "no value".
            try
            {
                // Raw values are interpreted in the byte order of the compiled code generator, not
                // the one recorded in the dump header.
                ByteOrder byteOrder = ((ICompileContext)_comcon).Codegenerator.MotorolaByteOrder ? ByteOrder.Motorola : ByteOrder.Intel;
                AddressInfoTranslator translator = new AddressInfoTranslator(_appGuid, _comcon, addressInfo, _toc, byteOrder);
                return translator.GetRawValue();
            }
            catch
            {
                return new byte[0];
            }
        }

        /// <summary>
        /// Method returns the startAddress of a memory area to a given index.
        /// </summary>
        /// <param name="area">Index for area</param>
        /// <returns>The startAddress of the area, 0 (NULL) if the index is not valid.</returns>
        public UInt64 GetAreaStartAddress(int area)
        {
            // The exception thrown below is caught right here, so an unknown area index and any
            // other failure both give 0.
            try
            {
                MemoryAreaSection areaSection = _toc.GetSectionForArea(area) as MemoryAreaSection;
                if (areaSection == null)
                {
                    throw new AddressNotTranslatableException(string.Format("The Core-Dump does not contain area {0}", area));
                }

                return areaSection.AreaStartAddress;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Mapping from the given monExp to the Idx in its callstack for the value generation.
        /// </summary>
        /// <param name="i">The index of the stackframe (0 = top of the stack, i.e. the current frame)</param>
        /// <param name="monExp">The corresponding MonitoringExpression</param>
        internal void AddCallstackIdxForMonExp(int i, IMonitoringExpression monExp)
        {
            // Adding the same expression twice throws if LDictionary behaves like Dictionary;
            // remove it first with RemoveStackMonExp.
            _monExprToCallstackIdx.Add(monExp, i);
        }

        /// <summary>
        /// Removes the given MonExp from the mapping-dictionary
        /// </summary>
        /// <param name="monExp"></param>
        internal void RemoveStackMonExp(IMonitoringExpression monExp)
        {
            _monExprToCallstackIdx.Remove(monExp);
        }
        
        /// <summary>
        /// Load the header of the dump - currently only BE/LE, to determine the endianness for directly loading the toc (afterwards).
        /// </summary>
        internal void LoadHeaderOnly()
        {
            // Any read failure, such as a file shorter than the header, is reported as an
            // incomplete dump.
            try
            {
                _header = new CoreDumpHeader();
                _header.Load(_binReader);
            }
            catch (Exception)
            {
                throw new ApplicationException(Strings.CoreDumpIncomplete);
            }
        }

        /// <summary>
        /// Load header and toc from dump-file
        /// </summary>
        /// <returns></returns>
        internal bool LoadAllSections()
        {
            // Fetched only to put the application name into the error messages below.
            IMetaObjectStub application = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, _appGuid);
            if (_comcon == null)
            { // in this comcon are the informations in which format the CoreDump is written
                throw new ApplicationException(string.Format(Strings.NoCompileContext, application.Name));
            }
            // The header must be read before the ID check, because the check compares the header's
            // code and data IDs.
            LoadHeaderOnly();
            // A dump from a different download would map addresses to the wrong variables, so it
            // is rejected before the table of contents is read.
            if (DumpIsForCompileContext() == false)
            {
                throw new ApplicationException(string.Format(Strings.DonwloadIdMismatch, application.Name));
            }

            // The reader swaps bytes between the dump's byte order and the compiler's byte order,
            // so the header has to be loaded first to know the dump's order.
            SwappingBinaryReader binReader = new SwappingBinaryReader(_binReader, _header.MotorolaByteOrder, ((ICompileContext)_comcon).Codegenerator.MotorolaByteOrder);
            // The pointer size of the compile context decides whether area start addresses are
            // read as 4 or 8 bytes.
            _toc = new TableOfContents(_appGuid, binReader, _comcon.PointerSize);
            _toc.Load();
            return true;
        }
        
        internal bool DumpIsForCompileContext()
        { // check if the compile context is for the corrent dump
            Guid compiledCodeId = Guid.Empty;
            Guid compiledDataId = Guid.Empty;
            APEnvironment.LanguageModelMgr.GetCompiledIds(_appGuid, out compiledCodeId, out compiledDataId);

            // Both IDs must match; a dump that matches the code but not the data is rejected too.
            if (_header.CodeId == compiledCodeId && _header.DataId == compiledDataId)
            {
                return true;
            }
            return false;
        }

        internal bool HasCallstack()
        {
            // Only the first callstack section is considered.
            CallstackSection callstackSection = _toc.GetSection(TOC_TAGS.CALLSTACK) as CallstackSection;
            return (callstackSection != null && callstackSection.CallStackList.Length > 0);
        }

        #region close and dispose
        /// <summary>
        /// Close the binary reader
        /// </summary>
        internal void Close()
        {
            // The reader is closed before the stream it wraps; the reader is not usable after
            // this.
            _binReader.Close();
            _authFileStream.Close();            
        }
        #endregion

        internal void WriteVariable(IAbsoluteAddressInfo absAddrInfo, object preparedValue)
        {
            // The prepared value is taken as a pointer; it is stored only when it points into some
            // memory area, otherwise the call does nothing.
            UInt64 ptrValueToOverwrite = Convert.ToUInt64(preparedValue);
            MemoryAreaSection areaSection = _toc.GetSectionFromIECPointer(ptrValueToOverwrite) as MemoryAreaSection;
            if(areaSection != null && absAddrInfo != null)
            {
                // The override goes to the section of the written variable, at its offset, and
                // shadows the dumped bytes at that offset.
                (_toc.GetSectionForArea(absAddrInfo.Area) as MemoryAreaSection)?.WriteAddressValue(absAddrInfo.Offset, ptrValueToOverwrite);
            }
        }
    }
}
