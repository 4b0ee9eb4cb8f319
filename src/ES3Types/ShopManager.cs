/*
 * Saves and restores the shop's unlocked item identifiers and bought items, along with any
 * ISaveableComponent data. Both collections are written as they are. On load each one replaces the
 * manager's collection outright instead of merging into it, and a key missing from the save leaves
 * that collection untouched.
 */
using Dalmelix.Managers;
using Simplicity.Save;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Scripting;

namespace ES3Types
{
	[Preserve]
	[ES3Properties("UnlockedItems")]
	public class ES3UserType_ShopManager : ES3ComponentType
	{
		public static ES3Type Instance;
		public ES3UserType_ShopManager() : base(typeof(ShopManager)) 
		{ 
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			ShopManager instance = (ShopManager)obj;
			// UnlockedItems is read back as a HashSet of strings and BoughtItems as
			// ShopManager.BoughtItemsDictionary, so these properties must stay compatible with
			// those types.
			writer.WriteProperty("UnlockedItems", instance.UnlockedItems);
			writer.WriteProperty("BoughtItems", instance.BoughtItems);

			// Save component data if implements ISaveableComponent
			if (obj is ISaveableComponent capturer2)
			{
				var componentData = capturer2.SaveMembers();
				if (componentData != null)
					writer.WriteProperty(componentDataPropertyName, componentData);
			}
		}

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			ShopManager instance = (ShopManager)obj;
			await writer.WritePropertyAsync("UnlockedItems", instance.UnlockedItems);
			await writer.WritePropertyAsync("BoughtItems", instance.BoughtItems);

			// Save component data if implements ISaveableComponent
			if (obj is ISaveableComponent capturer2)
			{
				var componentData = capturer2.SaveMembers();
				if (componentData != null)
					await writer.WritePropertyAsync(componentDataPropertyName, componentData);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			ShopManager instance = (ShopManager)obj;
			foreach (string propertyName in reader.Properties)
			{
				switch (propertyName)
				{
					case "UnlockedItems":
						// Replaces the set wholesale; items unlocked before loading are not kept
						// alongside the loaded ones.
						instance.UnlockedItems = reader.Read<HashSet<string>>();
						break;
					case "BoughtItems":
						// Deserialized as the nested dictionary type declared on ShopManager,
						// matching what the writers store under BoughtItems.
						instance.BoughtItems = reader.Read<ShopManager.BoughtItemsDictionary>();
						break;
					case componentDataPropertyName:
						object componentData = reader.Read<object>();
						if (obj is ISaveableComponent capturer && componentData != null)
							capturer.LoadMembers(componentData);
						break;
					default:
						reader.Skip();
						break;
				}
			}
		}
	}

	public class ES3UserType_ShopManagerArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Instance is read when this constructor runs, so the shop serializer must be created
		/// first.
		/// </summary>
		public ES3UserType_ShopManagerArray() : base(typeof(ShopManager[]), ES3UserType_ShopManager.Instance)
		{
			Instance = this;
		}
	}
}
