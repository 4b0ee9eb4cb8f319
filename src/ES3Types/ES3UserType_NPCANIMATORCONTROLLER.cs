/*
 * Saves and restores an NPC animator's state: four bool parameters, the InCar integer, and whether
 * layer 0 is currently in one of three named states. For an object that is inactive in the
 * hierarchy, no animator values are written, only component data. Loading does not touch the
 * animator right away. The values read are captured in a handler added to
 * GameplayManager.AfterObjectsStateLoaded, and they are applied when that event is raised.
 * Sentinel values mark what was not saved: null for the bools, -1 for InCar, and 0 or -1 for the
 * special state.
 */
using System.Threading.Tasks;
using Dalmelix.Gameplay.NPC;
using Dalmelix.Managers;
using UnityEngine;
using UnityEngine.Events;

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute(new string[]{})]
	public class ES3UserType_NpcAnimatorController : ES3ComponentType
	{
		public static ES3Type Instance;

        public ES3UserType_NpcAnimatorController() : base(typeof(Dalmelix.Gameplay.NPC.NpcAnimatorController))
        {
            Instance = this;
			priority = 1;
        }
        
        protected override void WriteComponent(object obj, ES3Writer writer)
        {
			var instance = (Dalmelix.Gameplay.NPC.NpcAnimatorController)obj;
			// Animator values are sampled only while the object is active in the hierarchy; an
			// inactive NPC saves none, so the loader later applies nothing to its animator.
			if(instance.gameObject.activeInHierarchy) {
				writer.WriteProperty("IsTalking", instance.Animator.GetBool(NpcAnimatorController.IsTalking), ES3Type_bool.Instance);
				writer.WriteProperty("IsSitting", instance.Animator.GetBool(NpcAnimatorController.IsSitting), ES3Type_bool.Instance);
				writer.WriteProperty("IsWalking", instance.Animator.GetBool(NpcAnimatorController.IsWalking), ES3Type_bool.Instance);
				writer.WriteProperty("IsGesticulating", instance.Animator.GetBool(NpcAnimatorController.IsGesticulating), ES3Type_bool.Instance);
				writer.WriteProperty("InCar", instance.Animator.GetInteger(NpcAnimatorController.InCar), ES3Type_int.Instance);

				// Only the current state of layer 0 is checked.
				AnimatorStateInfo info = instance.Animator.GetCurrentAnimatorStateInfo(0);
				// -1 means the current state is none of the three special states, and the reader
				// treats it as nothing to play.
				int specialState = -1;

				// The current state's shortNameHash is compared with each special hash in turn,
				// and the matching hash itself is saved so the reader can pass it straight to
				// Animator.Play. For example, if layer 0 is in the Dazed state, SpecialState holds
				// the Dazed hash.
				if (info.shortNameHash == NpcAnimatorController.Chilling) specialState = NpcAnimatorController.Chilling;
				else if (info.shortNameHash == NpcAnimatorController.Blackout) specialState = NpcAnimatorController.Blackout;
				else if (info.shortNameHash == NpcAnimatorController.Dazed) specialState = NpcAnimatorController.Dazed;
				writer.WriteProperty("SpecialState", specialState, ES3Type_int.Instance);
			}
			// Members supplied by the component come last, so an early return on null data skips
			// no animator values.
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent) {
				var data = saveableComponent.SaveMembers();
				if (data == null) return;
				writer.WriteProperty(componentDataPropertyName, data);
			}
        }

        protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
        {
			var instance = (Dalmelix.Gameplay.NPC.NpcAnimatorController)obj;
			if(instance.gameObject.activeInHierarchy) {
				await writer.WritePropertyAsync("IsTalking", instance.Animator.GetBool(NpcAnimatorController.IsTalking), ES3Type_bool.Instance);
				await writer.WritePropertyAsync("IsSitting", instance.Animator.GetBool(NpcAnimatorController.IsSitting), ES3Type_bool.Instance);
				await writer.WritePropertyAsync("IsWalking", instance.Animator.GetBool(NpcAnimatorController.IsWalking), ES3Type_bool.Instance);
				await writer.WritePropertyAsync("IsGesticulating", instance.Animator.GetBool(NpcAnimatorController.IsGesticulating), ES3Type_bool.Instance);
				await writer.WritePropertyAsync("InCar", instance.Animator.GetInteger(NpcAnimatorController.InCar), ES3Type_int.Instance);

				AnimatorStateInfo info = instance.Animator.GetCurrentAnimatorStateInfo(0);
				int specialState = -1;

				if (info.shortNameHash == NpcAnimatorController.Chilling) specialState = NpcAnimatorController.Chilling;
				else if (info.shortNameHash == NpcAnimatorController.Blackout) specialState = NpcAnimatorController.Blackout;
				else if (info.shortNameHash == NpcAnimatorController.Dazed) specialState = NpcAnimatorController.Dazed;
				await writer.WritePropertyAsync("SpecialState", specialState, ES3Type_int.Instance);
			}
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent) {
				var data = saveableComponent.SaveMembers();
				if (data == null) return;
				await writer.WritePropertyAsync(componentDataPropertyName, data);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
        {
			var instance = (Dalmelix.Gameplay.NPC.NpcAnimatorController)obj;
			// Nullable flags tell a saved false apart from a flag that was never written.
			bool? isTalking = null;
			bool? isSitting = null;
			bool? isWalking = null;
			bool? isGesticulating = null;
			// -1 marks InCar as unsaved, and any saved value below zero is likewise not applied.
			int inCar = -1;
			// 0 means SpecialState was absent from the file; this differs from the -1 the writer
			// stores when no special state was active.
			int specialState = 0;
			foreach(string propertyName in reader.Properties)
			{
				switch (propertyName)
				{
					case "IsTalking":
						isTalking = reader.Read<bool>(ES3Type_bool.Instance);
						break;
					case "IsSitting":
						isSitting = reader.Read<bool>(ES3Type_bool.Instance);
						break;
					case "IsWalking":
						isWalking = reader.Read<bool>(ES3Type_bool.Instance);
						break;
					case "IsGesticulating":
						isGesticulating = reader.Read<bool>(ES3Type_bool.Instance);
						break;
					case "InCar":
						inCar = reader.Read<int>(ES3Type_int.Instance);
						break;
					case "SpecialState":
						specialState = reader.Read<int>(ES3Type_int.Instance);
						break;
					case componentDataPropertyName:
						var componentData = reader.Read<object>();
						if (obj is Simplicity.Save.ISaveableComponent saveableComponent && componentData != null) saveableComponent.LoadMembers(componentData);
						break;
					default:
						reader.Skip();
						break;
				}
			}
			// Applying is deferred until the event fires, and the lambda captures the values read
			// above. Each read of this component adds one more handler to the event.
			GameplayManager.AfterObjectsStateLoaded += () => {
				// Only saved flags are set; an unsaved flag does not clear a value the animator
				// already holds.
				if(isTalking.HasValue) instance.Animator.SetBool(NpcAnimatorController.IsTalking, isTalking.Value);
				if(isSitting.HasValue) instance.Animator.SetBool(NpcAnimatorController.IsSitting, isSitting.Value);
				if(isWalking.HasValue) instance.Animator.SetBool(NpcAnimatorController.IsWalking, isWalking.Value);
				if(isGesticulating.HasValue) instance.Animator.SetBool(NpcAnimatorController.IsGesticulating, isGesticulating.Value);
				// A saved InCar of 0 or more is applied; the -1 default skips it.
				if(inCar > -1) instance.Animator.SetInteger(NpcAnimatorController.InCar, inCar);
				// A Play call happens only for a saved special hash. An NPC that was inactive at
				// save time leaves 0 here, and a saved -1 is skipped as well.
				if(specialState != 0 && specialState != -1) instance.Animator.Play(specialState);
			};
        }
    }

    public class ES3UserType_NpcAnimatorControllerArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Takes ES3UserType_NpcAnimatorController.Instance as it stands at construction, so that
		/// type must be created first.
		/// </summary>
		public ES3UserType_NpcAnimatorControllerArray() : base(typeof(Dalmelix.Gameplay.NPC.NpcAnimatorController[]), ES3UserType_NpcAnimatorController.Instance)
		{
			Instance = this;
		}
	}
}
