/*
 * Serializes a SaveUnityObjectState component for ES3 as one "state" property. Writing stores the
 * id-to-bool map returned by GetStates, and reading passes that map back to LoadState. The sync
 * and async writers produce the same property, so a save from either path loads the same way.
 * Instance holds whichever serializer was constructed last.
 */
using System;
using UnityEngine.Scripting;
using Simplicity.SaveSystem;
using System.Threading.Tasks;
using ES3Internal;

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute()]
	public abstract class ES3UserType_SaveUnityObjectState<T, N> : ES3ComponentType where T : SaveUnityObjectState<N> where N : UnityEngine.Object
	{
        public static ES3UserType_SaveUnityObjectState<T, N> Instance = null;

		public ES3UserType_SaveUnityObjectState() : base(typeof(T))
		{ 
			Instance = this;
		}
		
		
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (T)obj;
			writer.WriteProperty("state", instance.GetStates());
		}

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (T)obj;
			var value = instance.GetStates();
			await writer.WritePropertyAsync("state", value);
		}

		protected override void ReadComponent<T_READ>(ES3Reader reader, object obj)
		{
			var instance = (T)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					
					case "state":
						var value = reader.Read<Simplicity.SaveSystem.SerializableRefStateDictionary>();
						instance.LoadState(value);
						break;
					// Any other property is skipped so the reader moves on to the next one.
					default:
						reader.Skip();
						break;
				}
			}
		}
	}
}
