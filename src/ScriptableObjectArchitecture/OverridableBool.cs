namespace ScriptableObjectArchitecture;

using System;

/// <inheritdoc />
[Serializable]
public class OverridableBool : OverridableVariable<BoolVariable, bool, BoolEvent> { }
