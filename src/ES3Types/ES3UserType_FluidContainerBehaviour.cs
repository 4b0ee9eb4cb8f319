/*
 * Easy Save 3 type handlers for six scene components: FluidContainerBehaviour, FluidContainerTool,
 * FluidCreatingStation, FluidsHoseTool, FluidsMixingStation and FuseBox. Each one is paired with
 * an array handler that reuses it for element values. Every writer saves the component's own
 * fields or properties first. Then, if the component implements ISaveableComponent and SaveMembers
 * returns non-null, it adds that data under componentDataPropertyName. Every reader walks the
 * stored properties in file order, restores the ones it recognises, hands component data to
 * LoadMembers and skips anything else.
 */
using UnityEngine;
using System;
using System.Linq;
namespace ES3Types
{
	/// <summary>
	/// Preserve keeps this handler from being removed by Unity's managed code stripping in player
	/// builds.
	/// </summary>
	[UnityEngine.Scripting.Preserve]
	[ES3Properties("m_Container")]
	public class ES3UserType_FluidContainerBehaviour : ES3ComponentType
	{
		/// <summary>
		/// The constructor sets this to the most recently built handler. The array handler below
		/// passes it as its element type, so it must be set before that handler is constructed.
		/// </summary>
		public static ES3Type Instance = null;

		public ES3UserType_FluidContainerBehaviour() : base(typeof(Dalmelix.Interactables.FluidContainerBehaviour))
		{ 
			Instance = this;
			priority = 1;
		}

        /// <summary>
        /// Writes m_Container by reflection under its field name. That name must match the case
        /// label in ReadComponent, or the value is skipped on load.
        /// </summary>
        protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.FluidContainerBehaviour)obj;
			writer.WritePrivateField("m_Container", instance);
			// Component data is optional. Nothing is written for components that don't implement
			// ISaveableComponent or whose SaveMembers returns null, so the reader never calls
			// LoadMembers for them.
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					writer.WriteProperty(componentDataPropertyName, compData);
			}

		}

		/// <summary>
		/// Async twin of WriteComponent. Any key added or renamed there must change here too, since
		/// either path may produce the save.
		/// </summary>
		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.FluidContainerBehaviour)obj;
			await writer.WritePrivateFieldAsync("m_Container", instance);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					await writer.WritePropertyAsync(componentDataPropertyName, compData);
			}

		}


		/// <summary>
		/// Visits stored properties in whatever order they were written. Each case reads or skips
		/// exactly one value, which keeps the reader positioned at the next property name.
		/// </summary>
		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Interactables.FluidContainerBehaviour)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "m_Container":
						// The FluidContainer value is set into the private field, and the returned
						// object is cast back into instance for later cases.
						instance = (Dalmelix.Interactables.FluidContainerBehaviour)reader.SetPrivateField("m_Container", reader.Read<Dalmelix.Fluids.FluidContainer>(), instance);
						break;
					case componentDataPropertyName:
						// The value is read before the interface and null checks, so it is
						// consumed even when the component doesn't implement ISaveableComponent or
						// the data is null.
						var compData = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent saveableComponent && compData != null)
							saveableComponent.LoadMembers(compData);
						break;
					default:
						// Skipping lets a save holding keys this reader doesn't know still load,
						// instead of misreading the values that follow.
						reader.Skip();
						break;
				}
			}
		}
    }

	public class ES3UserType_FluidContainerBehaviourArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Receives the element handler's static Instance, which is null unless
		/// ES3UserType_FluidContainerBehaviour has already been constructed.
		/// </summary>
		public ES3UserType_FluidContainerBehaviourArray() : base(typeof(Dalmelix.Interactables.FluidContainerBehaviour[]), ES3UserType_FluidContainerBehaviour.Instance)
		{
			Instance = this;
		}
	}

	[UnityEngine.Scripting.Preserve]
	[ES3Properties()]
	public class ES3UserType_FluidContainerTool : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_FluidContainerTool() : base(typeof(Dalmelix.Interactables.FluidContainerTool))
		{ 
			Instance = this;
			priority = 1;
		}

        protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.FluidContainerTool)obj;
			// Only m_InteractionEnabled is stored, and ReadComponent reads it back as a Boolean.
			writer.WritePrivateField("m_InteractionEnabled", instance);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					writer.WriteProperty(componentDataPropertyName, compData);
			}

		}

		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.FluidContainerTool)obj;
			await writer.WritePrivateFieldAsync("m_InteractionEnabled", instance);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					await writer.WritePropertyAsync(componentDataPropertyName, compData);
			}

		}


		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Interactables.FluidContainerTool)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "m_InteractionEnabled":
						instance = (Dalmelix.Interactables.FluidContainerTool)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;
					case componentDataPropertyName:
						var compData = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent saveableComponent && compData != null)
							saveableComponent.LoadMembers(compData);
						break;
					default:
						reader.Skip();
						break;
				}
			}
		}
    }

	public class ES3UserType_FluidContainerToolArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_FluidContainerToolArray() : base(typeof(Dalmelix.Interactables.FluidContainerTool[]), ES3UserType_FluidContainerTool.Instance)
		{
			Instance = this;
		}
	}

	[UnityEngine.Scripting.Preserve]
	[ES3Properties()]
	public class ES3UserType_FluidCreatingStation : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_FluidCreatingStation() : base(typeof(Dalmelix.Interactables.FluidCreatingStation))
		{ 
			Instance = this;
			priority = 1;
		}

        protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.FluidCreatingStation)obj;
			// IsCreating is written with the explicit bool handler, and ReadComponent reads it
			// with the same handler.
			writer.WriteProperty("IsCreating", instance.IsCreating, ES3Type_bool.Instance);
			writer.WriteProperty("CreateTimeLeft", instance.CreateTimeLeft);
			// FluidTracker may be null. In that case, or when SaveState returns null, no
			// RecipeState key is written, and the load then passes a null state to LoadState.
			var recipeState = instance.FluidTracker?.SaveState();
			if (recipeState != null)
				writer.WriteProperty("RecipeState", recipeState);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					writer.WriteProperty(componentDataPropertyName, compData);
			}
		}

		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.FluidCreatingStation)obj;
			await writer.WritePropertyAsync("IsCreating", instance.IsCreating, ES3Type_bool.Instance);
			await writer.WritePropertyAsync("CreateTimeLeft", instance.CreateTimeLeft);
			var recipeState = instance.FluidTracker?.SaveState();
			if (recipeState != null)
				await writer.WritePropertyAsync("RecipeState", recipeState);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					await writer.WritePropertyAsync(componentDataPropertyName, compData);
			}

		}


		/// <summary>
		/// Unlike the field-based handlers, this reader gathers values into locals and applies them
		/// in one LoadState call after the loop. Property order in the file doesn't matter, and
		/// missing keys arrive as false, 0 and null. For example, a save holding only IsCreating =
		/// true loads as LoadState(true, 0, null).
		/// </summary>
		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			bool isCreating = false;
			float createTimeLeft = 0;
			Dalmelix.Interactables.FluidRecipeState state = null;
			var instance = (Dalmelix.Interactables.FluidCreatingStation)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "IsCreating":
						isCreating = reader.Read<System.Boolean>(ES3Type_bool.Instance);
						break;
					case "CreateTimeLeft":
						createTimeLeft = reader.Read<System.Single>();
						break;
					case "RecipeState":
						state = reader.Read<Dalmelix.Interactables.FluidRecipeState>();
						break;
					// Component data is written last, so LoadMembers normally runs inside the loop
					// before LoadState is called below.
					case componentDataPropertyName:
						var compData = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent saveableComponent && compData != null)
							saveableComponent.LoadMembers(compData);
						break;
					default:
						reader.Skip();
						break;
				}
			}
			// Called unconditionally, so the station receives a state on load even when none of
			// its three keys were saved.
			instance.LoadState(isCreating, createTimeLeft, state);
		}
    }

	public class ES3UserType_FluidCreatingStationArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_FluidCreatingStationArray() : base(typeof(Dalmelix.Interactables.FluidCreatingStation[]), ES3UserType_FluidCreatingStation.Instance)
		{
			Instance = this;
		}
	}

	[UnityEngine.Scripting.Preserve]
	[ES3Properties("m_InteractionEnabled")]
	public class ES3UserType_FluidsHoseTool : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_FluidsHoseTool() : base(typeof(Dalmelix.Interactables.FluidsHoseTool))
		{ 
			Instance = this;
			priority = 1;
		}

        protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.FluidsHoseTool)obj;
			// Like FluidContainerTool, only the interaction flag and optional component data are
			// stored for the hose tool.
			writer.WritePrivateField("m_InteractionEnabled", instance);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					writer.WriteProperty(componentDataPropertyName, compData);
			}

		}

		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.FluidsHoseTool)obj;
			await writer.WritePrivateFieldAsync("m_InteractionEnabled", instance);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					await writer.WritePropertyAsync(componentDataPropertyName, compData);
			}

		}


		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Interactables.FluidsHoseTool)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "m_InteractionEnabled":
						instance = (Dalmelix.Interactables.FluidsHoseTool)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;
					case componentDataPropertyName:
						var compData = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent saveableComponent && compData != null)
							saveableComponent.LoadMembers(compData);
						break;
					default:
						reader.Skip();
						break;
				}
			}
		}
    }

	public class ES3UserType_FluidsHoseToolArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_FluidsHoseToolArray() : base(typeof(Dalmelix.Interactables.FluidsHoseTool[]), ES3UserType_FluidsHoseTool.Instance)
		{
			Instance = this;
		}
	}

	[UnityEngine.Scripting.Preserve]
	[ES3Properties("m_Interactable")]
	public class ES3UserType_FluidsMixingStation : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_FluidsMixingStation() : base(typeof(Dalmelix.Stations.FluidsMixingStation))
		{ 
			Instance = this;
			priority = 1;
		}

        protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Stations.FluidsMixingStation)obj;
			writer.WritePrivateField("m_Interactable", instance);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					writer.WriteProperty(componentDataPropertyName, compData);
			}

		}

		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Stations.FluidsMixingStation)obj;
			await writer.WritePrivateFieldAsync("m_Interactable", instance);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					await writer.WritePropertyAsync(componentDataPropertyName, compData);
			}

		}


		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Stations.FluidsMixingStation)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "m_Interactable":
						instance = (Dalmelix.Stations.FluidsMixingStation)reader.SetPrivateField("m_Interactable", reader.Read<System.Boolean>(), instance);
						break;
					case componentDataPropertyName:
						var compData = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent saveableComponent && compData != null)
							saveableComponent.LoadMembers(compData);
						break;
					default:
						reader.Skip();
						break;
				}
			}
		}
    }

	public class ES3UserType_FluidsMixingStationArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_FluidsMixingStationArray() : base(typeof(Dalmelix.Stations.FluidsMixingStation[]), ES3UserType_FluidsMixingStation.Instance)
		{
			Instance = this;
		}
	}

	[UnityEngine.Scripting.Preserve]
	[ES3Properties()]
	public class ES3UserType_FuseBox : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_FuseBox() : base(typeof(Dalmelix.Interactables.FuseBox))
		{ 
			Instance = this;
			priority = 1;
		}

        protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.FuseBox)obj;
			// Door values come through instance.Doors, which must be non-null when saving. The
			// DoorsIntractable spelling is matched by the reader's case label, so renaming either
			// one means changing both.
			writer.WriteProperty("IsCompleted", instance.IsCompleted);
			writer.WriteProperty("DoorsIntractable", instance.Doors.InteractionEnabled);
			writer.WriteProperty("DoorsOpen", instance.Doors.IsActive);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					writer.WriteProperty(componentDataPropertyName, compData);
			}

		}

		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.FuseBox)obj;
			// All three values are captured before the first await, so they describe the fuse box
			// at one moment even if its state changes while the writes are pending.
			System.Boolean isCompletedGen = instance.IsCompleted;
			System.Boolean doorsIntractableGen = instance.Doors.InteractionEnabled;
			System.Boolean doorsOpenGen = instance.Doors.IsActive;
			
			await writer.WritePropertyAsync("IsCompleted", isCompletedGen);
			await writer.WritePropertyAsync("DoorsIntractable", doorsIntractableGen);
			await writer.WritePropertyAsync("DoorsOpen", doorsOpenGen);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					await writer.WritePropertyAsync(componentDataPropertyName, compData);
			}

		}


		/// <summary>
		/// As with the creating station, flags collect in locals for one LoadState call. Any flag
		/// missing from the save loads as false, so an empty save gives LoadState(false, false,
		/// false).
		/// </summary>
		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			bool isCompleted = false;
			bool interactionEnabled = false; 
			bool isOpen = false;

			var instance = (Dalmelix.Interactables.FuseBox)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "IsCompleted":
						isCompleted = reader.Read<System.Boolean>();
						break;
					case "DoorsIntractable":
						interactionEnabled = reader.Read<System.Boolean>();
						break;
					case "DoorsOpen":
						isOpen = reader.Read<System.Boolean>();
						break;
					case componentDataPropertyName:
						var compData = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent saveableComponent && compData != null)
							saveableComponent.LoadMembers(compData);
						break;
					default:
						reader.Skip();
						break;
				}
			}
			instance.LoadState(isCompleted, interactionEnabled, isOpen);
		}
    }

	public class ES3UserType_FuseBoxArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Depends on ES3UserType_FuseBox.Instance having been set first, like the other array
		/// handlers.
		/// </summary>
		public ES3UserType_FuseBoxArray() : base(typeof(Dalmelix.Interactables.FuseBox[]), ES3UserType_FuseBox.Instance)
		{
			Instance = this;
		}
	}

}
