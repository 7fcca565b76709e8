/*
 * Declares the RentaVex namespace and an empty public class RentaVex.
 */
namespace RentaVex;

public class RentaVex
{

}
