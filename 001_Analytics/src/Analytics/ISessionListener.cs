namespace Analytics
{
    /// <summary>
    /// Callbacks for responses written and events read during a session.
    /// </summary>
    internal interface ISessionListener
    {
        void ReceiveResponse(IDataWriter writer);
        void ReceiveEvent(BinarySessionReader reader);
    }
}
