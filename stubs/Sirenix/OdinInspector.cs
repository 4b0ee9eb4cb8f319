// Stand-in for Odin Inspector's Sirenix.OdinInspector: inspector attributes (no effect outside the editor) and dropdown lists.
using System;
using System.Collections.Generic;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ValueDropdownAttribute : Attribute
    {
        public string ValuesGetter;

        public ValueDropdownAttribute(string valuesGetter)
        {
            ValuesGetter = valuesGetter;
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class OnValueChangedAttribute : Attribute
    {
        public string Action;

        public OnValueChangedAttribute(string action)
        {
            Action = action;
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public class ButtonAttribute : Attribute
    {
        public string Name;

        public ButtonAttribute() { }

        public ButtonAttribute(string name)
        {
            Name = name;
        }
    }

    public struct ValueDropdownItem<T>
    {
        public string Text;
        public T Value;

        public ValueDropdownItem(string text, T value)
        {
            Text = text;
            Value = value;
        }

        public override string ToString() => Text ?? Value?.ToString() ?? string.Empty;
    }

    public class ValueDropdownList<T> : List<ValueDropdownItem<T>>
    {
        public void Add(string text, T value) => Add(new ValueDropdownItem<T>(text, value));

        public void Add(T value) => Add(new ValueDropdownItem<T>(value?.ToString(), value));
    }
}
