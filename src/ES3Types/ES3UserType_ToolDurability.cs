/*
 * Saves and restores a plain ToolDurability object, not a component, through Easy Save. The
 * writers store the current durability, the total durability and the degradation amount.
 * ReadObject gathers all three into locals and applies them in one Setup call once every property
 * has been read. The creating overload builds a fresh ToolDurability and fills it through the
 * populating overload.
 */
using Dalmelix.Interactables;
using Sirenix.OdinInspector;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Scripting;

namespace ES3Types
{
	[UnityEngine.Scripting.PreserveAttribute]
	[ES3PropertiesAttribute(new string[] {
		"_durability",
		"_degradationAmount",
	})]
	public class ES3UserType_ToolDurability : ES3ObjectType
	{
		public static ES3Type Instance = null;

		public ES3UserType_ToolDurability() : base(typeof(Dalmelix.Interactables.ToolDurability)){ Instance = this; priority = 1; }

		protected override void WriteObject(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.ToolDurability)obj;
			// Written through public getters, so saved values are what those properties report.
			writer.WriteProperty("_durability", instance.Durability);
			writer.WriteProperty("_totalDurability", instance.TotalDurability);
			writer.WriteProperty("_degradationAmount", instance.DegradationAmount);
		}

		protected override async Task WriteObjectAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.ToolDurability)obj;
			await writer.WritePropertyAsync("_durability", instance.Durability);
			await writer.WritePropertyAsync("_totalDurability", instance.TotalDurability);
			await writer.WritePropertyAsync("_degradationAmount", instance.DegradationAmount);
		}

		protected override void ReadObject<T>(ES3Reader reader, object obj)
		{
			// Any of the three values missing from the save reaches Setup as 0.
			var durability = 0f;
			var totalDurability = 0f;
			var degradation = 0f;

            var instance = (Dalmelix.Interactables.ToolDurability)obj;
			foreach(var propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "_durability":
						durability = reader.Read<System.Single>();
						break;
					case "_degradationAmount":
						degradation = reader.Read<System.Single>();
						break;
					case "_totalDurability":
						totalDurability = reader.Read<System.Single>();
						break;
					default:
						reader.Skip();
						break;
				}
			}

			// Setup takes total, degradation and current in that order, which is not the write
			// order. Reading {_durability: 3, _totalDurability: 10, _degradationAmount: 0.5} calls
			// Setup(10, 0.5, 3).
			instance.Setup(totalDurability, degradation, durability);
		}

		// Used when Easy Save must create the object itself: it constructs a new ToolDurability
		// with its parameterless constructor, then populates it.
		protected override object ReadObject<T>(ES3Reader reader)
		{
			var instance = new Dalmelix.Interactables.ToolDurability();
			ReadObject<T>(reader, instance);
			return instance;
		}
	}

	public class ES3UserType_ToolDurabilityArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_ToolDurabilityArray() : base(typeof(Dalmelix.Interactables.ToolDurability[]), ES3UserType_ToolDurability.Instance)
		{
			Instance = this;
		}
	}
}
