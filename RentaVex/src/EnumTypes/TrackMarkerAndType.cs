namespace RentaVex.EnumTypes
{
    /// <summary>
    /// Status of the track marker.
    /// </summary>
    public enum TrackMarker
    {
        /// <summary>
        /// None is zero and so is the default value.
        /// </summary>
        None,
        InCurrentLap,
        MissedOneLap,
        MissedSeveralLaps,
        RankingImproved,
        RankingDeclined,
        Finished,
        InPit
    }

    /// <summary>
    /// Type of track.
    /// </summary>
    public enum TrackType
    {
        /// <summary>
        /// The default value is Oval.
        /// </summary>
        Oval,
        RoadCourse,
        StreetCourse,
        Indy500
    }
}
