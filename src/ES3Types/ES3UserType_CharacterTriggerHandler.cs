/*
 * Saves and restores a character trigger handler through Easy Save 3. Its active flag is written
 * with the bool type, followed by optional ISaveableComponent data. Reading applies the flag and
 * hands the data to LoadMembers, or skips everything when no handler instance is supplied.
 */
using System;
using PolymindGames;
using ES3Internal;
using UnityEngine;

#pragma warning disable

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute("IsActive")]
	public class ES3UserType_CharacterTriggerHandler : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_CharacterTriggerHandler() : base(typeof(PolymindGames.CharacterTriggerHandler))
		{ 
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (PolymindGames.CharacterTriggerHandler)obj;
			
			// The same ES3Type_bool instance is passed when reading IsActive, so both sides use
			// one type.
			writer.WriteProperty("IsActive", instance.IsActive, ES3Type_bool.Instance);
			
			if(obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var saveObj = saveable.SaveMembers();
				
				if(saveObj != null)
					writer.WriteProperty(componentDataPropertyName, saveObj);
			}
		}
		

		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{	
			var instance = (PolymindGames.CharacterTriggerHandler)obj;
			
			writer.WriteProperty("IsActive", instance.IsActive, ES3Type_bool.Instance);
			
			if(obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var saveObj = saveable.SaveMembers();
				
				if(saveObj != null)
					await writer.WritePropertyAsync(componentDataPropertyName, saveObj);
			}
		}


		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (PolymindGames.CharacterTriggerHandler)obj;

			// With no instance there is nothing to apply values to, but each stored value is still
			// skipped so the reader ends past this component's properties.
			if(instance == null)
			{
				foreach(var propertyName in reader.Properties)
					reader.Skip();

				return;
			}
			
			foreach(var propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "IsActive":
						instance.IsActive = reader.Read<System.Boolean>(ES3Type_bool.Instance);
						break;
					case componentDataPropertyName:
						var saveObj = reader.Read<object>();
						// The blob is applied only when the handler implements ISaveableComponent
						// and the stored value is non-null.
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
	
	
	public class ES3UserType_CharacterTriggerHandlerArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_CharacterTriggerHandlerArray() : base(typeof(PolymindGames.CharacterTriggerHandler[]), ES3UserType_CharacterTriggerHandler.Instance)
		{
			Instance = this;
		}
	}
}
