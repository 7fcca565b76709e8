/*
 * Records a temperature reading for a track loop: ids, loop name, an integer temperature, a
 * Fahrenheit value and the reading time, with value equality over all six properties. Equals and
 * GetHashCode list the properties in the same order, starting with LoopName and ending with Id.
 */
namespace RentaVex.Types
{
    public class TrackTemperature : RIS_Type, IEquatable<TrackTemperature?>
    {
        public uint Id { get; set; }
        public uint LoopId { get; set; }
        public string? LoopName { get; set; }
        /// <summary>
        /// Temperature and TempFahrenheit are stored separately; nothing here converts one into the
        /// other, so they can disagree.
        /// </summary>
        public int Temperature { get; set; }
        public double TempFahrenheit { get; set; }
        public DateTimeOffset LastTemperatureTime { get; set; }

        public override bool Equals(object? obj) => Equals(obj as TrackTemperature);

        /// <summary>
        /// DateTimeOffset == compares the instant, so 12:00 at +00:00 equals 14:00 at +02:00, and
        /// its hash agrees with that.
        /// </summary>
        public bool Equals(TrackTemperature? other) => other != null &&
                   LoopName == other.LoopName &&
                   LoopId == other.LoopId &&
                   Temperature == other.Temperature &&
                   TempFahrenheit == other.TempFahrenheit &&
                   LastTemperatureTime == other.LastTemperatureTime &&
                   Id == other.Id;

        public override int GetHashCode()
        {
            int hashCode = 143078348;
            hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(LoopName);
            hashCode = hashCode * -1521134295 + LoopId.GetHashCode();
            hashCode = hashCode * -1521134295 + Temperature.GetHashCode();
            hashCode = hashCode * -1521134295 + TempFahrenheit.GetHashCode();
            hashCode = hashCode * -1521134295 + LastTemperatureTime.GetHashCode();
            // EqualityComparer<uint>.Default yields the same hash as Id.GetHashCode().
            hashCode = hashCode * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(Id);
            return hashCode;
        }

        public static bool operator ==(TrackTemperature? temperature1, TrackTemperature? temperature2) => EqualityComparer<TrackTemperature>.Default.Equals(temperature1, temperature2);

        public static bool operator !=(TrackTemperature? temperature1, TrackTemperature? temperature2) => !(temperature1 == temperature2);
    }
}
