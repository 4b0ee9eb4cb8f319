// Stand-in for KBCore.Refs: the field attributes that name where an editor tool finds a serialized reference (no runtime effect).
using System;

namespace KBCore.Refs
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SelfAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class ChildAttribute : Attribute { }
}
