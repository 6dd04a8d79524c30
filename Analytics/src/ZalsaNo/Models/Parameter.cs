using System;

namespace ZalsaNo.Models
{
    /// <summary>
    /// A name and value that the game attaches to a logged event.
    /// </summary>
    public class Parameter
    {
        public Parameter(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        protected internal Parameter(UIntPtr dummy)
        {
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
