/*
 * Saves and restores a container tool through Easy Save 3. It writes the private interaction flag
 * by field name plus optional ISaveableComponent data. On load it sets that private field back
 * directly and forwards the data blob to LoadMembers.
 */
using System;
using Dalmelix.Interactables;
using ES3Internal;
using Dalmelix.Managers;

#pragma warning disable

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute("m_InteractionEnabled")]
	public class ES3UserType_ContainerTool : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_ContainerTool() : base(typeof(Dalmelix.Interactables.ContainerTool))
		{ 
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.ContainerTool)obj;
			
			// The field is written and read under the same name, so renaming the field breaks both
			// sides and prevents saves already written from loading it.
			writer.WritePrivateField("m_InteractionEnabled", instance);
			
			if(obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var saveObj = saveable.SaveMembers();
				
				if(saveObj != null)
					writer.WriteProperty(componentDataPropertyName, saveObj);
			}
		}
		

		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.ContainerTool)obj;
			
			writer.WritePrivateField("m_InteractionEnabled", instance);
			
			if(obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var saveObj = saveable.SaveMembers();
				
				if(saveObj != null)
					await writer.WritePropertyAsync(componentDataPropertyName, saveObj);
			}
		}


		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Interactables.ContainerTool)obj;
			foreach(var propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "m_InteractionEnabled":
						// SetPrivateField writes the field by name on the given object. Its return
						// value is cast back and kept in instance.
						instance = (Dalmelix.Interactables.ContainerTool)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;
					case componentDataPropertyName:
						// LoadMembers is called on obj, the object passed in, not on the local
						// instance.
						var saveObj = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent saveable && saveObj != null)
							saveable.LoadMembers(saveObj);
						break;
					default:
						reader.Skip();
						break;
				}
			}
		}
	}
	
	
	public class ES3UserType_ContainerToolArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_ContainerToolArray() : base(typeof(Dalmelix.Interactables.ContainerTool[]), ES3UserType_ContainerTool.Instance)
		{
			Instance = this;
		}
	}
}
