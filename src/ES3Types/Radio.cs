/*
 * Saves and restores the radio's interaction flag, on/off state, volume and extra
 * ISaveableComponent data. The interaction flag is stored as a private field looked up by name.
 * Volume is set as soon as it is read. The on/off state goes into a local and is applied through
 * LoadState after all keys are read. This class declares its own componentData key name, which
 * both writing and reading use.
 */
using Dalmelix.Interactables;
using Simplicity.Save;
using System.Threading.Tasks;
using UnityEngine.Scripting;

namespace ES3Types
{
	[Preserve]
	[ES3Properties]
	public class ES3UserType_Radio : ES3ComponentType
	{
		/// <summary>
		/// Key under which the ISaveableComponent payload is stored; the writers and the reader
		/// must use the same string.
		/// </summary>
		protected const string componentDataPropertyName = "componentData";

		public static ES3Type Instance;
		public ES3UserType_Radio() : base(typeof(Radio)) 
		{
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			Radio instance = (Radio)obj;

			// Written by reflection from the private field name, so renaming that field on Radio
			// breaks both this write and the matching read.
			writer.WritePrivateField("m_InteractionEnabled", instance);

			writer.WriteProperty("IsActive", instance.IsActive);
			writer.WriteProperty("Volume", instance.Volume);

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
			Radio instance = (Radio)obj;

			await writer.WritePrivateFieldAsync("m_InteractionEnabled", instance);

			await writer.WritePropertyAsync("IsActive", instance.IsActive);
			await writer.WritePropertyAsync("Volume", instance.Volume);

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
			Radio instance = (Radio)obj;
			// Defaults to off when the save has no IsActive key; LoadState is called with this
			// value after the loop either way.
			bool isActive = false;

			foreach (string propertyName in reader.Properties)
			{
				switch (propertyName)
				{
					case "m_InteractionEnabled":
						// The result of SetPrivateField is cast back to Radio and used as the
						// instance for the rest of the read.
						instance = (Radio)reader.SetPrivateField("m_InteractionEnabled", reader.Read<bool>(), instance);
						break;
					case "IsActive":
						isActive = reader.Read<bool>();
						break;
					case "Volume":
						// Volume is applied directly, unlike IsActive, which waits for LoadState
						// after every key is read.
						instance.Volume = reader.Read<float>();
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
			// Apply basic state
			instance.LoadState(isActive);
		}
	}

	public class ES3UserType_RadioArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_RadioArray() : base(typeof(Radio[]), ES3UserType_Radio.Instance)
		{
			Instance = this;
		}
	}
}
