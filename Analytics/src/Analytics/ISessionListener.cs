namespace Analytics
{
    /// <summary>
    /// A record that writes itself to an IDataWriter and loads itself back from a
    /// BinarySessionReader, in the same field order.
    /// </summary>
    internal interface ISessionListener
    {
        void WriteTo(IDataWriter writer);
        void LoadFrom(BinarySessionReader reader);
    }
}
