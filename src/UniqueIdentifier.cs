/*
 * Serializable string wrapper compared by its text: equal Identifier values give equal objects and
 * equal hash codes, and Equals(object) also accepts a plain string.
 */
using System;

[System.Serializable]
public class UniqueIdentifier
{
    public string Identifier;
    
    public UniqueIdentifier(string identifier)
    {
        Identifier = identifier;
    }
    public override bool Equals(object obj)
    {
        if (obj is UniqueIdentifier other)
        {
            return Identifier == other.Identifier;
        }
    
        if (obj is string str)
        {
            return Identifier == str;
        }
    
        return false;
    }
    
    public bool Equals(UniqueIdentifier other)
    {
        // No == or != operator is overloaded, so this is a reference check and a null argument
        // returns false.
        return other != null && Identifier == other.Identifier;
    }
    
    public override int GetHashCode()
    {
        // A null Identifier hashes to 0, consistent with Equals treating two null identifiers as
        // equal.
        return Identifier?.GetHashCode() ?? 0;
    }
    
    public static implicit operator string(UniqueIdentifier uniqueIdentifier)
    {
        // Dereferences the argument, so converting a null reference throws NullReferenceException.
        return uniqueIdentifier.Identifier;
    }
} 
