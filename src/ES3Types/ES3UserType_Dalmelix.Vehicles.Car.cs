/*
 * Saves and loads a Car component with ES3. The write methods store its Interactions value and the
 * transform's world position and rotation, then any ISaveableComponent data. ReadComponent
 * restores each key as it comes, applying position and rotation to the transform and, when one
 * exists, to the Rigidbody on the same object.
 */
using UnityEngine;
using Scripts.Architecture;
using System;
using ES3Internal;
using System.Threading.Tasks;

namespace ES3Types
{
	[UnityEngine.Scripting.PreserveAttribute]
	[ES3PropertiesAttribute(new string[]{})]
	public class ES3UserType_Car : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_Car() : base(typeof(Dalmelix.Vehicles.Car))
		{
			Instance = this;
			priority = 1;
		}

		
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.Car)obj;
			
			
			writer.WriteProperty("InteractionsState", instance.Interactions);
			// World-space values, so loading puts the car back at the same place whatever its
			// parent is.
			writer.WriteProperty("position", instance.transform.position);
			writer.WriteProperty("rotation", instance.transform.rotation);
			if(obj is Simplicity.Save.ISaveableComponent) 
			{
				var foo = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
				if(foo == null) {return;}
				writer.WriteProperty(ES3ComponentType.componentDataPropertyName, foo);
			}
		}
		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.Car)obj;
			
			
			await writer.WritePropertyAsync("InteractionsState", instance.Interactions);
			await writer.WritePropertyAsync("position", instance.transform.position);
			await writer.WritePropertyAsync("rotation", instance.transform.rotation);
			if(obj is Simplicity.Save.ISaveableComponent) 
			{
				var foo = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
				if(foo == null) {return;}
				await writer.WritePropertyAsync(ES3ComponentType.componentDataPropertyName, foo);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Vehicles.Car)obj;
			// Looked up once before the loop. Unity's bool check on it below is false when the
			// object has no Rigidbody.
			var rb = instance.GetComponent<Rigidbody>();
			foreach(var unityPropertyName in reader.Properties)
			{
				switch(unityPropertyName)
				{
					
					// The key name differs from the member it comes from, so WriteComponent and
					// this case must keep the same string.
					case "InteractionsState":
						instance.AddInteractions(Dalmelix.Vehicles.CarInteractions.Non);
						instance.AddInteractions(reader.Read<Dalmelix.Vehicles.CarInteractions>());
						break;
					case "position":
						var position = reader.Read<UnityEngine.Vector3>();
						instance.transform.position = position;
						// The body is moved along with the transform so the two agree at once
						// instead of waiting for the next physics step.
						if(rb)
							rb.position = position;
						break;
					case "rotation":
						var rotation = reader.Read<UnityEngine.Quaternion>();
						instance.transform.rotation = rotation;
						// As with position, the body's rotation is kept equal to the transform's.
						if(rb)
							rb.rotation = rotation;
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

	public class ES3UserType_CarArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_CarArray() : base(typeof(Dalmelix.Vehicles.Car[]), ES3UserType_Car.Instance)
		{
			Instance = this;
		}
	}
}
