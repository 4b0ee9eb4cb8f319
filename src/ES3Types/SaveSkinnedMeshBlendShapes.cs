/*
 * Saves and restores the blend shape values of a skinned mesh as one list of floats under the key
 * blend_shapes, together with any ISaveableComponent data. The component builds the list through
 * GetBlendShapes and applies it through SetBlendShapes, so the meaning and order of the entries
 * are decided there.
 */
using Simplicity.Save;
using Simplicity.SaveSystem;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Scripting;

namespace ES3Types
{
	[Preserve]
	[ES3Properties]
	public class ES3UserType_SaveSkinnedMeshBlendShapes : ES3ComponentType
	{
		public static ES3Type Instance;
		public ES3UserType_SaveSkinnedMeshBlendShapes() : base(typeof(SaveSkinnedMeshBlendShapes))
		{
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			SaveSkinnedMeshBlendShapes instance = (SaveSkinnedMeshBlendShapes)obj;
			// The whole list is written; its element order has to line up with what SetBlendShapes
			// expects on load.
			writer.WriteProperty("blend_shapes", instance.GetBlendShapes());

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
			SaveSkinnedMeshBlendShapes instance = (SaveSkinnedMeshBlendShapes)obj;
			await writer.WritePropertyAsync("blend_shapes", instance.GetBlendShapes());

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
			SaveSkinnedMeshBlendShapes instance = (SaveSkinnedMeshBlendShapes)obj;

			foreach (string propertyName in reader.Properties)
			{
				switch (propertyName)
				{
					case "blend_shapes":
						// Applied as soon as it is read; a save without this key leaves the
						// current blend shape values alone.
						instance.SetBlendShapes(reader.Read<List<float>>());
						break;
					case componentDataPropertyName:
						object componentData = reader.Read<object>();
						// The payload is handed over only when it is non-null and the component
						// implements ISaveableComponent; otherwise it is read and discarded.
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

	public class ES3UserType_SaveSkinnedMeshBlendShapesArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Instance is read when this constructor runs, so the component serializer must exist
		/// first for the element serializer to be non-null.
		/// </summary>
		public ES3UserType_SaveSkinnedMeshBlendShapesArray() : base(typeof(SaveSkinnedMeshBlendShapes[]), ES3UserType_SaveSkinnedMeshBlendShapes.Instance)
		{
			Instance = this;
		}
	}
}
