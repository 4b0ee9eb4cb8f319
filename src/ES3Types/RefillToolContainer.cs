/*
 * Saves and restores a refillable container's durability object, interaction flag and extra
 * ISaveableComponent data. Both values are written as private fields looked up by name. On load,
 * durability goes back into its private field and the interaction flag goes through the
 * InteractionEnabled property. UpdateView then runs once after every key has been read.
 */
using Dalmelix.Interactables;
using Simplicity.Save;
using System.Threading.Tasks;
using UnityEngine.Scripting;

namespace ES3Types
{
	[Preserve]
	[ES3Properties("_amount")]
	public class ES3UserType_RefillToolContainer : ES3ComponentType
	{
		public static ES3Type Instance;
		public ES3UserType_RefillToolContainer() : base(typeof(RefillToolContainer)) 
		{
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			RefillToolContainer instance = (RefillToolContainer)obj;
			// Private fields are written by name through reflection, so these names must match
			// fields on RefillToolContainer and the case labels in ReadComponent.
			writer.WritePrivateField("_durability", instance);
			writer.WritePrivateField("m_InteractionEnabled", instance);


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
			RefillToolContainer instance = (RefillToolContainer)obj;
			await writer.WritePrivateFieldAsync("_durability", instance);
			await writer.WritePrivateFieldAsync("m_InteractionEnabled", instance);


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
			RefillToolContainer instance = (RefillToolContainer)obj;

			foreach (string propertyName in reader.Properties)
			{
				switch (propertyName)
				{
					case "_durability":
						// Durability is deserialized as a ToolDurability and put back into the
						// private field; the returned object is kept as the instance for the later
						// steps.
						instance = (RefillToolContainer)reader.SetPrivateField("_durability", reader.Read<ToolDurability>(), instance);
						break;
					case "m_InteractionEnabled":
						// Saved from the private field m_InteractionEnabled but restored through
						// the InteractionEnabled property rather than the field.
						instance.InteractionEnabled = reader.Read<bool>();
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

			// Runs after the loop, so the view is refreshed once with all loaded values; it also
			// runs when the save held none of the keys.
			instance.UpdateView();
		}
	}

	public class ES3UserType_FillingContainerToolArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Instance is read when this constructor runs, so the container serializer must be created
		/// first.
		/// </summary>
		public ES3UserType_FillingContainerToolArray() : base(typeof(RefillToolContainer[]), ES3UserType_RefillToolContainer.Instance)
		{
			Instance = this;
		}
	}
}
