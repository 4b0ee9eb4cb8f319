/*
 * Persists a car structure module through Easy Save 3 by writing and reading only the blob from
 * its ISaveableComponent implementation. These methods write no other field.
 */
using System;
using Dalmelix.Vehicles;
using ES3Internal;
using UnityEngine;

#pragma warning disable

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute("_defaultPartsRefIds")]
	public class ES3UserType_CarStructureModule : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_CarStructureModule() : base(typeof(Dalmelix.Vehicles.CarStructureModule))
		{ 
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.CarStructureModule)obj;
			

			// If the module does not implement ISaveableComponent, or SaveMembers returns null,
			// nothing is written for it.
			if(obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var saveObj = saveable.SaveMembers();
				
				if(saveObj != null)
					writer.WriteProperty(componentDataPropertyName, saveObj);
			}
		}
		

		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.CarStructureModule)obj;
			

			if(obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var saveObj = saveable.SaveMembers();
				
				if(saveObj != null)
					await writer.WritePropertyAsync(componentDataPropertyName, saveObj);
			}
		}


		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Vehicles.CarStructureModule)obj;
			
			// Any key other than componentData is skipped, so the module's loaded state comes only
			// from LoadMembers.
			foreach(var propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case componentDataPropertyName:
						var saveObj = reader.Read<object>();
						// The value is read before the type check so the reader moves past it even
						// when it cannot be applied.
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
	
	
	public class ES3UserType_CarStructureModuleArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_CarStructureModuleArray() : base(typeof(Dalmelix.Vehicles.CarStructureModule[]), ES3UserType_CarStructureModule.Instance)
		{
			Instance = this;
		}
	}
}
