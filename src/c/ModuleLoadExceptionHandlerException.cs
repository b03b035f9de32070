/*
 * Carries two failures at once: the primary exception, passed in as InnerException, and a nested
 * one raised after it. ToString lays both out between start and end markers. The nested exception
 * is written to serialization data and read back under the key NestedException.
 */
using System;
using System.Runtime.Serialization;
using System.Security;

namespace c
{
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// Placeholders 0 to 3 take the runtime type, the message, the primary exception text and
        /// the nested exception text, in that order.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        private Exception nestedException;

        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads back the value that GetObjectData stored, so both methods must use the same
            // key.
            this.NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
        }

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            this.NestedException = nestedException;
        }

        public Exception NestedException
        {
            get
            {
                return this.nestedException;
            }
            set
            {
                this.nestedException = value;
            }
        }

        public override string ToString()
        {
            string innerText;
            // A missing inner or nested exception becomes an empty string, so its marker pair
            // still prints with nothing between the markers.
            if (base.InnerException != null)
            {
                innerText = base.InnerException.ToString();
            }
            else
            {
                innerText = string.Empty;
            }
            string nestedText;
            if (this.NestedException != null)
            {
                nestedText = this.NestedException.ToString();
            }
            else
            {
                nestedText = string.Empty;
            }
            // base.GetType() returns the runtime type, so a derived class shows its own name in
            // the header line.
            return string.Format(ModuleLoadExceptionHandlerException.formatString, new object[]
            {
                base.GetType(),
                this.Message ?? string.Empty,
                innerText ?? string.Empty,
                nestedText ?? string.Empty
            });
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Adds the nested exception after the base data, so the deserialization constructor
            // can find it under the same key.
            info.AddValue("NestedException", this.NestedException, typeof(Exception));
        }
    }
}
