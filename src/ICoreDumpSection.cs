/*
 * Contracts for a loaded dump: header fields, sections that load and describe themselves, and
 * sections able to resolve pointers into their own data.
 */
using System;

namespace PELTELOR.ElreVia.CoreDump
{
    interface IIECPointerDestination
    {
        bool IsPointerInsideSection(object pointerValue);
        byte[] DeRefPointer(object pointerValue, int offset, int size);
    }

    interface ICoreDumpHeader
    {
        bool MotorolaByteOrder { get; }


        bool CreatedHaltingOnBreakpoint { get; }


        Guid CodeId { get; }


        Guid DataId { get; }
    }


    interface ICoreDumpSection
    {
        void Load();


        string Description { get; }

    }
}
