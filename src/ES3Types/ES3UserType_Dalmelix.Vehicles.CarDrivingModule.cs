/*
 * Saves and loads a CarDrivingModule component with ES3. The write methods store the
 * CanBePossessed property through reflection, reading it even when it is not public, then any
 * ISaveableComponent data. ReadComponent does not set the property back directly but passes the
 * saved bool to SetPossessionAvailability.
 */
using UnityEngine;
using Scripts.Architecture;
using System;
using ES3Internal;
using System.Threading.Tasks;

namespace ES3Types
{
	[UnityEngine.Scripting.PreserveAttribute]
	[ES3PropertiesAttribute(new string[]{"CanBePossessed"})]
	public class ES3UserType_CarDrivingModule : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_CarDrivingModule() : base(typeof(Dalmelix.Vehicles.CarDrivingModule))
		{
			Instance = this;
			priority = 1;
		}

		
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.CarDrivingModule)obj;
			
			
			// WritePrivateProperty finds the property by this name on the given object, so the
			// string must match the property's name as well as the case in ReadComponent.
			writer.WritePrivateProperty("CanBePossessed", instance);
			if(obj is Simplicity.Save.ISaveableComponent) 
			{
				var foo = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
				if(foo == null) {return;}
				writer.WriteProperty(ES3ComponentType.componentDataPropertyName, foo);
			}
		}
		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.CarDrivingModule)obj;
			
			
			writer.WritePrivateProperty("CanBePossessed", instance);
			if(obj is Simplicity.Save.ISaveableComponent) 
			{
				var foo = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
				if(foo == null) {return;}
				await writer.WritePropertyAsync(ES3ComponentType.componentDataPropertyName, foo);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Vehicles.CarDrivingModule)obj;
			foreach(var unityPropertyName in reader.Properties)
			{
				switch(unityPropertyName)
				{
					
					case "CanBePossessed":
						// The restored value goes through SetPossessionAvailability, so that
						// method's handling runs on load instead of a plain member write.
						instance.SetPossessionAvailability(reader.ReadBool());
						break;
					case ES3ComponentType.componentDataPropertyName:
						var data = reader.Read<object>();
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

	public class ES3UserType_CarDrivingModuleArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Takes ES3UserType_CarDrivingModule.Instance as it stands when this constructor runs.
		/// </summary>
		public ES3UserType_CarDrivingModuleArray() : base(typeof(Dalmelix.Vehicles.CarDrivingModule[]), ES3UserType_CarDrivingModule.Instance)
		{
			Instance = this;
		}
	}
}
