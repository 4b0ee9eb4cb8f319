/*
 * Saves and restores a vehicle registration plate's initialized flag, selected registration index
 * and extra ISaveableComponent data. Both values are read into locals and applied after the loop.
 * The flag is always assigned, and SetPlates is called only when a non-negative index was loaded.
 * This class declares its own componentData key name, which both writers and the reader use.
 */
using Dalmelix.Vehicles;
using Simplicity.Save;
using System.Threading.Tasks;
using UnityEngine.Scripting;

namespace ES3Types
{
	[Preserve]
	[ES3Properties("DefaultInitialized", "ActiveRegistrationIndex")]
	public class ES3UserType_RegistrationPlate : ES3ComponentType
	{
		/// <summary>
		/// Key for the ISaveableComponent payload, shared by both writers and the reader.
		/// </summary>
		protected const string componentDataPropertyName = "componentData";

		public static ES3Type Instance;
		public ES3UserType_RegistrationPlate() : base(typeof(RegistrationPlate)) 
		{
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			RegistrationPlate instance = (RegistrationPlate)obj;
			// Explicit bool and int serializers are passed so the stored form matches the typed
			// reads in ReadComponent.
			writer.WriteProperty("DefaultInitialized", instance.DefaultInitialized, ES3Type_bool.Instance);
			writer.WriteProperty("ActiveRegistrationIndex", instance.ActiveRegistrationIndex, ES3Type_int.Instance);

			// Save component data if implements ISaveableComponent
			if (obj is ISaveableComponent capturer2)
			{
				var componentData = capturer2.SaveMembers();
				if (componentData != null)
					writer.WriteProperty(componentDataPropertyName, componentData);
			}
		}

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			RegistrationPlate instance = (RegistrationPlate)obj;
			writer.WriteProperty("DefaultInitialized", instance.DefaultInitialized, ES3Type_bool.Instance);
			writer.WriteProperty("ActiveRegistrationIndex", instance.ActiveRegistrationIndex, ES3Type_int.Instance);

			// Save component data if implements ISaveableComponent
			if (obj is ISaveableComponent capturer2)
			{
				var componentData = capturer2.SaveMembers();
				if (componentData != null)
					await writer.WritePropertyAsync(componentDataPropertyName, componentData);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			RegistrationPlate instance = (RegistrationPlate)obj;
			bool defaultInitialized = false;
			// -1 means no index was loaded; it remains when the key is absent and keeps SetPlates
			// from running.
			int activeRegistrationIndex = -1;

			foreach (string propertyName in reader.Properties)
			{
				switch (propertyName)
				{
					case "DefaultInitialized":
						defaultInitialized = reader.Read<bool>(ES3Type_bool.Instance);
						break;
					case "ActiveRegistrationIndex":
						activeRegistrationIndex = reader.Read<int>(ES3Type_int.Instance);
						break;
					case componentDataPropertyName:
						object componentData = reader.Read<object>();
						if (obj is ISaveableComponent capturer && componentData != null)
							capturer.LoadMembers(componentData);
						break;
					default:
						reader.Skip();
						break;
				}
			}
			// Assigned even when the save lacked the key, in which case the flag becomes false.
			instance.DefaultInitialized = defaultInitialized;
			// Example: a saved index of 2 leads to SetPlates(2); a missing key leaves -1, so the
			// plate keeps its current plates.
			if (activeRegistrationIndex >= 0)
			{
				instance.SetPlates(activeRegistrationIndex);
			}
		}
	}

	public class ES3UserType_RegistrationPlateArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Instance is read when this constructor runs, so the plate serializer must be created
		/// first.
		/// </summary>
		public ES3UserType_RegistrationPlateArray() : base(typeof(RegistrationPlate[]), ES3UserType_RegistrationPlate.Instance)
		{
			Instance = this;
		}
	}
}
