/*
 * Empty abstract serializable base class that the record types derive from.
 */
using System;

namespace RentaVex.Types;

[Serializable]
public abstract class RIS_Type
{
}
