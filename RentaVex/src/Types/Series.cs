/*
 * Plain data holder with no equality overrides, so instances compare by reference.
 */
namespace RentaVex.Types;

public class Series : RIS_Type
{
    public uint Id { get; set; }
    public string Preamble { get; set; }
    public string Name { get; set; }
    public bool Active { get; set; }
}
