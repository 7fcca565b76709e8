namespace RentaVex.EnumTypes
{
    /// <summary>
    /// Possible statuses in oval qualification
    /// </summary>
    [Serializable]
    public enum OvalQualifyingStatusType
    {
        /// <summary>
        /// Competitor is currently waiting for qualification
        /// </summary>
        CurrentlyQualifying,

        /// <summary>
        /// Competitor qualified in Fast 6 qualification
        /// </summary>
        QualifiedFast6,

        /// <summary>
        /// Competitor qualified in Top 12 qualification
        /// </summary>
        QualifiedTop12,

        /// <summary>
        /// Competitor qualified in Saturday qualification
        /// </summary>
        QualifiedOpeningDay,

        /// <summary>
        /// Competitor qualified in Last Chance Qualification
        /// </summary>
        QualifiedLastChanceQualifier,

        /// <summary>
        /// Competitor qualified in special qualification
        /// </summary>
        QualifiedSpecialSession,

        /// <summary>
        /// Competitor has been bumped and now is waiting for the next qualification attempt
        /// </summary>
        Bumped,

        /// <summary>
        /// Competitor withdrawn fast 6 qualification
        /// </summary>
        WithdrawnFast6,

        /// <summary>
        /// Competitor has failed the qualification attempt in Saturday session
        /// </summary>
        FailedAttemptOpeningDay,

        /// <summary>
        /// Competitor has failed the qualification attempt in Last Chance Qualifier session
        /// </summary>
        FailedAttemptLastChanceQualifier,

        /// <summary>
        /// Competitor has withdrawn from the qualification
        /// </summary>
        Withdrawn,

        /// <summary>
        /// Competitor has been declared to participate in qualification, but now is waived off
        /// </summary>
        WaivedOff,

        /// <summary>
        /// Competitor does not have any attempt
        /// </summary>
        NoAttempt,

        /// <summary>
        /// Competitor withdran from Top 12 Qualification
        /// </summary>
        WithdrawnTop12,

        /// <summary>
        /// Competitor has not completed all the lap during qualification
        /// </summary>
        Incomplete,

        /// <summary>
        /// Competitor is retired and cannot participate
        /// </summary>
        Retired,

        /// <summary>
        /// Competitor qualified with a single lap strategy
        /// </summary>
        QualifiedSingleLap,

        /// <summary>
        /// Competitor qualified with a two lap strategy
        /// </summary>
        QualifiedTwoLap,

        /// <summary>
        /// Competitor qualified with a four lap strategy
        /// </summary>
        QualifiedFourLap
    }
}
