/*
 * Numeric identifiers and flag bits used by the core dump code: service command and group numbers,
 * service tags, table-of-contents section tags, header and entry flags, timestamp formats and log
 * severities.
 */
using System;

namespace PELTELOR.ElreVia.CoreDump
{
    enum ServiceCommands
    {
        READ_STACK                      = 1,
        GET_EXISTING_FILENAME           = 2,
    }

    enum AppServiceCommands
    {
        GET_AREA_ADDRESS                = 56,
    }

    enum ServiceCommandGroups : ushort
    {
        COREDUMP                        = 31,
        APPLICATION                     = 2,
    }
    /// <summary>
    /// Tag values repeat within this enum; for example, 2 is TAG_APP_SESSIONID, TAG_STACK_FRAME…
    /// no, 2 is both TAG_APP_SESSIONID and TAG_CORE_FILENAME. Enum.ToString or Enum.GetName on such
    /// a value therefore cannot tell the members apart.
    /// </summary>
    enum ServiceTags
    {
        TAG_APP_SESSIONID               = 2,
        TAG_STACK_FRAME                 = 131,    // 0x80 + 3
        TAG_STACK_FRAME_SIZE            = 4,
        TAG_STACK_FRAME_DATA            = 5,
        TAG_STACK_FRAME_PTR             = 6,

        TAG_CORE_FILEINFO               = 132,    // 0x80 + 4
        TAG_CORE_FILENAME               = 2,
        TAG_CORE_FILE_CREATION_DATE     = 3,

        TAG_ERROR                       = 65407  // 0x7F7F
    }

    enum AppServiceTags
    {
        TAG_APPL_ID                     = 17,     // 0x11,
        TAG_APPL_AREA_INDEX             = 19,    // 0x13,
        TAG_APPL_AREA_ADDRESS           = 20,    // 0x14,
    }

    /// <summary>
    /// Flags enums combine bitwise, so a TOC entry can be both Invalid and Incomplete (0x03).
    /// </summary>
    [Flags]
    enum TocEntryFlags : byte
    {
        None                            = 0x00,
        Invalid                         = 0x01,
        Incomplete                      = 0x02,
    }

    [Flags]
    enum HeaderFlags : byte
    {
        MOTOROLA_BYTE_ORDER             = 0x01,
        STATE_HALT_ON_BP                = 0x02,
    }

    enum TimeStampFormats : byte
    {
        TimestampUTC                    = 0x00,
        TimestampMs                     = 0x01,
        TimestampUs                     = 0x02,
        TimestampNs                     = 0x03,
        TimestampHighRes                = 0x04,
    };

    /// <summary>
    /// Section keys of a dump's table of contents; DEVICE_LOG selects the section the device log
    /// command displays.
    /// </summary>
    enum TOC_TAGS : uint
    {
        AREA_DATA                       = 0,
        CALLSTACK                       = 1,
        RAWSTACK                        = 2,
        DEVICE_LOG                      = 3,
        MONITORING_CALL                 = 4
    }

    enum RuntimeLogSeverity : uint
    {
        SEVERITY_INFO                   = 0x00000001,
        SEVERITY_WARNING                = 0x00000002,
        SEVERITY_ERROR                  = 0x00000004,
        SEVERITY_EXCEPTION              = 0x00000008,
        SEVERITY_DEBUG                  = 0x00000010,
        /// <summary>
        /// All 32 bits set, unlike the single-bit severities above.
        /// </summary>
        SEVERITY_LOGGING_ERROR          = 0xFFFFFFFF
    };

}
