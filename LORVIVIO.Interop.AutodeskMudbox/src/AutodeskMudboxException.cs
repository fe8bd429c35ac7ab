using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Interop.AutodeskMudbox
{

    /// <summary>
    /// Exception class for Autodesk Mudbox API.
    /// </summary>
    public class AutodeskMudboxException : Exception
    {

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public AutodeskMudboxException() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        public AutodeskMudboxException(String message) : base (message) { }

        /// <summary>
        /// Constructor.
        /// </summary>
        public AutodeskMudboxException(String message, Exception inner) : base (message, inner) { }

        /// <summary>
        /// Constructor.
        /// </summary>
        public AutodeskMudboxException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
        #endregion // Constructors
    }

} // AutodeskMudbox namespace
