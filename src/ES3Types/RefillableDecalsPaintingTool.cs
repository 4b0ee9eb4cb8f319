/*
 * Saves and restores a refillable decal painting tool's durability, interaction flag and extra
 * ISaveableComponent data. Writing takes both values straight from private fields by name. Reading
 * keeps durability in a local and hands it to LoadState after the loop. The interaction flag is
 * set through its property as soon as it is read.
 */
using Dalmelix.Interactables;
using Simplicity.Save;
using System.Threading.Tasks;
using UnityEngine.Scripting;

namespace ES3Types
{
	[Preserve]
	[ES3Properties("Amount")]
	public class ES3UserType_RefillableDecalsPaintingTool : ES3ComponentType
	{
		public static ES3Type Instance;
		public ES3UserType_RefillableDecalsPaintingTool() : base(typeof(RefillableDecalsPaintingTool))
		{
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			RefillableDecalsPaintingTool instance = (RefillableDecalsPaintingTool)obj;
			// Field names are looked up through reflection and must match both the tool's private
			// fields and the case labels in ReadComponent.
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
			RefillableDecalsPaintingTool instance = (RefillableDecalsPaintingTool)obj;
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
			// Stays null if the save has no _durability key, and LoadState is then called with
			// null.
			ToolDurability durability = null;
			RefillableDecalsPaintingTool instance = (RefillableDecalsPaintingTool)obj;
			foreach (string propertyName in reader.Properties)
			{
				switch (propertyName)
				{
					case "_durability":
						// Held back rather than set at once, so LoadState receives it only after
						// every key has been read.
						durability = reader.Read<ToolDurability>();
						break;
					case "m_InteractionEnabled":
						// Set immediately, so the flag is already in place by the time LoadState
						// runs.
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
			// Apply basic state
			instance.LoadState(durability);
		}
	}

	public class ES3UserType_FillableDecalsPaintingToolArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Instance is read when this constructor runs, so the tool serializer must exist first for
		/// the element serializer to be non-null.
		/// </summary>
		public ES3UserType_FillableDecalsPaintingToolArray() : base(typeof(RefillableDecalsPaintingTool[]), ES3UserType_RefillableDecalsPaintingTool.Instance)
		{
			Instance = this;
		}
	}
}
