/*
 * Empty abstract base class that most telemetry payload types derive from.
 */
namespace GaldaLin.Types
{
    public abstract class RIS_Telemetry_Type
    {
    }
}
