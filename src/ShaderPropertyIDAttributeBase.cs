/*
 * Abstract attribute base that stores, at construction, a reference string and one of the Type
 * values Any, Float, Color, Vector or Texture.
 */
using System;

public abstract class ShaderPropertyIDAttributeBase : Attribute
{
    public enum Type
    {
        Any,
        Float,
        Color,
        Vector,
        Texture,
    }

    public Type m_type;
    public string m_reference;

    public ShaderPropertyIDAttributeBase(string reference, Type type)
    {
        this.m_reference = reference;
        this.m_type = type;
    }
}
