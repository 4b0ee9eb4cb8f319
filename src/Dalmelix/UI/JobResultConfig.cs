/*
 * Collects the settings for the job result screen on an editable asset: localized grade texts,
 * text and grade colours, and delay, lerp, fade and audio timings.
 */
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.UI
{
	[CreateAssetMenu(menuName = "UI/Create Job Result Config")]
	public class JobResultConfig : ScriptableObject
	{
		/// <summary>
		/// Perfect, Good and Tragedy each pair a string here with a grade colour below.
		/// </summary>
		public LocalizedString PerfectString;
		public LocalizedString GoodString;
		public LocalizedString TragedyString;

		/// <summary>
		/// The default text colour and all three grade colours start white, so the grades look
		/// alike until they are set in the asset.
		/// </summary>
		public Color DefaultTextColor = Color.white;
		
		[Space]
		public Color PerfectGradeColor = Color.white;
		public Color GoodGradeColor = Color.white;
		public Color TragedyGradeColor = Color.white;
		
		[Header("Delays")]
		public float InitialApearDelay = 0.1f;
		public float GradeCanvasFadeDelay = 0.1f;
		public float MessCanvasFadeDelay = 0.1f;
		public float AfterPenaltyLerpDelay = 1.15f;
		public float AfterMessageFadeDelay = 0.7f;
		
		[Header("Lerps")]
		public float MoneyLerpTime = 0.6f;
		public float MessLerpTime = 1f;
		public float PenaltyLerpTime = 0.8f;
		
		[Header("Fades")]
		public float SalaryCanvasFadeTime = 0.3f;
		public float DrugsBonusCanvasFadeTime = 0.3f;
		public float GradeCanvasFadeTime = 0.5f;
		public float MessCanvasFadeTime = 0.5f;
		public float MessBonusCanvasFadeTime = 0.3f;
		public float MessageCanvasFadeTime = 0.3f;
		public float TotalCanvasFadeTime = 0.3f;
		public float CloseCanvasFadeTime = 0.3f;
		
		[Header("Audio")]
		public float AfterStampAudioDelay = 0.3f;
	}
}
