/*
 * Serializes FluidRecipeState as two integer lists, Refs and Amounts, and rebuilds it on load from
 * whichever of those keys the save holds. The array type takes the element type's static Instance
 * as its element serializer when it is constructed.
 */
using ES3Internal;
using Dalmelix.Interactables;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Scripting;

namespace ES3Types
{
	[Preserve]
	[ES3Properties("Refs", "Amounts")]
	public class ES3UserType_RecipeTrackerState : ES3ObjectType
	{
		public static ES3Type Instance;
		public ES3UserType_RecipeTrackerState() : base(typeof(FluidRecipeState))
		{
			// Registering the static Instance lets the array type below pick up this serializer as
			// its element type.
			Instance = this;
			priority = 1;
		}

		protected override void WriteObject(object obj, ES3Writer writer)
		{
			FluidRecipeState state = (FluidRecipeState)obj;

			writer.WriteProperty("Refs", state.Refs, ES3TypeMgr.GetOrCreateES3Type(typeof(List<int>), true));
			writer.WriteProperty("Amounts", state.Amounts, ES3TypeMgr.GetOrCreateES3Type(typeof(List<int>), true));
		}


		protected override async Task WriteObjectAsync(object obj, ES3Writer writer)
		{
			FluidRecipeState state = (FluidRecipeState)obj;

			writer.WriteProperty("Refs", state.Refs, ES3TypeMgr.GetOrCreateES3Type(typeof(List<int>), true));
			writer.WriteProperty("Amounts", state.Amounts, ES3TypeMgr.GetOrCreateES3Type(typeof(List<int>), true));
		}

		protected override void ReadObject<T>(ES3Reader reader, object obj)
		{
			FluidRecipeState state = (FluidRecipeState)obj;
			// Keys are matched by name, so their order in the save does not matter; an unknown key
			// is skipped so the reader moves on to the next property.
			foreach (string propertyName in reader.Properties)
			{
				switch (propertyName)
				{
					case "Refs":
						// If Refs is absent from the save, the field keeps the value it had when
						// ReadObject was called.
						state.Refs = reader.Read<List<int>>();
						break;
					case "Amounts":
						state.Amounts = reader.Read<List<int>>();
						break;
					default:
						reader.Skip();
						break;
				}
			}
		}

		protected override object ReadObject<T>(ES3Reader reader)
		{
			// When there is no existing object to fill, a fresh state is built and filled through
			// the overload above.
			var instance = new FluidRecipeState();
			ReadObject<T>(reader, instance);
			return instance;
		}
	}

	public class ES3UserType_RecipeTrackerStateArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Instance is read when this constructor runs, so it is null unless the element serializer
		/// was created first.
		/// </summary>
		public ES3UserType_RecipeTrackerStateArray() : base(typeof(FluidRecipeState[]), ES3UserType_RecipeTrackerState.Instance)
		{
			Instance = this;
		}
	}
}
