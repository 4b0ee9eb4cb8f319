#if UNITY_5_3_OR_NEWER
using System;
using Dalmelix.Vehicles;
using ES3Internal;
using UnityEngine;
using Simplicity.Save;
using System.Threading.Tasks;

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3Properties(new string[]{})]
	public class ES3UserType_PaintableCarElement : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_PaintableCarElement() : base(typeof(PaintableCarElement))
		{
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			PaintableCarElement instance = (PaintableCarElement)obj;
			{
				writer.WriteProperty("counters_data", instance.GetCountersData());
				writer.WriteProperty("any_tool_used", instance.AnyToolUsed);
				writer.WriteProperty("color", instance.GetTextureData(PaintableTexture.Color));
				writer.WriteProperty("normals", instance.GetTextureData(PaintableTexture.Normals));
				writer.WriteProperty("mask", instance.GetTextureData(PaintableTexture.Mask));
				writer.WriteProperty("progress", instance.GetTextureData(PaintableTexture.Progress));
				writer.WriteProperty("masking", instance.GetTextureData(PaintableTexture.Masking));
				writer.WriteProperty("coverage", instance.GetTextureData(PaintableTexture.Coverage));
				writer.WriteProperty("paint", instance.GetTextureData(PaintableTexture.Paint));
				writer.WriteProperty("displacement", instance.GetTextureData(PaintableTexture.Displacement));
				writer.WriteProperty("details", instance.GetTextureData(PaintableTexture.Details));
				if (obj is Simplicity.Save.ISaveableComponent)
				{
					var saveData = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
					if (saveData == null)
						return;
					writer.WriteProperty<object>(componentDataPropertyName, saveData);
				}
			}
		}


		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			PaintableCarElement instance = (PaintableCarElement)obj;
			{
				await writer.WritePropertyAsync("counters_data", instance.GetCountersData());
				await writer.WritePropertyAsync("any_tool_used", instance.AnyToolUsed);
				await writer.WritePropertyAsync("color", instance.GetTextureData(PaintableTexture.Color));
				await writer.WritePropertyAsync("normals", instance.GetTextureData(PaintableTexture.Normals));
				await writer.WritePropertyAsync("mask", instance.GetTextureData(PaintableTexture.Mask));
				await writer.WritePropertyAsync("progress", instance.GetTextureData(PaintableTexture.Progress));
				await writer.WritePropertyAsync("masking", instance.GetTextureData(PaintableTexture.Masking));
				await writer.WritePropertyAsync("coverage", instance.GetTextureData(PaintableTexture.Coverage));
				await writer.WritePropertyAsync("paint", instance.GetTextureData(PaintableTexture.Paint));
				await writer.WritePropertyAsync("displacement", instance.GetTextureData(PaintableTexture.Displacement));
				await writer.WritePropertyAsync("details", instance.GetTextureData(PaintableTexture.Details));
				if (obj is Simplicity.Save.ISaveableComponent)
				{
					var saveData = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
					if (saveData == null)
						return;
					await writer.WritePropertyAsync<object>(componentDataPropertyName, saveData);
				}
			}
		}


		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			PaintableCarElement instance = (PaintableCarElement)obj;
			{
				System.Collections.Generic.List<PaintableCarElement.SaveCounterData> counters = null;
				instance.Initialize();
				foreach(string propertyName in reader.Properties)
				{
					switch(propertyName)
					{
						case "counters_data":
							counters = reader.Read<System.Collections.Generic.List<PaintableCarElement.SaveCounterData>>();
							break;
						case "any_tool_used":
							instance.AnyToolUsed = reader.Read<System.Boolean>();
							break;
						case "color":
							var texture_color = reader.Read<byte[]>();
							instance.ApplyTexture(Dalmelix.Vehicles.PaintableTexture.Color, texture_color);
							break;
						case "normals":
							var texture_normals = reader.Read<byte[]>();
							instance.ApplyTexture(Dalmelix.Vehicles.PaintableTexture.Normals, texture_normals);
							break;
						case "mask":
							var texture_mask = reader.Read<byte[]>();
							instance.ApplyTexture(Dalmelix.Vehicles.PaintableTexture.Mask, texture_mask);
							break;
						case "displacement":
							var texture_displacement = reader.Read<byte[]>();
							instance.ApplyTexture(Dalmelix.Vehicles.PaintableTexture.Displacement, texture_displacement);
							break;
						case "details":
							var texture_details = reader.Read<byte[]>();
							instance.ApplyTexture(Dalmelix.Vehicles.PaintableTexture.Details, texture_details);
							break;
						case "progress":
							var texture_progress = reader.Read<byte[]>();
							instance.ApplyTexture(Dalmelix.Vehicles.PaintableTexture.Progress, texture_progress);
							break;
						case "masking":
							var texture_masking = reader.Read<byte[]>();
							instance.ApplyTexture(Dalmelix.Vehicles.PaintableTexture.Masking, texture_masking);
							break;
						case "coverage":
							var texture_coverage = reader.Read<byte[]>();
							instance.ApplyTexture(Dalmelix.Vehicles.PaintableTexture.Coverage, texture_coverage);
							break;
						case "paint":
							var texture_paint = reader.Read<byte[]>();
							instance.ApplyTexture(Dalmelix.Vehicles.PaintableTexture.Paint, texture_paint);
							break;
						case componentDataPropertyName:
							var data = reader.Read<System.Object>();
							if (!(obj is Simplicity.Save.ISaveableComponent) || data == null)
								break;
							(obj as Simplicity.Save.ISaveableComponent).LoadMembers(data);
							break;
						default:
							reader.Skip();
							break;
					}
				}
				instance.LoadCounters(counters);
			}
		}

	}


	public class ES3UserType_PaintableCarElementArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_PaintableCarElementArray() : base(typeof(PaintableCarElement[]), ES3UserType_PaintableCarElement.Instance)
		{
			Instance = this;
		}
	}
}
#endif
