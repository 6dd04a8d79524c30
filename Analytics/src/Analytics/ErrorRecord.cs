using System;

namespace Analytics
{
    /// <summary>
    /// One logged error: its message and the name of the exception that came with it, if any.
    /// </summary>
    internal class ErrorRecord : ISessionListener
    {
        public ErrorRecord()
        {
        }

        public ErrorRecord(string message, Exception exception)
        {
            this.Message = message;
            this.ExceptionName = exception == null ? null : exception.GetType().FullName;
        }

        protected internal ErrorRecord(UIntPtr dummy)
        {
        }

        public string Message { get; set; }

        public string ExceptionName { get; set; }

        public void LoadFrom(BinarySessionReader reader)
        {
            this.Message = reader.ReadString();
            this.ExceptionName = reader.ReadString();
        }

        public void WriteTo(IDataWriter writer)
        {
            writer.Write(this.Message);
            writer.Write(this.ExceptionName);
        }
    }
}
