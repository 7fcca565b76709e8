namespace RentaVex.EnumTypes
{
    /// <summary>
	/// Defines the flag states
	/// </summary>
	public enum FlagState
    {
        /// <summary>
        /// Values are numbered by their order, starting at zero; inserting or reordering a member
        /// changes every stored or serialised number after it.
        /// </summary>
        Green,
        Yellow,
        Red,
        White,
        Checkered,
        Cold,
        Warm
    }

    /// <summary>
    /// Defines the lap state
    /// </summary>
    public enum LapState
    {
        /// <summary>
        /// Numbering starts at zero with Deleted, so a default value reads as Deleted rather than
        /// Normal.
        /// </summary>
        Deleted,
        Invalid,
        Normal
    }

    /// <summary>
    /// Defines the Run Type
    /// </summary>
    public enum RunType
    {
        /// <summary>
        /// The default value is Practice.
        /// </summary>
        Practice,
        Qualify,
        Race
    }

    /// <summary>
    /// Qualifying period for the Indy 500
    /// </summary>
    [Serializable]
    public enum Indy500QualifyingPeriod
    {
        /// <summary>
        /// Competitor is qualifying on Saturday
        /// </summary>
        SaturdayQualifications,

        /// <summary>
        /// Competitor is qualifying in the Last Chance Qualifier
        /// </summary>
        SundayLastChanceQualifier,

        /// <summary>
        /// Competitor is qualifying in the Top 12 Qualification
        /// </summary>
        SundayTop12,

        /// <summary>
        /// Competitor is qualifying in the Fast 6 Qualification
        /// </summary>
        SundayFast6,

        /// <summary>
        /// Competitor is qualifying in the special qualification session
        /// </summary>
        SpecialSession
    }

    /// <summary>
    /// Definition of a flag status. Contains all the flag that have an RentaVexDefinition.
    /// </summary>
    public enum SessionFlags
    {
        /// <summary>
        /// Only three flags, while FlagState has seven; the shared names do not make the values
        /// interchangeable by cast beyond Red.
        /// </summary>
        Green,
        Yellow,
        Red
    }
}
