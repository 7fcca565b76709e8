namespace RentaVex.EnumTypes
{
    /// <summary>
    /// Type of timing interface for line crossing
    /// </summary>
    public enum LineCrossingType
    {
        /// <summary>
        /// Line crossing was detected using transponder transmitter antenna
        /// </summary>
        Antenna,

        /// <summary>
        /// Line crossing was detected manually, by pressing a button
        /// </summary>
        Manual,

        /// <summary>
        /// Line crossing was detected using photocell
        /// </summary>
        Photocell
    }
}
