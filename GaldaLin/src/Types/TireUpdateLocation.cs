/*
 * Tire update locations, implicitly numbered Publisher 0, Manager 1, Console 2.
 */
namespace GaldaLin.Types
{
    public enum TireUpdateLocation
    {
        Publisher,
        Manager,
        Console
    }
}
