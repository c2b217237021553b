/*
 * Exception for a module that failed to load, with message-only, message-plus-inner and
 * serialization constructors. Nested holds fixed text for a failure that follows the primary one.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace ImagingCore
{
    [SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable", Justification = "Already includes the attribute")]
    [Serializable]
    internal class ModuleLoadException : Exception
    {
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        protected ModuleLoadException(SerializationInfo info, StreamingContext context)
        : base(info, context) { }

        public ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }

        public ModuleLoadException(string message) : base(message) { }
    }
}
