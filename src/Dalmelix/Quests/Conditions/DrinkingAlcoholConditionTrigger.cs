/*
 * Completes the stage when the local player's intoxication is at least _drunkAmount after a drink.
 */
namespace Dalmelix.Quests.Conditions
{
	using UnityEngine;
	using Dalmelix.Player;
	using PolymindGames;

	[AddComponentMenu("Quest Conditions/Drinking Alcohol")]
	public class DrinkingAlcoholConditionTrigger : BaseQuestConditionTrigger
	{
		public override void OnTriggerEnabled()
		{
			_player = Player.LocalPlayer;
			_player.GetModule(out _drugsModule);

			_drugsModule.OnDrinking += OnDrinking;
		}

		public override void OnTriggerDisabled()
		{
			if (_drugsModule != null)
			{
				_drugsModule.OnDrinking -= OnDrinking;
			}
		}

		/// <summary>
		/// Checked only on drinking events, so intoxication already over the threshold at enable
		/// time waits for the next drink.
		/// </summary>
		private void OnDrinking()
		{
			if (_drugsModule.Intoxication >= _drunkAmount)
			{
				OnConditionMeet();
			}
		}

		[SerializeField]
		[Range(0.01f, 1f)]
		private float _drunkAmount = 0.1f;

		private Player _player;
		private IDrugsModule _drugsModule;
	}
}
