namespace InterProcCom
{
    /// <summary>
    /// An enum signifying the different forms of messaging possible.
    /// </summary>
    enum MessageType
    {
        /// <summary>
        /// Ordinal values are used as the message type, so reordering changes the meaning between
        /// processes.
        /// </summary>
        ComNodeInfo,
        UserData
    }
}
