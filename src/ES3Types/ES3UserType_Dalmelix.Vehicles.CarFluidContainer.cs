/*
 * Saves and loads a CarFluidContainer component with ES3. Writing stores the private
 * m_InteractionEnabled field, whether the cap is open, and, only while the container is occupied,
 * a reference ID for its Tool, then any ISaveableComponent data. ReadComponent sets the private
 * field at once but holds the cap state and tool ID in locals until the loop ends, then passes
 * both to LoadState together.
 */
using UnityEngine;
using Scripts.Architecture;
using System;
using ES3Internal;
using System.Threading.Tasks;

namespace ES3Types
{
	[UnityEngine.Scripting.PreserveAttribute]
	[ES3PropertiesAttribute(new string[]{"_isCapOpen", "m_InteractionEnabled", "Tool"})]
	public class ES3UserType_CarFluidContainer : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_CarFluidContainer() : base(typeof(Dalmelix.Vehicles.CarFluidContainer))
		{
			Instance = this;
			priority = 1;
		}

		
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.CarFluidContainer)obj;
			
			
			writer.WritePrivateField("m_InteractionEnabled", instance);
			// IsCapOpen is a method call, so the saved bool is its result at the moment of
			// writing.
			writer.WriteProperty("IsCapOpen", instance.IsCapOpen());
			if(instance.IsOccupied)
			{
			// The tool is saved as an ES3 reference ID from the current reference manager, which
			// the read side takes back as a long.
			writer.WriteProperty("Tool", ES3ReferenceMgrBase.Current.Get(instance.Tool));
			}
			if(obj is Simplicity.Save.ISaveableComponent) 
			{
				var foo = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
				if(foo == null) {return;}
				writer.WriteProperty(ES3ComponentType.componentDataPropertyName, foo);
			}
		}
		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.CarFluidContainer)obj;
			
			
			await writer.WritePrivateFieldAsync("m_InteractionEnabled", instance);
			await writer.WritePropertyAsync("IsCapOpen", instance.IsCapOpen());
			if(instance.IsOccupied)
			{
			await writer.WritePropertyAsync("Tool", ES3ReferenceMgrBase.Current.Get(instance.Tool));
			}
			if(obj is Simplicity.Save.ISaveableComponent) 
			{
				var foo = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
				if(foo == null) {return;}
				await writer.WritePropertyAsync(ES3ComponentType.componentDataPropertyName, foo);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var capOpen = false;
			// Defaults for missing keys: capOpen false, and -1 as the tool ID when the container
			// was saved unoccupied.
			var tool = -1L;
			var instance = (Dalmelix.Vehicles.CarFluidContainer)obj;
			foreach(var unityPropertyName in reader.Properties)
			{
				switch(unityPropertyName)
				{
					
					case "m_InteractionEnabled":
						instance = (Dalmelix.Vehicles.CarFluidContainer)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;
					case "IsCapOpen":
						capOpen = reader.Read<System.Boolean>();
						break;
					case "Tool":
						tool = reader.ReadLong();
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
			// Runs once after all keys, so cap state and tool arrive together whatever their order
			// in the file, and runs with the defaults when they are absent.
			instance.LoadState(capOpen, tool);
		}
	}

	public class ES3UserType_CarFluidContainerArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_CarFluidContainerArray() : base(typeof(Dalmelix.Vehicles.CarFluidContainer[]), ES3UserType_CarFluidContainer.Instance)
		{
			Instance = this;
		}
	}
}
