namespace ScriptableObjectArchitecture;

using System;

/// <inheritdoc />
[Serializable]
public class OverridableFloat : OverridableVariable<FloatVariable, float, FloatEvent> { }
