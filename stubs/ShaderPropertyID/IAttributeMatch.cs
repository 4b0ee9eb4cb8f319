// Stand-in for the shader-property-ID inspector drawer pack's marker interface tying an override attribute to its target attribute.
public interface IAttributeMatch<TAttribute> { }
