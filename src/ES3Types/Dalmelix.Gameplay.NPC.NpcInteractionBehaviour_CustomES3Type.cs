#if UNITY_5_3_OR_NEWER
using System;
using Dalmelix.Gameplay.NPC;
using ES3Internal;
using UnityEngine;
using Simplicity.Save;
using System.Threading.Tasks;

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3Properties(new string[]{"InteractionEnabled",})]
	public class ES3UserType_NpcInteractionBehaviour : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_NpcInteractionBehaviour() : base(typeof(NpcInteractionBehaviour))
		{
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			NpcInteractionBehaviour instance = (NpcInteractionBehaviour)obj;
			{
				writer.WriteProperty("InteractionEnabled", instance.InteractionEnabled, ES3Type_bool.Instance);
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
			NpcInteractionBehaviour instance = (NpcInteractionBehaviour)obj;
			{
				await writer.WritePropertyAsync("InteractionEnabled", instance.InteractionEnabled, ES3Type_bool.Instance);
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
			NpcInteractionBehaviour instance = (NpcInteractionBehaviour)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					
					case "InteractionEnabled":
						instance.InteractionEnabled = reader.Read<System.Boolean>(ES3Type_bool.Instance);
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


	public class ES3UserType_NpcInteractionBehaviourArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_NpcInteractionBehaviourArray() : base(typeof(NpcInteractionBehaviour[]), ES3UserType_NpcInteractionBehaviour.Instance)
		{
			Instance = this;
		}
	}
}
#endif
