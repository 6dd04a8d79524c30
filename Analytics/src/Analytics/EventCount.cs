using System;

namespace Analytics
{
    /// <summary>
    /// How many times one event name was logged in a session.
    /// </summary>
    internal class EventCount : ISessionListener
    {
        public EventCount()
        {
        }

        protected internal EventCount(UIntPtr dummy)
        {
        }

        public string Name { get; set; }

        public int Count { get; set; }

        public void LoadFrom(BinarySessionReader reader)
        {
            this.Name = reader.ReadString();
            this.Count = reader.ReadInt32();
        }

        public void WriteTo(IDataWriter writer)
        {
            writer.Write(this.Name);
            writer.Write(this.Count);
        }
    }
}
