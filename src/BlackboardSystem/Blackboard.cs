namespace BlackboardSystem;

using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// ScriptableObject that holds a data for blackboard system.
/// </summary>
[CreateAssetMenu(fileName = "New Blackboard Data", menuName = "Blackboard/Blackboard Data")]
public class Blackboard : ScriptableObject, ISerializationCallbackReceiver
{
	private static Blackboard _instance;
	/// <summary>
	/// The first access loads the asset with Addressables key "Blackboard" and blocks until it is
	/// done. Later accesses reuse the cached instance.
	/// </summary>
	public static Blackboard Instance
	{
		get
		{
			if (_instance == null)
				_instance = Addressables.LoadAssetAsync<Blackboard>("Blackboard").WaitForCompletion();
			return _instance;
		}
	}

	/// <summary>
	/// Lookup built from entries. It is rebuilt on deserialize and whenever the entry count
	/// changes.
	/// </summary>
	private Dictionary<string, BlackboardEntryData> m_entries;

    #region Public Fields

	public List<BlackboardEntryData> entries = new List<BlackboardEntryData>();

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns a list of blackboard variable names.
    /// </summary>
    public IEnumerable<string> GetKeys()
	{
		// Only a change in count triggers a rebuild. Renaming or retyping entries without changing
		// the count leaves the lookup stale.
		if (entries.Count != m_entries.Count)
			OnAfterDeserialize();

		return m_entries.Keys;
	}

	/// <summary>
	/// Returns a list of blackboard variable names with specified value type.
	/// </summary>
	/// <param name="valueType">Type of property value.</param>
	public IEnumerable<string> GetKeys(AnyValue.ValueType valueType)
	{
		if (entries.Count != m_entries.Count)
			OnAfterDeserialize();

		// The result is lazy and reads the dictionary when it is enumerated.
		return m_entries.Where(x => x.Value.valueType == valueType).Select(x => x.Key);
	}

	/// <summary>
	/// Gets a blackboard value with specified value type.
	/// </summary>
	/// <param name="key">Name of the variable.</param>
	public T GetValue<T>(string key)
	{
		if (entries.Count != m_entries.Count)
			OnAfterDeserialize();

		// A missing key returns default(T), e.g. 0, false or null.
		if (m_entries.ContainsKey(key))
			return m_entries[key].Get<T>();
		return default;
	}

	#endregion

	#region ISerializationCallbackReceiver implementation

	/// <summary>
	/// Converts Entries list to Dictionary.
	/// </summary>
	public void OnAfterDeserialize()
	{
		// Add throws on a duplicate or null keyName, so every key in entries must be unique and
		// set.
		m_entries = new Dictionary<string, BlackboardEntryData>();
		foreach (var entry in entries)
			m_entries.Add(entry.keyName, entry);
	}

	public void OnBeforeSerialize() { }

	#endregion
}

/// <summary>
/// A class that holds a entry name, type and value inside.
/// </summary>
[System.Serializable]
public class BlackboardEntryData : ISerializationCallbackReceiver
{
	/// <summary>
	/// Name of the blackboard property.
	/// </summary>
	public string keyName;

	/// <summary>
	/// Type of the property value.
	/// </summary>
	public AnyValue.ValueType valueType;

	/// <summary>
	/// Property value.
	/// </summary>
	public AnyValue value;

    #region Public Methods

	/// <summary>
	/// Converts the blackboard property to specified output type.
	/// </summary>
	public T Get<T>()
	{
		return value.ConvertValue<T>();
	}

    #endregion

    #region ISerializationCallbackReceiver implementation

    public void OnBeforeSerialize() { }

	/// <summary>
	/// Sets a value type to value.
	/// </summary>
	public void OnAfterDeserialize()
	{
		// Copies the inspector-chosen type into the value, because ConvertValue dispatches on
		// value.type.
		value.type = valueType;
	}

    #endregion
}

/// <summary>
/// Structure, that can converts value to any type.
/// </summary>
[System.Serializable]
public partial struct AnyValue
{
	/// <summary>
	/// Value type enum.
	/// </summary>
	public enum ValueType
	{
		Int,
		Float,
		Bool,
		String,
		Vector3,
		GameObject,
		Material,
		Color
	}

    #region Public Fields

	/// <summary>
	/// Value type.
	/// </summary>
	public ValueType type;

	/// <summary>
	/// Int property value.
	/// </summary>
	public int intValue;

	/// <summary>
	/// Float property value.
	/// </summary>
	public float floatValue;

	/// <summary>
	/// Bool property value.
	/// </summary>
	public bool boolValue;

	/// <summary>
	/// String property value.
	/// </summary>
	public string stringValue;

	/// <summary>
	/// Vector property value.
	/// </summary>
	public Vector3 vector3Value;

	/// <summary>
	/// GameObject property value.
	/// </summary>
	public GameObject gameObjectValue;

	/// <summary>
	/// Material property value.
	/// </summary>
	public Material materialValue;

	/// <summary>
	/// Color value.
	/// </summary>
	public Color colorValue;

    #endregion

    #region Cast Operators

	/// <summary>
	/// Converts AnyValue structure to Integer type, if possible.
	/// </summary>
	public static implicit operator int(AnyValue value)
	{
		return value.ConvertValue<int>();
	}

	/// <summary>
	/// Converts AnyValue structure to Float type, if possible.
	/// </summary>
	public static implicit operator float(AnyValue value)
	{
		return value.ConvertValue<float>();
	}

	/// <summary>
	/// Converts AnyValue structure to Boolean type, if possible.
	/// </summary>
	public static implicit operator bool(AnyValue value)
	{
		return value.ConvertValue<bool>();
	}

	/// <summary>
	/// Converts AnyValue structure to String type, if possible.
	/// </summary>
	public static implicit operator string(AnyValue value)
	{
		return value.ConvertValue<string>();
	}

	/// <summary>
	/// Converts AnyValue structure to UnityEngine.Vector3 type, if possible.
	/// </summary>
	public static implicit operator Vector3(AnyValue value)
	{
		return value.ConvertValue<Vector3>();
	}

	/// <summary>
	/// Converts AnyValue structure to UnityEngine.GameObject type, if possible.
	/// </summary>
	public static implicit operator GameObject(AnyValue value)
	{
		return value.ConvertValue<GameObject>();
	}

	/// <summary>
	/// Converts AnyValue structure to UnityEngine.Material type, if possible.
	/// </summary>
	public static implicit operator Material(AnyValue value)
	{
		return value.ConvertValue<Material>();
	}

	/// <summary>
	/// Converts AnyValue structure to UnityEngine.Color type, if possible.
	/// </summary>
	public static implicit operator Color(AnyValue value)
	{
		return value.ConvertValue<Color>();
	}

    #endregion

    #region Public Methods

	/// <summary>
	/// Converts a value from current type to specified.
	/// </summary>
	public T ConvertValue<T>()
	{
		// String, GameObject, Material and Color are cast through object. For these, T must be
		// exactly the stored type, or the cast throws InvalidCastException.
		return type switch
		{
			ValueType.Int => this.AsInt<T>(intValue),
			ValueType.Float => this.AsFloat<T>(floatValue),
			ValueType.Bool => this.AsBool<T>(boolValue),
			ValueType.String => (T)(object)stringValue,
			ValueType.Vector3 => this.AsVector3<T>(vector3Value),
			ValueType.GameObject => (T)(object)gameObjectValue,
			ValueType.Material => (T)(object)materialValue,
			ValueType.Color => (T)(object)colorValue,
			_ => throw new System.NotSupportedException(string.Format("Not supported value type: {0}", typeof(T)))
		};
	}

    #endregion
}

/// <summary>
/// Editor field class, that creates a blackboard variable picker in inspector.
/// </summary>
[System.Serializable]
public class BlackboardValue
{
	/// <summary>
	/// Name of the blackboard property, that will be requested.
	/// </summary>
	public string Key;

	/// <summary>
	/// Type the inspector picker filters keys by. GetValue&lt;T&gt; itself doesn't read it.
	/// </summary>
	public AnyValue.ValueType ValueType;

	private bool _hasValue;
	private object _value;

    #region Constructors

	/// <summary>
	/// Initializes a new instance of <see cref="BlackboardValue"/> class and sets value type to specified value.
	/// </summary>
	/// <param name="valueType">Type of blackboard property value, that will be returned.</param>
	public BlackboardValue(AnyValue.ValueType valueType)
	{
		ValueType = valueType;
	}

    #endregion

    #region Public Properties

	/// <summary>
	/// True if a blackboard property key is assigned, otherwise - false.
	/// </summary>
	public bool HasValue => !string.IsNullOrEmpty(Key);

    #endregion

    #region Public Methods

	/// <summary>
	/// Gets a first value from the blackboard by requested type.
	/// </summary>
	/// <typeparam name="T">Type of requested value.</typeparam>
	public T GetValue<T>()
	{
		// The first lookup is cached for this instance. Later calls don't see blackboard changes
		// or a changed Key.
		if (_hasValue)
			return (T)_value;

		_value = HasValue ? Blackboard.Instance.GetValue<T>(Key) : default(T);
		_hasValue = true;
		return (T)_value;
	}

    #endregion
}
