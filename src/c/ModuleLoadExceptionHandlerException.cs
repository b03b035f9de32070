using System;
using System.Runtime.Serialization;
using System.Security;

namespace c
{
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        private Exception nestedException;

        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Type typeFromHandle = typeof(Exception);
            this.NestedException = (Exception)info.GetValue("NestedException", typeFromHandle);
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
            string text;
            if (base.InnerException != null)
            {
                text = base.InnerException.ToString();
            }
            else
            {
                text = string.Empty;
            }
            string text2;
            if (this.NestedException != null)
            {
                text2 = this.NestedException.ToString();
            }
            else
            {
                text2 = string.Empty;
            }
            string result = string.Format(ModuleLoadExceptionHandlerException.formatString, new object[]
            {
                base.GetType(),
                this.Message ?? string.Empty,
                text ?? string.Empty,
                text2 ?? string.Empty
            });
            GC.KeepAlive(this);
            return result;
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            Type typeFromHandle = typeof(Exception);
            Exception nestedException = this.NestedException;
            info.AddValue("NestedException", nestedException, typeFromHandle);
        }
    }
}
