// Stand-in for Easy Save 3's ES3Settings and ES3PropertiesAttribute (save serializer): settings holder and member-list marker.
using System;

public class ES3Settings
{
    public int bufferSize = 2048;
}

[Serializable]
public class ES3SerializableSettings : ES3Settings
{
}

[AttributeUsage(AttributeTargets.Class)]
public class ES3PropertiesAttribute : Attribute
{
    public readonly string[] members;

    public ES3PropertiesAttribute(params string[] members)
    {
        this.members = members;
    }
}
