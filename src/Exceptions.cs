using System;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.CoreDump
{
    /// <summary>
    /// Occurs when an address cannot be turned into data of the core dump.
    /// </summary>
    internal sealed class AddressNotTranslatableException : ApplicationException
    {
        internal AddressNotTranslatableException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Occurs when a value could not be read from the online application; the message tells the
    /// state the value was left in.
    /// </summary>
    internal sealed class LoadingRawDataException : ApplicationException
    {
        internal LoadingRawDataException(string message, VarRefState state)
            : base(message + " (" + state + ")")
        {
        }
    }
}
