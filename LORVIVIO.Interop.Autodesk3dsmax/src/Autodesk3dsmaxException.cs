/*
 * Signals failures of the Autodesk3dsmax helpers, which wrap any error from reading or writing
 * settings files as the inner exception, and throw message-only instances for a missing install or
 * missing plug-in folders.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Interop.Autodesk3dsmax
{

    /// <summary>
    /// Exception class for Autodesk 3ds Max API.
    /// </summary>
    public class Autodesk3dsmaxException : Exception
    {
        #region Constructors
        public Autodesk3dsmaxException() { }

        public Autodesk3dsmaxException(String message) : base(message) { }

        public Autodesk3dsmaxException(String message, Exception inner) : base(message, inner) { }

        public Autodesk3dsmaxException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
        #endregion // Constructors
    }

} // LORVIVIO.Interop.Autodesk3dsmax namespace
