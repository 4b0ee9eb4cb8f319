/*
 * Abstract attribute that stores an optional reference string, which defaults to null. Three
 * subclasses each declare IAttributeMatch against the material, shader or renderer ID attribute.
 * RendererPropertyIDParentListAttribute is a renderer override whose reference is always null.
 */
using System;

/// <summary>
/// Overrites Resource query of "Any" ShaderPropertyID
/// </summary>
public abstract class PropertyIDReferenceOverrideBaseAttribute : Attribute
{
    /// <summary>
    /// Stays null when no reference string is supplied.
    /// </summary>
    public string m_reference;

    public PropertyIDReferenceOverrideBaseAttribute(string reference = null)
    {
        this.m_reference = reference;
    }
}

public class MaterialPropertyIDMaterialOverrideAttribute : PropertyIDReferenceOverrideBaseAttribute, IAttributeMatch<MaterialPropertyIDAttribute>
{
    public MaterialPropertyIDMaterialOverrideAttribute(string material = null) : base(material)
    {
    }
}

public class ShaderPropertyIDShaderOverrideAttribute : PropertyIDReferenceOverrideBaseAttribute, IAttributeMatch<ShaderPropertyIDAttribute>
{
    public ShaderPropertyIDShaderOverrideAttribute(string shader = null) : base(shader)
    {
    }
}

public class RendererPropertyIDRendererOverrideAttribute : PropertyIDReferenceOverrideBaseAttribute, IAttributeMatch<RendererPropertyIDAttribute>
{
    public RendererPropertyIDRendererOverrideAttribute(string renderer = null) : base(renderer)
    {
    }
}

public class RendererPropertyIDParentListAttribute : RendererPropertyIDRendererOverrideAttribute
{
    /// <summary>
    /// Takes no arguments and always passes null as the renderer reference.
    /// </summary>
    public RendererPropertyIDParentListAttribute() : base(null) { }
}
