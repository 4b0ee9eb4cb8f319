/*
 * Saves and restores whether a reading interactable can be used, plus any extra ISaveableComponent
 * data. The flag is written and read with the explicit bool serializer and set straight on the
 * component inside the read loop. No apply step runs afterwards.
 */
using Dalmelix.Interactables;
using Simplicity.Save;
using System.Threading.Tasks;
using UnityEngine.Scripting;

namespace ES3Types
{
	[Preserve]
	[ES3Properties("InteractionEnabled")]
	public class ES3UserType_ReadingInteractable : ES3ComponentType
	{
		public static ES3Type Instance;
		public ES3UserType_ReadingInteractable() : base(typeof(ReadingInteractable)) 
		{
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			ReadingInteractable instance = (ReadingInteractable)obj;
			// Passing ES3Type_bool.Instance fixes the serializer used, matching the typed read in
			// ReadComponent.
			writer.WriteProperty("InteractionEnabled", instance.InteractionEnabled, ES3Type_bool.Instance);

			// Save component data if implements ISaveableComponent
			if (obj is ISaveableComponent capturer2)
			{
				var componentData = capturer2.SaveMembers();
				if (componentData != null)
					writer.WriteProperty(componentDataPropertyName, componentData);
			}
		}

		/// <summary>
		/// Writes the same keys as the synchronous writer, each awaited in turn.
		/// </summary>
		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			ReadingInteractable instance = (ReadingInteractable)obj;
			await writer.WritePropertyAsync("InteractionEnabled", instance.InteractionEnabled, ES3Type_bool.Instance);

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
			ReadingInteractable instance = (ReadingInteractable)obj;
			// Keys are handled in whatever order the save lists them; a missing InteractionEnabled
			// leaves the component's current value unchanged.
			foreach (string propertyName in reader.Properties)
			{
				switch (propertyName)
				{
					case "InteractionEnabled":
						instance.InteractionEnabled = reader.Read<bool>(ES3Type_bool.Instance);
						break;
					case componentDataPropertyName:
						// The payload is always read so the reader moves past it, even when the
						// component does not implement ISaveableComponent and the data is dropped.
						object componentData = reader.Read<object>();
						if (obj is ISaveableComponent capturer && componentData != null)
							capturer.LoadMembers(componentData);
						break;
					default:
						reader.Skip();
						break;
				}
			}
		}
	}

	public class ES3UserType_ReadingInteractableArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Instance is read when this constructor runs, so it is null unless the component
		/// serializer was created first.
		/// </summary>
		public ES3UserType_ReadingInteractableArray() : base(typeof(ReadingInteractable[]), ES3UserType_ReadingInteractable.Instance)
		{
			Instance = this;
		}
	}
}
