/*
 * Defines a two-value marshal flag type and a record of a tire change: the run, car and lap it
 * happened on, plus the tire type and state fitted. TireTypeStatus derives from RIS_Type, yet its
 * Equals and GetHashCode cover only the six properties declared here, in matching order, and never
 * call the base versions.
 */
using RentaVex.EnumTypes;

namespace RentaVex.Types
{
    /// <summary>
    /// Define a marshal flag type.
    /// </summary>
    public enum MarshalFlagType
    {
        /// <summary> Standing </summary>
        Standing,

        /// <summary> Waving </summary>
        Waving
    }

    [Serializable]
    public class TireTypeStatus : RIS_Type, IEquatable<TireTypeStatus?>
    {
        public uint Id { get; set; }
        public uint RunId { get; set; }
        /// <summary>
        /// Kept as a string, so car numbers compare as text: "05" and "5" are different cars here.
        /// </summary>
        public string? CarNo { get; set; }
        public uint LapNo { get; set; }
        public TireType TireChangeType { get; set; }
        public TireState TireChangeState { get; set; }

        public override bool Equals(object? obj) => Equals(obj as TireTypeStatus);

        /// <summary>
        /// Strings use ordinal, case-sensitive ==; two null CarNo values are equal, while null and
        /// an empty string are not.
        /// </summary>
        public bool Equals(TireTypeStatus? other) => other != null &&
                   Id == other.Id &&
                   RunId == other.RunId &&
                   CarNo == other.CarNo &&
                   LapNo == other.LapNo &&
                   TireChangeType == other.TireChangeType &&
                   TireChangeState == other.TireChangeState;

        public override int GetHashCode()
        {
            int hashCode = -245701163;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + RunId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(CarNo);
            hashCode = hashCode * -1521134295 + LapNo.GetHashCode();
            hashCode = hashCode * -1521134295 + TireChangeType.GetHashCode();
            hashCode = hashCode * -1521134295 + TireChangeState.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(TireTypeStatus? left, TireTypeStatus? right) => EqualityComparer<TireTypeStatus>.Default.Equals(left, right);

        public static bool operator !=(TireTypeStatus? left, TireTypeStatus? right) => !(left == right);
    }
}
