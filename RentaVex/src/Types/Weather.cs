/*
 * Holds one weather message: its time, ambient temperature with high and low, heat index, dew
 * point, humidity, pressure with a trend, wind, rain and location. Unlike the other types here, it
 * declares no Equals, GetHashCode or operators of its own.
 */
using RentaVex.EnumTypes;

namespace RentaVex.Types
{
    public class Weather:RIS_Type
    {
        public uint Id { get; set; }
        public DateTimeOffset MessageTime { get; set; }
        public int AmbientTemperature { get; set; }
        public int AmbientTemperatureHigh { get; set; }
        public int AmbientTemperatureLow { get; set; }
        public int HeatIndex { get; set; }
        public int DewPoint { get; set; }
        public uint RelativeHumidity { get; set; }
        public double BarometricPressure { get; set; }
        public double BarometricPressureN3 { get; set; }
        public BarometricPressureState BarometricPressureStatus { get; set; }
        public uint WindSpeed { get; set; }
        public string? WindDirection { get; set; }
        public double RainToday { get; set; }
        public double RainLastHour { get; set; }
        public string? Location { get; set; }
    }
}
