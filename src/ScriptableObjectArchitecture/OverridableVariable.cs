namespace ScriptableObjectArchitecture;

using UnityEngine;

/// <summary>
/// A serialized variable reference whose value can be replaced by a local value set in the
/// inspector.
/// </summary>
public abstract class OverridableVariable<TVariable, NValue, NEvent> where TVariable : BaseVariable<NValue, NEvent> where NEvent : UnityEngine.Events.UnityEvent<NValue>
{
    [SerializeField]
    private TVariable m_Value;
    [SerializeField]
    private NValue m_OverridedValue;
    [SerializeField]
    private bool m_IsOverrided;

    #region Public Properties

    /// <summary>
	/// Returns a value of variable, or overrided value if IsOverrided is true.
	/// </summary>
    public NValue Value
    {
        get
        {
            if (m_IsOverrided)
                return m_OverridedValue;
            // Without an override, m_Value must be assigned or this throws NullReferenceException.
            return m_Value.Value;
        }
    }

    #endregion

    #region Custom Editor Methods

    private Color ToggleColor()
    {
        // Shows red while the override is active.
        if (m_IsOverrided)
            return Color.red;
        return Color.white;
    }

    #endregion

    #region Cast Operators

    /// <summary>
    /// Casts an overridable variable instance to its Value property.
    /// </summary>
    /// <param name="value">Overridable variable instance.</param>
    public static implicit operator NValue(OverridableVariable<TVariable, NValue, NEvent> value)
    {
        // A null instance throws NullReferenceException here.
        return value.Value;
    }

    #endregion
}
