using UnityEngine;

namespace TriForge
{
	/// <summary>
	/// PACKAGE Control for snow.
	/// </summary>
	[ExecuteInEditMode]
	[DisallowMultipleComponent]
	public class TFW_SnowController : MonoBehaviour
	{
		/// <summary>
		/// Adjusts the amount of snow, add this component to enable shader snow effect
		/// </summary>
		[Range(0.0f, 1.0f)]
		public float SnowAmount = 1.0f;

		/// <summary>
		/// PACKAGE Prefab with the falling snow.
		/// </summary>
		private MeshRenderer snowflake;

		/// <summary>
		/// Assigns the local variable to the snow child, enables/disables falling snow outside play mode.
		/// </summary>
		private void Awake()
		{
			// Expects a MeshRenderer on this object or a child; the object's own renderer is
			// checked first.
			snowflake = gameObject.GetComponentInChildren<MeshRenderer>();

			// Falling snow shows only in edit mode, which ExecuteInEditMode allows; in play mode
			// it is hidden.
			if (Application.isPlaying == true)
			{
				snowflake.enabled = false;
			}
			else
			{
				snowflake.enabled = true;
			}
		}

		/// <summary>
		/// Sends the snow amount to the shader globally.
		/// </summary>
		private void Update()
		{
			// Sent every frame, so SnowAmount edits apply at once, editor included; the shader
			// reads this exact global name.
			Shader.SetGlobalFloat("TFW_SnowAmount", SnowAmount);
		}
	}
}
