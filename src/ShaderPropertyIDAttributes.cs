using System;

/// <summary>
/// prints field as "Any" type shader property ID
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class MaterialPropertyIDAttribute : ShaderPropertyIDAttributeBase
{
    /// <summary>
    /// With no material named and type Any, the type and reference override attributes can narrow
    /// it.
    /// </summary>
    public MaterialPropertyIDAttribute(string material = null, Type type = Type.Any) : base(material, type)
    {
    }
}

/// <summary>
/// prints field as "Any" type shader property ID
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ShaderPropertyIDAttribute : ShaderPropertyIDAttributeBase
{
    /// <summary>
    /// Same defaults as the material variant, but properties come from a shader.
    /// </summary>
    public ShaderPropertyIDAttribute(string shader = null, Type type = Type.Any) : base(shader, type)
    {
    }
}

/// <summary>
/// prints field as "Any" type shader property ID
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class RendererPropertyIDAttribute : ShaderPropertyIDAttributeBase
{
    /// <summary>
    /// Properties come from a renderer's materials.
    /// </summary>
    public RendererPropertyIDAttribute(string renderer = null, Type type = Type.Any) : base(renderer, type)
    {
    }
}
