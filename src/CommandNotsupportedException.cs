using System;

namespace PELTELOR.ElreVia.CoreDump
{
   /// <summary>
   /// Occurs when a command is not supported by the PLC firmware.
   /// </summary>
    internal sealed class CommandNotsupportedException
         : ApplicationException
    {
        #region Members

        /// <summary>
        /// Message text.
        /// </summary>
        private static string s_CommandNotSupportedMsg = Strings.CommandNotEnabled;

        #endregion   


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the CommandNotsupportedException class.
        /// </summary>
        /// <param name="message">Message.</param>
        internal CommandNotsupportedException(
            string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CommandNotsupportedException class.
        /// </summary>
        internal CommandNotsupportedException()
            : base(s_CommandNotSupportedMsg)
        {
        }

        #endregion      
    }
}
