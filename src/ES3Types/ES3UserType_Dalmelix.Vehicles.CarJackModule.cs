/*
 * Saves and loads a CarJackModule component with ES3, storing only the private m_IsJackRequired
 * field, found by name through reflection, then any ISaveableComponent data. ReadComponent writes
 * the saved bool back into that field with SetPrivateField and hands any component data to
 * LoadMembers. Keys it does not know are skipped.
 */
using UnityEngine;
using Scripts.Architecture;
using System;
using ES3Internal;
using System.Threading.Tasks;

namespace ES3Types
{
	[UnityEngine.Scripting.PreserveAttribute]
	[ES3PropertiesAttribute(new string[]{"m_IsJackRequired"})]
	public class ES3UserType_CarJackModule : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_CarJackModule() : base(typeof(Dalmelix.Vehicles.CarJackModule))
		{
			Instance = this;
			priority = 1;
		}

		
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.CarJackModule)obj;
			
			
			// The field is located by this string, so a renamed field must also be renamed here
			// and in the read case.
			writer.WritePrivateField("m_IsJackRequired", instance);
			if(obj is Simplicity.Save.ISaveableComponent) 
			{
				var foo = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
				if(foo == null) {return;}
				writer.WriteProperty(ES3ComponentType.componentDataPropertyName, foo);
			}
		}
		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.CarJackModule)obj;
			
			
			writer.WritePrivateField("m_IsJackRequired", instance);
			if(obj is Simplicity.Save.ISaveableComponent) 
			{
				var foo = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
				if(foo == null) {return;}
				await writer.WritePropertyAsync(ES3ComponentType.componentDataPropertyName, foo);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Vehicles.CarJackModule)obj;
			foreach(var unityPropertyName in reader.Properties)
			{
				switch(unityPropertyName)
				{
					
					case "m_IsJackRequired":
						// The object returned by SetPrivateField is stored back into instance; the
						// later cases use obj rather than instance.
						instance = (Dalmelix.Vehicles.CarJackModule)reader.SetPrivateField("m_IsJackRequired", reader.Read<System.Boolean>(), instance);
						break;
					case ES3ComponentType.componentDataPropertyName:
						var data = reader.Read<object>();
						// Component data is applied only when the component implements
						// ISaveableComponent and the saved value is not null.
						if(obj is Simplicity.Save.ISaveableComponent && data != null) 
							(obj as Simplicity.Save.ISaveableComponent).LoadMembers(data);
						break;
					default:
						reader.Skip();
						break;
				}
			}
		}
	}

	public class ES3UserType_CarJackModuleArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_CarJackModuleArray() : base(typeof(Dalmelix.Vehicles.CarJackModule[]), ES3UserType_CarJackModule.Instance)
		{
			Instance = this;
		}
	}
}
