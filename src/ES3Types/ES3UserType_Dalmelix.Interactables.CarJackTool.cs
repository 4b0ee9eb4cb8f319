/*
 * Saves and loads a CarJackTool component with ES3. WriteComponent and WriteComponentAsync write
 * the private m_Progress field, then any data from the component's ISaveableComponent.SaveMembers.
 * ReadComponent walks the saved keys and puts each one back. The constructor publishes the type
 * through the static Instance, and the array type below hands that on as its element type.
 */
using UnityEngine;
using Scripts.Architecture;
using System;
using ES3Internal;
using System.Threading.Tasks;

namespace ES3Types
{
	[UnityEngine.Scripting.PreserveAttribute]
	[ES3PropertiesAttribute(new string[]{"m_Progress"})]
	public class ES3UserType_CarJackTool : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_CarJackTool() : base(typeof(Dalmelix.Interactables.CarJackTool))
		{
			Instance = this;
			priority = 1;
		}

		
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.CarJackTool)obj;
			
			
			// Reflection finds the field by this string on both sides, so it must match the
			// private field's name and the case in ReadComponent.
			writer.WritePrivateField("m_Progress", instance);
			if(obj is Simplicity.Save.ISaveableComponent) 
			{
				var foo = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
				// A null result writes no component data, so ReadComponent never meets the key and
				// LoadMembers is not called.
				if(foo == null) {return;}
				writer.WriteProperty(ES3ComponentType.componentDataPropertyName, foo);
			}
		}
		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.CarJackTool)obj;
			
			
			writer.WritePrivateField("m_Progress", instance);
			if(obj is Simplicity.Save.ISaveableComponent) 
			{
				var foo = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
				if(foo == null) {return;}
				await writer.WritePropertyAsync(ES3ComponentType.componentDataPropertyName, foo);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Interactables.CarJackTool)obj;
			foreach(var unityPropertyName in reader.Properties)
			{
				switch(unityPropertyName)
				{
					
					case "m_Progress":
						// SetPrivateField assigns the float through reflection and returns the
						// object, which is stored in instance again.
						instance = (Dalmelix.Interactables.CarJackTool)reader.SetPrivateField("m_Progress", reader.Read<System.Single>(), instance);
						break;
					case ES3ComponentType.componentDataPropertyName:
						var data = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent && data != null) 
							(obj as Simplicity.Save.ISaveableComponent).LoadMembers(data);
						break;
					default:
						// Keys with no case here are stepped over so the reader lines up with the
						// next name.
						reader.Skip();
						break;
				}
			}
		}
	}

	public class ES3UserType_CarJackToolArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_CarJackToolArray() : base(typeof(Dalmelix.Interactables.CarJackTool[]), ES3UserType_CarJackTool.Instance)
		{
			Instance = this;
		}
	}
}
