/*
 * Saves and loads a BicycleVehicle component with ES3 by writing its public CanBePossessed
 * property under a key of the same name, then any ISaveableComponent data. ReadComponent sets the
 * property straight from the saved bool and hands component data to LoadMembers. The static
 * Instance set in the constructor becomes the element type of the array type.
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
	public class ES3UserType_BicycleVehicle : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_BicycleVehicle() : base(typeof(Dalmelix.Vehicles.BicycleVehicle))
		{
			Instance = this;
			priority = 1;
		}

		
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.BicycleVehicle)obj;
			
			
			// The bool type is passed explicitly here and again in ReadComponent, so both sides
			// use the same ES3 type for this value.
			writer.WriteProperty("CanBePossessed", instance.CanBePossessed, ES3Type_bool.Instance);
			if(obj is Simplicity.Save.ISaveableComponent) 
			{
				var foo = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
				if(foo == null) {return;}
				writer.WriteProperty(ES3ComponentType.componentDataPropertyName, foo);
			}
		}
		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.BicycleVehicle)obj;
			
			
			writer.WriteProperty("CanBePossessed", instance.CanBePossessed, ES3Type_bool.Instance);
			if(obj is Simplicity.Save.ISaveableComponent) 
			{
				var foo = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
				if(foo == null) {return;}
				await writer.WritePropertyAsync(ES3ComponentType.componentDataPropertyName, foo);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Vehicles.BicycleVehicle)obj;
			// Keys can come in any order. Each case reads its own value, and unknown keys are
			// skipped.
			foreach(var unityPropertyName in reader.Properties)
			{
				switch(unityPropertyName)
				{
					
					case "CanBePossessed":
						instance.CanBePossessed = reader.Read<System.Boolean>(ES3Type_bool.Instance);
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

	public class ES3UserType_BicycleVehicleArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Reads ES3UserType_BicycleVehicle.Instance at construction. If the component type has not
		/// been built by then, null is passed as the element type.
		/// </summary>
		public ES3UserType_BicycleVehicleArray() : base(typeof(Dalmelix.Vehicles.BicycleVehicle[]), ES3UserType_BicycleVehicle.Instance)
		{
			Instance = this;
		}
	}
}
