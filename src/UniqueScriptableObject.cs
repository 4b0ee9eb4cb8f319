using UnityEngine;

/// <summary>
/// A scriptable asset with an identifier that stays the same between runs, so saves and lookups
/// can name it. Without a set identifier the asset's name is used.
/// </summary>
public abstract class UniqueScriptableObject : ScriptableObject
{
    [SerializeField] private UniqueIdentifier _uniqueID;

    public UniqueIdentifier UniqueID
    {
        get
        {
            if (_uniqueID == null || string.IsNullOrEmpty(_uniqueID.Identifier))
                _uniqueID = new UniqueIdentifier(name);

            return _uniqueID;
        }
    }
}
