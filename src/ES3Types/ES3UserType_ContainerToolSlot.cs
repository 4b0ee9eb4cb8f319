/*
 * Saves and restores a container tool slot through Easy Save 3. It writes the private pull-out
 * lock, the active flag, the inserted amount and optional ISaveableComponent data. Reading stores
 * each value in a local and applies all three in one LoadState call after the loop, so the slot
 * never receives them one at a time.
 */
using System;
using Dalmelix.Interactables;
using ES3Internal;

#pragma warning disable

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute()]
	public class ES3UserType_ContainerToolSlot : ES3ComponentType
	{
		/// <summary>
		/// Key under which the ISaveableComponent blob is stored. It is declared as a constant so
		/// it can serve as a switch case label.
		/// </summary>
		protected const string componentDataPropertyName = "componentData";
		public static ES3Type Instance = null;

		public ES3UserType_ContainerToolSlot() : base(typeof(Dalmelix.Interactables.ContainerToolSlot))
		{ 
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.ContainerToolSlot)obj;
			
			writer.WritePrivateField("_lockPullOut", instance);
			// The bool and int types are passed explicitly here, and the read side passes the same
			// ones.
			writer.WriteProperty("IsActive", instance.IsActive, ES3Type_bool.Instance);
			writer.WriteProperty("InsertedAmount", instance.InsertedAmount, ES3Type_int.Instance);
			
			if(obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var saveObj = saveable.SaveMembers();
				
				if(saveObj != null)
					writer.WriteProperty(componentDataPropertyName, saveObj);
			}
		}
		

		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{				
			var instance = (Dalmelix.Interactables.ContainerToolSlot)obj;

			await writer.WritePrivateFieldAsync("_lockPullOut", instance);
			await writer.WritePropertyAsync("IsActive", instance.IsActive, ES3Type_bool.Instance);
			await writer.WritePropertyAsync("InsertedAmount", instance.InsertedAmount, ES3Type_int.Instance);
			
			if(obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var saveObj = saveable.SaveMembers();
				
				if(saveObj != null)
					await writer.WritePropertyAsync(componentDataPropertyName, saveObj);
			}
		}


		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Interactables.ContainerToolSlot)obj;

			// Defaults for keys missing from the file. With no InsertedAmount stored, for example,
			// LoadState receives 0 for the amount.
			System.Boolean isActive = false;
			System.Boolean lockPullOut = false;
			System.Int32 insertedAmount = 0;
			
			foreach(var propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "_lockPullOut":
						lockPullOut = reader.Read<System.Boolean>();
						break;
					case "IsActive":
						isActive = reader.Read<System.Boolean>(ES3Type_bool.Instance);
						break;
					case "InsertedAmount":
						insertedAmount = reader.Read<System.Int32>(ES3Type_int.Instance);
						break;
					case componentDataPropertyName:
						var saveObj = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent saveable && saveObj != null)
							saveable.LoadMembers(saveObj);
						break;
					default:
						reader.Skip();
						break;
				}
			}

			// The argument order is active, lock, amount, which differs from the write order, so
			// check it when changing either side.
			instance.LoadState(isActive, lockPullOut, insertedAmount);
		}
	}
	
	
	public class ES3UserType_ContainerToolSlotArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_ContainerToolSlotArray() : base(typeof(Dalmelix.Interactables.ContainerToolSlot[]), ES3UserType_ContainerToolSlot.Instance)
		{
			Instance = this;
		}
	}
}
