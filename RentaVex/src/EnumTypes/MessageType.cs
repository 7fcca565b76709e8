namespace RentaVex.EnumTypes
{
    /// <summary>
    /// Centralized messages type
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// The broadcasted command is based on a flagging action
        /// </summary>
        Flag,

        /// <summary>
        /// The broadcasted command is free information and has no specific format
        /// </summary>
        Information,

        /// <summary>
        /// The broadcasted command is based on an sanction action, but does not fall into a flag category
        /// </summary>
        Penalty,

        /// <summary>
        /// The broadcasted command is based on an RaceControl director approval
        /// </summary>
        RaceControl
    }
}
