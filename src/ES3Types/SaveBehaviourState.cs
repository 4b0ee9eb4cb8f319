/*
 * Saves and restores the single boolean State of a SaveBehaviourState component, along with any
 * extra data it provides through ISaveableComponent. State is written and read with the explicit
 * bool serializer and assigned directly during the read. No apply step runs afterwards.
 */
using Simplicity.Save;
using Simplicity.SaveSystem;
using System.Threading.Tasks;
using UnityEngine.Scripting;

namespace ES3Types
{
	[Preserve]
	[ES3Properties("State")]
	public class ES3UserType_SaveBehaviourState : ES3ComponentType
	{
		public static ES3Type Instance;
		public ES3UserType_SaveBehaviourState()
			: base(typeof(SaveBehaviourState))
		{
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			SaveBehaviourState instance = (SaveBehaviourState)obj;
			// The same bool serializer is used when reading, which keeps the stored form
			// consistent.
			writer.WriteProperty("State", instance.State, ES3Type_bool.Instance);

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
			SaveBehaviourState instance = (SaveBehaviourState)obj;
			// Writes the same keys as the synchronous writer, each awaited in turn.
			await writer.WritePropertyAsync("State", instance.State, ES3Type_bool.Instance);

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
			SaveBehaviourState instance = (SaveBehaviourState)obj;

			// A save without a State key leaves the component's current value unchanged.
			foreach (string propertyName in reader.Properties)
			{
				switch (propertyName)
				{
					case "State":
						instance.State = reader.Read<bool>(ES3Type_bool.Instance);
						break;
					case componentDataPropertyName:
						// Read before the type check, so the reader moves past the payload whether
						// or not it is used.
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

	public class ES3UserType_SaveBehaviourStateArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Instance is read when this constructor runs, so it is null unless the component
		/// serializer was created first.
		/// </summary>
		public ES3UserType_SaveBehaviourStateArray() : base(typeof(SaveBehaviourState[]), ES3UserType_SaveBehaviourState.Instance)
		{
			Instance = this;
		}
	}
}
