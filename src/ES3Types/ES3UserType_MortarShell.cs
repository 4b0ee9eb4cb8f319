/*
 * Saves and restores a MortarShell. Its interaction flag and durability are written through
 * private-field reflection, its position and rotation from its Transform, and its IsActive and
 * IsGrabbable values as properties. On load, position and rotation are applied at once, to the
 * Transform and also to the rigidbody when there is one. The remaining values are gathered and
 * passed together to LoadState after every property has been read.
 */
using System.Threading.Tasks;
using Dalmelix.Interactables;
using PolymindGames.InputSystem;
using Simplicity.Save;
using UnityEngine;

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute(new string[]{})]
	public class ES3UserType_MortarShell : ES3ComponentType
	{
		public static ES3Type Instance;

        public ES3UserType_MortarShell() : base(typeof(Dalmelix.Interactables.MortarShell))
        {
            Instance = this;
			priority = 1;
        }
        
        protected override void WriteComponent(object obj, ES3Writer writer)
        {
			var instance = (Dalmelix.Interactables.MortarShell)obj;
			// The private field is looked up by its name, so this string must match the field in
			// MortarShell.
			writer.WritePrivateField("_interactionEnabled", instance);
			// Transform.position and Transform.rotation are world-space values, so the shell is
			// restored to the same world pose.
			writer.WriteProperty("position", instance.Transform.position);
			writer.WriteProperty("rotation", instance.Transform.rotation);
			writer.WriteProperty("IsActive", instance.IsActive);
			writer.WriteProperty("IsGrabbable", instance.IsGrabbable);
			writer.WritePrivateField("_durability", instance);
			
			if (obj is ISaveableComponent saveableComponent) {
				var data = saveableComponent.SaveMembers();
				if (data == null) return;
				writer.WriteProperty(componentDataPropertyName, data);
			}
        }

        protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
        {
			var instance = (Dalmelix.Interactables.MortarShell)obj;
			await writer.WritePrivateFieldAsync("_interactionEnabled", instance);
			await writer.WritePropertyAsync("position", instance.Transform.position);
			await writer.WritePropertyAsync("rotation", instance.Transform.rotation);
			await writer.WritePropertyAsync("IsActive", instance.IsActive);
			await writer.WritePropertyAsync("IsGrabbable", instance.IsGrabbable);
			await writer.WritePrivateFieldAsync("_durability", instance);

			if (obj is ISaveableComponent saveableComponent) {
				var data = saveableComponent.SaveMembers();
				if (data == null) return;
				await writer.WritePropertyAsync(componentDataPropertyName, data);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
        {
			var instance = (Dalmelix.Interactables.MortarShell)obj;
			// These are the defaults LoadState receives when a save lacks a property: every flag
			// false and no durability.
			bool interactionEnabled = false;
			bool isActive = false;
			bool isGrabbable = false;
			ToolDurability toolDurability = null;
			foreach(string propertyName in reader.Properties)
			{
				switch (propertyName)
				{
					case "_interactionEnabled":
						interactionEnabled = reader.Read<bool>();
						break;
					case "position":
						Vector3 pos = reader.Read<Vector3>();
						instance.Transform.position = pos;
						// The rigidbody is moved as well so the physics body matches the restored
						// transform; Unity's implicit bool check skips this when there is no
						// rigidbody.
						if (instance.m_rigidbody) instance.m_rigidbody.position = pos;
						break;
					case "rotation":
						Quaternion rot = reader.Read<Quaternion>();
						instance.Transform.rotation = rot;
						if (instance.m_rigidbody) instance.m_rigidbody.rotation = rot;
						break;
					case "IsActive":
						isActive = reader.Read<bool>();
						break;
					case "IsGrabbable":
						isGrabbable = reader.Read<bool>();
						break;
					case "_durability":
						toolDurability = reader.Read<ToolDurability>();
						break;
					case componentDataPropertyName:
						var componentData = reader.Read<object>();
						if (obj is ISaveableComponent saveableComponent && componentData != null) saveableComponent.LoadMembers(componentData);
						break;

					default:
						reader.Skip();
						break;
				}
			}
			// LoadState receives all four values together, after the loop, whatever order they
			// appeared in.
			instance.LoadState(interactionEnabled, isActive, isGrabbable, toolDurability);
        }
    }

    public class ES3UserType_MortarShellArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Takes ES3UserType_MortarShell.Instance as it stands at construction, so that type must
		/// be created first.
		/// </summary>
		public ES3UserType_MortarShellArray() : base(typeof(Dalmelix.Interactables.MortarShell[]), ES3UserType_MortarShell.Instance)
		{
			Instance = this;
		}
	}
}
