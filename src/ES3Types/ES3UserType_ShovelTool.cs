/*
 * Saves and restores a ShovelTool component through Easy Save. The sync and async writers emit the
 * private m_InteractionEnabled flag, then the identifier of the held digging material when there
 * is one, then any extra state from ISaveableComponent.SaveMembers. ReadComponent walks the stored
 * properties by name and applies each as it is met. The material travels as an identifier string
 * and is resolved back to a DiggingMaterialConfig through Game.Instance.Database.Scriptables. The
 * array type takes its element serializer from the static Instance, so the element type has to be
 * constructed before it.
 */
using Dalmelix.Interactables;
using MELRALIX;
using Simplicity.Save;
using Sirenix.OdinInspector;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Scripting;

namespace ES3Types
{
	[UnityEngine.Scripting.PreserveAttribute]
	[ES3PropertiesAttribute(new string[]
	{
		"m_InteractionEnabled",
	})]
	public class ES3UserType_ShovelTool : ES3ComponentType
	{
		// Set by the constructor and read by ES3UserType_ShovelToolArray when that is built; it
		// stays null until an ES3UserType_ShovelTool has been constructed.
		public static ES3Type Instance = null;

		public ES3UserType_ShovelTool() : base(typeof(Dalmelix.Interactables.ShovelTool)){ Instance = this; priority = 1; }

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.ShovelTool)obj;
			writer.WritePrivateField("m_InteractionEnabled", instance);

            // ShovelMaterial is only written when the tool holds a material. Loading a save
            // without it makes no Fill call, so the tool keeps whatever material it already has.
            if(instance.HasMaterial)
                writer.WriteProperty("ShovelMaterial", instance.OnShovelMaterial.MaterialConfig.UniqueID.Identifier);

            if (obj is ISaveableComponent saveableComponent)
            {
                var state = saveableComponent.SaveMembers();
                // A null state returns before the componentData property is written. Since this is
                // the last step, nothing else is lost.
                if(state == null) return;
                writer.WriteProperty<object>(componentDataPropertyName, state);
            }
		}

		// Mirrors WriteComponent with awaited writes. Keep the property names and conditions the
		// same in both so either path yields data ReadComponent understands.
		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.ShovelTool)obj;
			await writer.WritePrivateFieldAsync("m_InteractionEnabled", instance);

            if(instance.HasMaterial)
                await writer.WritePropertyAsync("ShovelMaterial", instance.OnShovelMaterial.MaterialConfig.UniqueID.Identifier);

            if (obj is ISaveableComponent saveableComponent)
            {
                var state = saveableComponent.SaveMembers();
                if(state == null) return;
                await writer.WritePropertyAsync<object>(componentDataPropertyName, state);
            }
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Interactables.ShovelTool)obj;
			foreach(var propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "ShovelMaterial":
                        string footstepSfxId = reader.Read<string>();
                        // An empty identifier, or one the database does not know, is ignored and
                        // Fill is not called.
                        if (!string.IsNullOrEmpty(footstepSfxId) && Game.Instance.Database.Scriptables.TryGet(footstepSfxId, out DiggingMaterialConfig config))
                            instance.Fill(config);
                        break;

					case "m_InteractionEnabled":
						// SetPrivateField returns the object it modified, and that is assigned
						// back to instance.
						instance = (Dalmelix.Interactables.ShovelTool)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;

                    case componentDataPropertyName:
                        object data = reader.Read<object>();
                        // Stored null component data never reaches LoadMembers.
                        if (obj is ISaveableComponent saveable && data != null)
                            saveable.LoadMembers(data);
                        break;

                    // Unrecognised property names are skipped so the reader moves past their
                    // values and the loop continues with the next name.
                    default:
						reader.Skip();
						break;
				}
			}
		}
	}

	public class ES3UserType_ShovelToolArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Wraps the element serializer from ES3UserType_ShovelTool.Instance, which is null if that
		/// type has not been constructed yet.
		/// </summary>
		public ES3UserType_ShovelToolArray() : base(typeof(Dalmelix.Interactables.ShovelTool[]), ES3UserType_ShovelTool.Instance)
		{
			Instance = this;
		}
	}
}
