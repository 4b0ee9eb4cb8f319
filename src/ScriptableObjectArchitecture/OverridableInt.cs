namespace ScriptableObjectArchitecture;

using System;

/// <inheritdoc />
[Serializable]
public class OverridableInt : OverridableVariable<IntVariable, int, IntEvent> { }
