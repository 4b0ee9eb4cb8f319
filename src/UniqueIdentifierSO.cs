/*
 * Asset type creatable from the Gameplay menu, with no members beyond UniqueScriptableObject.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Gameplay/Create Unique Identifier ")]
public class UniqueIdentifierSO : UniqueScriptableObject
{
}
