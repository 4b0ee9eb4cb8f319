using System;

/* ES3 ANNOTATIONS 
* 
* These attributes can be used to annotate any field or property for the Easy Save 3 serializer.
*/

/// <summary>Indicates that a class, field or property can be serialized by Easy Save.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
public class ES3Serializable : System.Attribute
{
	/// <summary>
	/// Takes no arguments and holds no state; applying it is the whole mark.
	/// </summary>
	public ES3Serializable(){}
}

/// <summary>Indicates that the field or property should not be serialized.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
public class ES3NonSerializable : System.Attribute
{
	/// <summary>
	/// Likewise stateless; AttributeUsage permits it on classes as well as members.
	/// </summary>
	public ES3NonSerializable(){}
}
