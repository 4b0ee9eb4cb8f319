/*
 * Saves and loads a BikeVehicleController component with ES3, storing its public CanBePossessed
 * property under the key "_canBePossessed" and then any ISaveableComponent data. ReadComponent
 * assigns the saved bool back through the property rather than a field, and passes non-null
 * component data to LoadMembers.
 */
using UnityEngine;
using Scripts.Architecture;
using System;
using ES3Internal;
using System.Threading.Tasks;

namespace ES3Types
{
	[UnityEngine.Scripting.PreserveAttribute]
	[ES3PropertiesAttribute(new string[]{"_canBePossessed"})]
	public class ES3UserType_BikeVehicleController : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_BikeVehicleController() : base(typeof(Dalmelix.Vehicles.BikeVehicleController))
		{
			Instance = this;
			priority = 1;
		}

		
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.BikeVehicleController)obj;
			
			
			// The key differs from the property name. Writer and reader both use
			// "_canBePossessed", and a save made under another key would fall to the default
			// branch and be skipped.
			writer.WriteProperty("_canBePossessed", instance.CanBePossessed);
			if(obj is Simplicity.Save.ISaveableComponent) 
			{
				var foo = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
				// Returning here ends the write with no component data; the async version does the
				// same.
				if(foo == null) {return;}
				writer.WriteProperty(ES3ComponentType.componentDataPropertyName, foo);
			}
		}
		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.BikeVehicleController)obj;
			
			
			await writer.WritePropertyAsync("_canBePossessed", instance.CanBePossessed);
			if(obj is Simplicity.Save.ISaveableComponent) 
			{
				var foo = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
				if(foo == null) {return;}
				await writer.WritePropertyAsync(ES3ComponentType.componentDataPropertyName, foo);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Vehicles.BikeVehicleController)obj;
			foreach(var unityPropertyName in reader.Properties)
			{
				switch(unityPropertyName)
				{
					
					case "_canBePossessed":
						// No ES3 type is passed, so the reader looks up the bool type itself.
						instance.CanBePossessed = reader.Read<System.Boolean>();
						break;
					case ES3ComponentType.componentDataPropertyName:
						var data = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent && data != null) 
							(obj as Simplicity.Save.ISaveableComponent).LoadMembers(data);
						break;
					default:
						// Unknown keys are skipped so the reader stays in step for the next key.
						reader.Skip();
						break;
				}
			}
		}
	}

	public class ES3UserType_BikeVehicleControllerArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_BikeVehicleControllerArray() : base(typeof(Dalmelix.Vehicles.BikeVehicleController[]), ES3UserType_BikeVehicleController.Instance)
		{
			Instance = this;
		}
	}
}
