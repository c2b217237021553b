/*
 * Extends ModuleLoadException with a second, nested exception kept beside the inner one, so that a
 * failure raised while handling a load failure is reported together with the first. ToString lays
 * out the type, message, inner exception and nested exception in one text. Serialization stores
 * the nested exception under its own key.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security;

namespace ImagingCore
{
    [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors", Justification = "There's nothing you can do with this type.")]
    [SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable", Justification = "Already includes the attribute")]
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// Placeholder 0 is the type, 1 the message, 2 the primary (inner) exception and 3 the
        /// nested exception, matching the argument order in ToString.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        private Exception _nestedException;

        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
        : base(info, context)
        {
            // Reads the value that GetObjectData wrote; both must use the key NestedException.
            _nestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
        }

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
        : base(message, innerException)
        {
            NestedException = nestedException;
        }

        public Exception NestedException
        {
            get
            {
                return _nestedException;
            }

            set
            {
                _nestedException = value;
            }
        }

        public override string ToString()
        {
            // A null message or a null exception becomes an empty string, so a missing part leaves
            // its section empty.
            return string.Format(
            formatString,
            GetType(),
            Message ?? string.Empty,
            InnerException?.ToString() ?? string.Empty,
            NestedException?.ToString() ?? string.Empty);
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("NestedException", NestedException, typeof(Exception));
        }
    }
}
