/*
 * Abstract attribute that stores a ShaderPropertyIDAttributeBase.Type, with three concrete
 * subclasses. Each subclass declares IAttributeMatch against one ID attribute:
 * MaterialPropertyIDAttribute, ShaderPropertyIDAttribute or RendererPropertyIDAttribute. That
 * pairing ties an override to the attribute kind it applies to.
 */
using System;

/// <summary>
/// Overrites drop-down style of the "Any" ShaderPropertyID
/// </summary>
public abstract class PropertyIDTypeOverrideBaseAttribute : Attribute
{
    /// <summary>
    /// Public field set only by the constructor; subclasses pass their type argument straight
    /// through.
    /// </summary>
    public ShaderPropertyIDAttributeBase.Type m_type;

    public PropertyIDTypeOverrideBaseAttribute(ShaderPropertyIDAttributeBase.Type type)
    {
        this.m_type = type;
    }
}

public class MaterialsPropertyIDTypeOverrideAttribute : PropertyIDTypeOverrideBaseAttribute, IAttributeMatch<MaterialPropertyIDAttribute>
{
    public MaterialsPropertyIDTypeOverrideAttribute(ShaderPropertyIDAttributeBase.Type type) : base(type)
    {
    }
}

public class ShaderPropertyIDTypeOverrideAttribute : PropertyIDTypeOverrideBaseAttribute, IAttributeMatch<ShaderPropertyIDAttribute>
{
    public ShaderPropertyIDTypeOverrideAttribute(ShaderPropertyIDAttributeBase.Type type) : base(type)
    {
    }
}

public class RendererPropertyIDTypeOverrideAttribute : PropertyIDTypeOverrideBaseAttribute, IAttributeMatch<RendererPropertyIDAttribute>
{
    public RendererPropertyIDTypeOverrideAttribute(ShaderPropertyIDAttributeBase.Type type) : base(type)
    {
    }
}
