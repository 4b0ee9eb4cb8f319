/*
 * Wraps MessageDisplayerUI, turning a MessageType into a fixed palette color or passing a caller's
 * color straight through.
 */
using PolymindGames.UISystem;
using UnityEngine;

namespace Dalmelix
{
	public static class MessagesDisplayer
	{
		/// <summary>
		/// RGB components are on a 0–1 scale; the three-argument Color constructor sets alpha to 1.
		/// </summary>
		private static readonly Color normalColor = new(.953f, .886f, .863f);
		private static readonly Color correctColor = new(.573f, .902f, .855f);
		private static readonly Color warningColor = new(.973f, .616f, .251f);
		private static readonly Color errorColor = new(.914f, .329f, .427f);

		public static void PushMessage(string message, MessageType type = MessageType.Normal)
		{
			MessageDisplayerUI.PushMessage(message, GetColor(type));
		}

		public static void PushMessage(string message, Sprite sprite, MessageType type = MessageType.Normal)
		{
			MessageDisplayerUI.PushMessage(message, sprite, GetColor(type));
		}

		public static void PushMessage(string message, Color color)
		{
			MessageDisplayerUI.PushMessage(message, color);
		}

		private static Color GetColor(MessageType type)
		{
			// Any MessageType without its own case falls back to the normal color.
			return type switch
			{
				MessageType.Normal => normalColor,
				MessageType.Correct => correctColor,
				MessageType.Warning => warningColor,
				MessageType.Error => errorColor,
				_ => normalColor,
			};
		}
	}
}
