/*
 * GPS solution quality levels, numbered upward from Unknown at zero.
 */
namespace GaldaLin.Types.TelevisionTelemetryTypes;

public enum GPSQuality
{
    Unknown = 0,
    Single,
    Diff,
    RT20,
    RT2,
    IMU_Single,
    IMU_Diff,
    IMU_RT20,
    IMU_RT2
}
