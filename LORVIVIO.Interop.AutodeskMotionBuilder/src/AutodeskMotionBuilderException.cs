/*
 * Signals failures of the AutodeskMotionBuilder helpers: each read or write of the application
 * settings file catches any error, such as a non-numeric plug-in Count, and rethrows it as this
 * exception's inner exception with a fixed message.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Interop.AutodeskMotionBuilder
{

    /// <summary>
    /// Exception class for Autodesk MotionBuilder API.
    /// </summary>
    public class AutodeskMotionBuilderException : Exception
    {
        #region Constructors
        public AutodeskMotionBuilderException() { }

        public AutodeskMotionBuilderException(String message) : base(message) { }

        public AutodeskMotionBuilderException(String message, Exception inner) : base(message, inner) { }

        public AutodeskMotionBuilderException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
        #endregion // Constructors
    }

} // LORVIVIO.Interop.AutodeskMotionBuilder namespace
