/*
 * Holds a session's green, yellow and red totals twice: once as ulong time values and once as uint
 * lap counts. Each class has value equality over its three fields. The operators go through
 * EqualityComparer, so null operands are handled without calling Equals.
 */
using RentaVex.EnumTypes;
using System;
using System.Collections.Generic;

namespace RentaVex.Types;

public class SessionFlagsTime : IEquatable<SessionFlagsTime>
{
    public ulong Green { get; set; }
    public ulong Yellow { get; set; }
    public ulong Red { get; set; }

    public override bool Equals(object? obj)
    {
        return Equals(obj as SessionFlagsTime);
    }

    public bool Equals(SessionFlagsTime? other)
    {
        return other != null &&
               Green == other.Green &&
               Yellow == other.Yellow &&
               Red == other.Red;
    }

    /// <summary>
    /// Both classes start from the same seed and mix their fields in the same order, so a time
    /// record and a lap record with matching small numbers hash alike. Equals(object) still tells
    /// them apart, because the as cast yields null for the other type.
    /// </summary>
    public override int GetHashCode()
    {
        int hashCode = -1809269399;
        hashCode = hashCode * -1521134295 + Green.GetHashCode();
        hashCode = hashCode * -1521134295 + Yellow.GetHashCode();
        hashCode = hashCode * -1521134295 + Red.GetHashCode();
        return hashCode;
    }

    /// <summary>
    /// Returns true when both are null and false when just one is.
    /// </summary>
    public static bool operator ==(SessionFlagsTime? left, SessionFlagsTime? right)
    {
        return EqualityComparer<SessionFlagsTime>.Default.Equals(left, right);
    }

    public static bool operator !=(SessionFlagsTime? left, SessionFlagsTime? right)
    {
        return !(left == right);
    }
}

public class SessionFlagsLaps : IEquatable<SessionFlagsLaps>
{
    public uint Green { get; set; }
    public uint Yellow { get; set; }
    public uint Red { get; set; }

    public override bool Equals(object? obj)
    {
        return Equals(obj as SessionFlagsLaps);
    }

    public bool Equals(SessionFlagsLaps? other)
    {
        return other != null &&
               Green == other.Green &&
               Yellow == other.Yellow &&
               Red == other.Red;
    }

    public override int GetHashCode()
    {
        int hashCode = -1809269399;
        hashCode = hashCode * -1521134295 + Green.GetHashCode();
        hashCode = hashCode * -1521134295 + Yellow.GetHashCode();
        hashCode = hashCode * -1521134295 + Red.GetHashCode();
        return hashCode;
    }

    public static bool operator ==(SessionFlagsLaps? left, SessionFlagsLaps? right)
    {
        return EqualityComparer<SessionFlagsLaps>.Default.Equals(left, right);
    }

    public static bool operator !=(SessionFlagsLaps? left, SessionFlagsLaps? right)
    {
        return !(left == right);
    }
}
