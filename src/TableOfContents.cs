/*
 * Reads the table of contents that follows the header: a count, then that many entries, each of
 * which loads its own section. Loaded sections are grouped by tag in file order. Sections of
 * entries flagged invalid are also collected into InvalidSections. Entries that failed to load are
 * kept out of the grouping. Lookups go by tag, by area index, or by which pointer-destination
 * section holds an address, and they find nothing until Load has run.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CoreDump
{
    internal class TableOfContents
    {
        public IReadOnlyCollection<ICoreDumpSection> InvalidSections { get; private set; }

        private readonly SwappingBinaryReader _swappingBinReader = null;
        private readonly Guid                 _appGuid = Guid.Empty;
        private readonly int                  _pointerSize = 0;

        /// <summary>
        /// One list per tag, in the order the entries appear in the file.
        /// </summary>
        private readonly LDictionary<TOC_TAGS, LList<ICoreDumpSection>> _entries = new LDictionary<TOC_TAGS, LList<ICoreDumpSection>>();

        internal TableOfContents(Guid appGuid, SwappingBinaryReader swappingBinReader, int pointerSize)
        {
            _swappingBinReader = swappingBinReader;
            _pointerSize = pointerSize;
            _appGuid = appGuid;
        }

        internal void Load()
        {
            List<ICoreDumpSection> invalidSections = new List<ICoreDumpSection>();

            // The count is read through the swapping reader, so it follows the dump's byte order.
            // A count of zero or less leaves the table empty.
            int numOfSections = _swappingBinReader.MetaReadInt32();
            for (int i = 0; i < numOfSections; ++i)
            {
                TOCEntry tocEntry = new TOCEntry(_appGuid, _pointerSize);
                tocEntry.Load(_swappingBinReader);

                if (tocEntry.Invalid)
                {
                    // The added section can be null, for example when reading failed before a
                    // section was created.
                    invalidSections.Add(tocEntry.Section);
                }
                // An entry that failed to load is only reported, so it hides no later section of
                // its tag.
                if (tocEntry.LoadFailed)
                {
                    continue;
                }
                
                if (!_entries.ContainsKey(tocEntry.Tag))
                {// first
                    _entries[tocEntry.Tag] = new LList<ICoreDumpSection>();
                }
                // An entry with a tag the switch in TOCEntry does not handle still gets a list
                // here, holding a null section.
                _entries[tocEntry.Tag].Add(tocEntry.Section);
            }

            this.InvalidSections = invalidSections.AsReadOnly();
        }

        internal ICoreDumpSection GetSection(TOC_TAGS tag)
        {
            LList<ICoreDumpSection> sections = null;
            _entries.TryGetValue(tag, out sections);
            if (sections != null && sections.Count > 0)
            {
                // Only the first section per tag is returned.
                return sections[0];
            }
            return null;
        }

        /// <summary>
        /// Linear search over the area sections; returns the first one whose index matches, or null
        /// when none does.
        /// </summary>
        internal ICoreDumpSection GetSectionForArea(int area)
        {
            LList<ICoreDumpSection> memAreas = null;
            _entries.TryGetValue(TOC_TAGS.AREA_DATA, out memAreas);
            if(memAreas != null)
            {
                foreach (ICoreDumpSection memSec in memAreas)
                {
                    MemoryAreaSection memArea = memSec as MemoryAreaSection;
                    if(memArea != null && memArea.AreaIndex == area)
                    {
                        return memSec;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the Section in which the pointer is pointing to
        /// </summary>
        /// <param name="pointer"></param>
        /// <returns></returns>
        internal IIECPointerDestination GetSectionFromIECPointer(object pointer)
        {
            // The first section containing the pointer wins.
            foreach (KeyValuePair<TOC_TAGS, LList<ICoreDumpSection>> tocEntryType in _entries)
            {
                foreach (ICoreDumpSection section in tocEntryType.Value)
                {
                    // Only sections that implement IIECPointerDestination are tested. Dictionary
                    // enumeration order decides which tag group is searched first.
                    if(section is IIECPointerDestination && (section as IIECPointerDestination).IsPointerInsideSection(pointer))
                    {
                        return section as IIECPointerDestination;
                    }
                }
            }
            return null;
        }
    }
}
