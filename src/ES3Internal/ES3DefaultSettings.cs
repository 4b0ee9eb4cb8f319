/*
 * Unity component holding serialized default settings and an auto-update-references flag.
 */
using UnityEngine;

namespace ES3Internal
{
	public class ES3DefaultSettings : MonoBehaviour
	{
		[SerializeField]
		public ES3SerializableSettings settings;

		public bool autoUpdateReferences = true;
	}
}
