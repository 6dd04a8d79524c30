using System;

namespace Analytics
{
    /// <summary>
    /// One tag of a logged event. Two tags with the same name and value are equal, so merging tag
    /// lists drops duplicates.
    /// </summary>
    internal class EventParameter : NameValuePair
    {
        public EventParameter()
        {
        }

        public EventParameter(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        protected internal EventParameter(UIntPtr dummy) : base(dummy)
        {
        }

        public override bool Equals(object obj)
        {
            EventParameter other = obj as EventParameter;
            return other != null && this.Name == other.Name && this.Value == other.Value;
        }

        public override int GetHashCode()
        {
            return (this.Name ?? "").GetHashCode() ^ (this.Value ?? "").GetHashCode();
        }
    }
}
