#if UNITY_5_3_OR_NEWER
using System;
using Dalmelix.Interactables;
using ES3Internal;
using UnityEngine;
using Simplicity.Save;
using System.Threading.Tasks;

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3Properties(new string[]{"m_Durability", "m_InteractionEnabled", "Size",})]
	public class ES3UserType_PaintSprayTool : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_PaintSprayTool() : base(typeof(PaintSprayTool))
		{
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			PaintSprayTool instance = (PaintSprayTool)obj;
			{
				writer.WritePrivateField("m_Durability", instance);
				writer.WritePrivateField("m_InteractionEnabled", instance);
				writer.WriteProperty("Size", instance.Size);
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
			PaintSprayTool instance = (PaintSprayTool)obj;
			{
				await writer.WritePrivateFieldAsync("m_Durability", instance);
				await writer.WritePrivateFieldAsync("m_InteractionEnabled", instance);
				await writer.WritePropertyAsync("Size", instance.Size);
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
			PaintSprayTool instance = (PaintSprayTool)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					
					case "m_Durability":
						instance = (PaintSprayTool)reader.SetPrivateField("m_Durability", reader.Read<Dalmelix.Interactables.ToolDurability>(), instance);
						break;
					case "m_InteractionEnabled":
						instance = (PaintSprayTool)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;
					case "Size":
						instance.SetSize(reader.Read<System.Single>());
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
		}

	}


	public class ES3UserType_PaintSprayToolArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_PaintSprayToolArray() : base(typeof(PaintSprayTool[]), ES3UserType_PaintSprayTool.Instance)
		{
			Instance = this;
		}
	}
}
#endif
