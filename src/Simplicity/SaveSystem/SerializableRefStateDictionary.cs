/*
 * Serializable map from reference id to saved bool state, with keys and values compared by plain
 * equality.
 */
using System;
using ES3Internal;
using UnityEngine;
using Unity.Mathematics;

namespace Simplicity.SaveSystem
{
	[Serializable]
	public class SerializableRefStateDictionary : ES3SerializableDictionary<long, bool>
	{
		protected override bool KeysAreEqual(long a, long b) => a == b;

		protected override bool ValuesAreEqual(bool a, bool b) => a == b;
	}
}
