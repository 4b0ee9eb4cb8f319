/*
 * Field-only attribute that carries one flag, Group, which is false when the constructor argument
 * is left out.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public class ScriptableSelectorAttribute : Attribute
{
    public bool Group;

    public ScriptableSelectorAttribute(bool group = false)
    {
        Group = group;
    }
}
