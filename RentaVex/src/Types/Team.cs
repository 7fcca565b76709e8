/*
 * Names a team by id and name and gives it value equality over both. The operators route through
 * EqualityComparer, so null operands are settled without calling Equals.
 */
using System;
using System.Collections.Generic;

namespace RentaVex.Types;

[Serializable]
public class Team : RIS_Type, IEquatable<Team>
{
    public uint Id { get; set; }
    public string Name { get; set; }

    public override bool Equals(object obj)
    {
        return Equals(obj as Team);
    }

    public bool Equals(Team other)
    {
        // Name uses string ==, which is ordinal, so teams whose names differ only in case are
        // unequal.
        return other != null &&
               Id == other.Id &&
               Name == other.Name;
    }

    public override int GetHashCode()
    {
        int hashCode = -1919740922;
        hashCode = hashCode * -1521134295 + Id.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
        return hashCode;
    }

    public static bool operator ==(Team team1, Team team2)
    {
        return EqualityComparer<Team>.Default.Equals(team1, team2);
    }

    public static bool operator !=(Team team1, Team team2)
    {
        return !(team1 == team2);
    }
}
