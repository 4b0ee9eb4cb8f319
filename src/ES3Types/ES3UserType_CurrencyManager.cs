/*
 * Saves and restores the currency manager through Easy Save 3. The money balance is written as an
 * int, along with optional ISaveableComponent data. On load the balance goes through SetMoney
 * rather than a direct assignment.
 */
using System;
using Dalmelix.Managers;
using ES3Internal;
using UnityEngine;

#pragma warning disable

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute("Money")]
	public class ES3UserType_CurrencyManager : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_CurrencyManager() : base(typeof(Dalmelix.Managers.CurrencyManager))
		{ 
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Managers.CurrencyManager)obj;
			
			// Money is stored as a 32-bit int, and the read side uses the same ES3Type_int.
			writer.WriteProperty("Money", instance.Money, ES3Type_int.Instance);
			
			if(obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var saveObj = saveable.SaveMembers();
				
				if(saveObj != null)
					writer.WriteProperty(componentDataPropertyName, saveObj);
			}
		}
		

		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Managers.CurrencyManager)obj;
			
			writer.WriteProperty("Money", instance.Money, ES3Type_int.Instance);
			
			if(obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var saveObj = saveable.SaveMembers();
				
				if(saveObj != null)
					await writer.WritePropertyAsync(componentDataPropertyName, saveObj);
			}
		}


		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Managers.CurrencyManager)obj;
			foreach(var propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "Money":
						// Loading goes through SetMoney, so whatever that method does on a change
						// also runs when a save is restored.
						instance.SetMoney(reader.Read<System.Int32>(ES3Type_int.Instance));
						break;
					case componentDataPropertyName:
						var saveObj = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent saveable && saveObj != null)
							saveable.LoadMembers(saveObj);
						break;
					default:
						// Keys other than Money and componentData are skipped so the reader stays
						// aligned.
						reader.Skip();
						break;
				}
			}
		}
	}
	
	
	public class ES3UserType_CurrencyManagerArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Depends on ES3UserType_CurrencyManager.Instance being set first. Otherwise the element
		/// type passed to the base constructor is null.
		/// </summary>
		public ES3UserType_CurrencyManagerArray() : base(typeof(Dalmelix.Managers.CurrencyManager[]), ES3UserType_CurrencyManager.Instance)
		{
			Instance = this;
		}
	}
}
