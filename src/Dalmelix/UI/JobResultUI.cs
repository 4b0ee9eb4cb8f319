/*
 * Plays the end-of-job results screen for one JobResult. The static Show hands the result to the
 * attached instance, and OnShow opens the panel, pushes input, UI, escape and cursor state, and
 * starts AppearEnumerator. OnHide pops that same state. AppearEnumerator resets every section,
 * then fades them in one after another, counting the salary, drugs bonus and mess bonus up from
 * zero with DOTween and swinging the penalty indicator before it settles. Skip input or escape
 * during the sequence calls SkipAnimation, which stops the coroutine, kills the tweens and writes
 * the final values directly, so both paths must end in the same visible state.
 */
using DG.Tweening;
using Dalmelix.Jobs;
using MELRALIX.Audio;
using MELRALIX.UI;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Dalmelix.UI
{
	public class JobResultUI : BasePanelUI
	{
		[UnityEngine.SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("m_InputContext")]
		private InputContextGroup _inputContext;

		[UnityEngine.SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("m_UIContext")]
		private UIContextGroup _UIContext;

		[Header("Canvas Groups")]
		[UnityEngine.SerializeField]
		private CanvasGroup _gradeCanvasGroup;

		[UnityEngine.SerializeField]
		private CanvasGroup _salaryCanvasGroup;

		[UnityEngine.SerializeField]
		private CanvasGroup _drugsBonusCanvasGroup;

		[UnityEngine.SerializeField]
		private CanvasGroup _messCanvasGroup;

		[UnityEngine.SerializeField]
		private CanvasGroup _messBonusCanvasGroup;

		[UnityEngine.SerializeField]
		private CanvasGroup _messageCanvasGroup;

		[UnityEngine.SerializeField]
		private CanvasGroup _totalCanvasGroup;

		[UnityEngine.SerializeField]
		private CanvasGroup _closeCanvasGroup;

		[Space]
		[Header("Texts")]
		[UnityEngine.SerializeField]
		private TMP_Text _baseSalary;

		[UnityEngine.SerializeField]
		private TMP_Text _drugsBonus;

		[UnityEngine.SerializeField]
		private TMP_Text _messBonus;

		[UnityEngine.SerializeField]
		private TMP_Text _messPenalty;

		[UnityEngine.SerializeField]
		private TMP_Text _grade;

		[UnityEngine.SerializeField]
		private TMP_Text _totalSalary;

		[UnityEngine.SerializeField]
		private TMP_Text[] _gradeColorableTexts;

		[Space]
		[Header("Game Objects")]
		[UnityEngine.SerializeField]
		private GameObject _clientMessage;

		[UnityEngine.SerializeField]
		private GameObject _penaltyMessMessage;

		[Header("Graphics")]
		[Space]
		[UnityEngine.SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("m_GradeGraphics")]
		private Graphic[] _gradeGraphics;

		[UnityEngine.SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("m_MessImages")]
		private Image[] _messImages;

		[UnityEngine.SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("m_MessHighlight")]
		private Image _messHighlight;

		[UnityEngine.SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("m_PenaltyIndicator")]
		private RectTransform _penaltyIndicator;

		[UnityEngine.SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("m_MessIndicator")]
		private RectTransform _messIndicator;

		[Space]
		[UnityEngine.SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("m_MoneyFormat")]
		private LocalizedString _moneyFormat;

		[Space]
		[UnityEngine.SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("m_Panel")]
		private PanelUI _panel;

		[Space]
		[UnityEngine.SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("m_Config")]
		private JobResultConfig _config;
	
		[Header("Buttons")]
		[UnityEngine.SerializeField] 
		private ExtendedButton _closeButton;
		
		[Space]
		[Header("Appear Sequence")]
		[UnityEngine.SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("m_GradeTransform")]
		private RectTransform _gradeTransform;

		[Header("Audio")]
		[UnityEngine.SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("m_AppearAudio")]
		private AudioReference _appearAudio;

		[Header("Skip")]
		[UnityEngine.SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("m_SkipInput")]
		private UnityEngine.InputSystem.InputActionReference _skipInput;

		/// <summary>
		/// Set by OnAttachment. The static Show, IsVisible and the static events all go through it,
		/// and they do nothing or return false when no instance is attached.
		/// </summary>
		private static JobResultUI s_Instance;
		
		/// <summary>
		/// Result being displayed. Only Setup writes it, and both AppearEnumerator and
		/// SkipAnimation read it, so it must be set before the panel shows.
		/// </summary>
		private JobResult m_Result;
		/// <summary>
		/// Consumed when the sequence starts and again when it is skipped. OnCloseCallback ignores
		/// presses until it reports ready, so presses within that window after either event are
		/// dropped.
		/// </summary>
		private readonly Cooldown _interactionCooldown = new Cooldown(0.25f);

		public static bool IsVisible => s_Instance != null && s_Instance._panel.IsVisible;

		/// <summary>
		/// True from the start of AppearEnumerator until its last step or until SkipAnimation runs.
		/// OnCloseCallback skips only while it is true.
		/// </summary>
		public bool IsAnimating { get; private set; }

		/// <summary>
		/// Forwards to the instance's private event. A handler added while no instance is attached
		/// is dropped, and handlers stay on the old instance when a different one attaches.
		/// </summary>
		public static event UnityAction Opened
		{
			add
			{
				if (s_Instance != null)
				{
					s_Instance.m_Opened += value;
				}
			}
			remove
			{
				if (s_Instance != null)
				{
					s_Instance.m_Opened -= value;
				}
			}
		}

		public static event UnityAction Closed
		{
			add
			{
				if (s_Instance != null)
				{
					s_Instance.m_Closed += value;
				}
			}
			remove
			{
				if (s_Instance != null)
				{
					s_Instance.m_Closed -= value;
				}
			}
		}

		private event UnityAction m_Opened;

		private event UnityAction m_Closed;

		/// <summary>
		/// Does nothing when no panel is attached. Otherwise it stores the result and requests the
		/// panel to show.
		/// </summary>
		public static void Show(JobResult config)
		{
			if (s_Instance == null)
			{
				return;
			}

			s_Instance.Setup(config);
		}

		public void Hide()
		{
			OnHide();
		}

		/// <summary>
		/// The most recently attached panel becomes the global instance.
		/// </summary>
		protected override void OnAttachment()
		{
			s_Instance = this;
		}

		protected override void OnDetachment()
		{
			// Clears the global only if it still points here, so detaching an older panel leaves a
			// newer one in place.
			if (s_Instance == this)
				s_Instance = null;
		}

		private void Setup(JobResult jobResult)
		{
			m_Result = jobResult;
			// Drops any pending Invoke calls on this component before showing again.
			CancelInvoke();

			RequestShow();
		}

		/// <summary>
		/// StartCoroutine runs AppearEnumerator up to its first yield at once, so every section is
		/// already reset to hidden by the time Opened handlers run. The context menu entry alone
		/// does not set m_Result.
		/// </summary>
		[ContextMenu("Show")]
		protected override void OnShow()
		{
			base.OnShow();

			_panel.Show();

			CursorLocker.AddCursorUnlocker(this);
			InputManager.PushContext(_inputContext);
			PlayerUIManager.PushContext(_UIContext);
			InputManager.PushEscapeCallback(EscapePressed);
			BlurUI.EnableBlur();

			StartCoroutine(AppearEnumerator());

			// Registered after the coroutine starts and unregistered in OnHide.
			InputHelper.RegisterPerformed(_skipInput, OnSkipPressed);

			m_Opened?.Invoke();
		}

		private IEnumerator AppearEnumerator()
		{
			IsAnimating = true;
			_interactionCooldown.Consume();
			// The close button stays disabled until the end of the sequence or a skip.
			_closeButton.interactable = false;
			
			_gradeCanvasGroup.alpha = 0f;
			_salaryCanvasGroup.alpha = 0f;
			_drugsBonusCanvasGroup.alpha = 0f;
			_messCanvasGroup.alpha = 0f;
			_messBonusCanvasGroup.alpha = 0f;
			_messageCanvasGroup.alpha = 0f;
			_totalCanvasGroup.alpha = 0f;
			_closeCanvasGroup.alpha = 0f;
			
			// Grade-coloured texts start neutral and take the penalty grade's colour near the end.
			foreach (var text in _gradeColorableTexts)
			{
				text.color = _config.DefaultTextColor;
			}

			// Turning the object off and on again reruns OnDisable and OnEnable on its components.
			_penaltyIndicator.gameObject.SetActive(false);
			_penaltyIndicator.gameObject.SetActive(true);

			// The grade starts at three times its size and shrinks to 1 as it fades in, right
			// after the stamp audio.
			_gradeTransform.localScale = Vector3.one * 3.0f;

			_baseSalary.text = _moneyFormat.GetLocalizedString(0);
			_drugsBonus.text = _moneyFormat.GetLocalizedString(0);
			_messBonus.text = _moneyFormat.GetLocalizedString(0);

			_messIndicator.SetNormalizedAnchorPosition(0f);
			_penaltyIndicator.SetNormalizedAnchorPosition(0f);

			foreach (var messImage in _messImages)
			{
				messImage.sprite = m_Result.Job.Mess.View;
			}

			_messHighlight.fillAmount = 0f;

			// The grade colour and label are applied now, while the grade group is invisible, so
			// the later fade shows them already set.
			var gradeColor = GetGradeColor(m_Result.Grade);
			var gradeLabel = GetGradeLabel(m_Result.Grade);

			foreach (var gradeGraphic in _gradeGraphics)
			{
				gradeGraphic.color = gradeColor;
			}

			_grade.text = gradeLabel;

			// A fixed 0.2 s wait comes before the configurable InitialApearDelay.
			yield return new WaitForSeconds(0.2f);
			yield return new WaitForSeconds(_config.InitialApearDelay);

			_salaryCanvasGroup.DOFade(1.0f, _config.SalaryCanvasFadeTime);
			yield return new WaitForSeconds(_config.SalaryCanvasFadeTime);
			// Base salary counts up to TotalMoney, and the nested coroutine returns after
			// MoneyLerpTime.
			yield return StartCoroutine(LerpMoney(_baseSalary, m_Result.TotalMoney, _config.MoneyLerpTime));

			_drugsBonusCanvasGroup.DOFade(1.0f, _config.DrugsBonusCanvasFadeTime);
			yield return new WaitForSeconds(_config.DrugsBonusCanvasFadeTime);

			// With no drugs bonus the row still fades in but keeps the formatted zero set earlier.
			if (m_Result.DrugsBonus > 0f)
			{
				yield return StartCoroutine(LerpMoney(_drugsBonus, m_Result.DrugsBonus, _config.MoneyLerpTime));
			}

			_messCanvasGroup.DOFade(1.0f, _config.MessCanvasFadeTime);
			_messBonusCanvasGroup.DOFade(1.0f, _config.MessCanvasFadeTime);
			yield return new WaitForSeconds(_config.MessCanvasFadeTime);
			yield return new WaitForSeconds(_config.MessCanvasFadeDelay);

			// Progress tweens from 0 to 1, and each update scales the highlight fill, the
			// indicator and the mess bonus text by it, rounding the bonus up. Example:
			// TotalMessBonus 25 at progress 0.5 shows CeilToInt(12.5) = 13.
			var messNormalizedPosition = m_Result.Job.Mess.CalculateNormalizedMessPosition(m_Result.Mess);
			var messPositionProgress = 0.0f;

			DOTween.To(() => messPositionProgress, (value) =>
			{
				messPositionProgress = value;
			}, 1.0f, _config.MessLerpTime).SetEase(Ease.OutBack).SetTarget(this).OnUpdate(() =>
			{
				var normalizedPosition = Mathf.Lerp(0.0f, messNormalizedPosition, messPositionProgress);

				_messHighlight.fillAmount = normalizedPosition;
				_messIndicator.SetNormalizedAnchorPosition(normalizedPosition);

				_messBonus.text = _moneyFormat.GetLocalizedString(Mathf.CeilToInt(Mathf.Lerp(0.0f, m_Result.TotalMessBonus, messPositionProgress)));
			}).SetEase(Ease.OutSine);
			yield return new WaitForSeconds(_config.MessLerpTime);

			_appearAudio.Play();
			yield return new WaitForSeconds(_config.AfterStampAudioDelay);
			_gradeCanvasGroup.DOFade(1.0f, _config.GradeCanvasFadeTime).SetEase(Ease.OutQuad);
			_gradeTransform.DOScale(1.0f, _config.GradeCanvasFadeTime).SetEase(Ease.InQuint);
			yield return new WaitForSeconds(_config.GradeCanvasFadeTime);

			yield return new WaitForSeconds(_config.GradeCanvasFadeDelay);

			// PingPong folds the tweened value into 0..1, so running to 4 plus
			// NormalizedRangeAmount swings the indicator over the mess span twice and stops at
			// NormalizedRangeAmount. Example: 0.25 gives a range of 4.25, and PingPong(4.25, 1) =
			// 0.25. The indicator then rests at a quarter of messNormPosition, the spot
			// SkipAnimation sets directly.
			var range = 4.0f + m_Result.Penalty.NormalizedRangeAmount;
			var messNormPosition = m_Result.Job.Mess.CalculateNormalizedMessPosition(m_Result.Mess);
			var penaltyNormalizedPosition = 0.0f;

			DOTween.To(() => penaltyNormalizedPosition, (value) =>
			{
				penaltyNormalizedPosition = value;
			}, range, _config.PenaltyLerpTime).SetTarget(this).OnUpdate(() =>
			{
				_penaltyIndicator.SetNormalizedAnchorPosition(Mathf.Lerp(0.0f, messNormPosition, Mathf.PingPong(penaltyNormalizedPosition, 1.0f)));
			}).SetEase(Ease.OutSine);

			yield return new WaitForSeconds(_config.PenaltyLerpTime);

			yield return new WaitForSeconds(_config.AfterPenaltyLerpDelay);

			// Text colour follows the grade computed from the penalty's mess value, not the
			// m_Result.Grade used for the stamp.
			var penaltyGrade = m_Result.Job.Mess.CalculateGrade(m_Result.Penalty.Mess);
			var penaltyColor = GetGradeColor(penaltyGrade);

			// Exactly one of the client message and the penalty message is shown.
			_clientMessage.SetActive(!m_Result.Penalty.Has);
			_penaltyMessMessage.SetActive(m_Result.Penalty.Has);

			if (m_Result.Penalty.Has)
			{
				_messPenalty.text = _moneyFormat.GetLocalizedString(m_Result.Penalty.Money);
			}

			foreach (var text in _gradeColorableTexts)
			{
				text.color = penaltyColor;
			}

			_messageCanvasGroup.DOFade(1.0f, _config.MessageCanvasFadeTime);
			yield return new WaitForSeconds(_config.MessageCanvasFadeTime);

			yield return new WaitForSeconds(_config.AfterMessageFadeDelay);

			// The total adds EarnedMoney, EarnedMessBonus and DrugsBonus. It does not use the
			// TotalMoney and TotalMessBonus counted up above.
			_totalSalary.text = _moneyFormat.GetLocalizedString(m_Result.EarnedMoney + m_Result.EarnedMessBonus + m_Result.DrugsBonus);
			_totalCanvasGroup.DOFade(1.0f, _config.TotalCanvasFadeTime);

			yield return new WaitForSeconds(_config.TotalCanvasFadeTime);
			
			_closeCanvasGroup.DOFade(1.0f, _config.CloseCanvasFadeTime);
			// The close button becomes usable only here or in SkipAnimation.
			_closeButton.interactable = true;

			IsAnimating = false;
		}
		/// <summary>
		/// Counts the text up from 0 to target with an integer tween. The tween length comes from
		/// _config.MoneyLerpTime while the wait uses duration, and both call sites pass
		/// MoneyLerpTime.
		/// </summary>
		private IEnumerator LerpMoney(TMP_Text text, int target, float duration)
		{
			var money = 0;

			DOTween.To(() => money, (value) =>
			{
				money = value;
			}, target, _config.MoneyLerpTime).SetTarget(this).OnUpdate(() =>
			{
				text.text = _moneyFormat.GetLocalizedString(money);
			}).SetEase(Ease.OutQuad);

			yield return new WaitForSeconds(duration);
		}

		[ContextMenu("Hide")]
		protected override void OnHide()
		{
			base.OnHide();

			_panel.Show(false);

			CursorLocker.RemoveCursorUnlocker(this);
			InputManager.PopEscapeCallback(SkipAnimation);
			InputManager.PopEscapeCallback(EscapePressed);
			InputManager.PopContext(_inputContext);
			PlayerUIManager.PopContext(_UIContext);
			BlurUI.DisableBlur();

			InputHelper.UnregisterPerfomed(_skipInput, OnSkipPressed);

			m_Closed?.Invoke();
		}

		private Color GetGradeColor(CompleteGrade grade)
		{
			// Grades other than Perfect, Good and Tragedy get white here and an empty label below.
			Color color = grade switch
			{
				CompleteGrade.Perfect => _config.PerfectGradeColor, 
				CompleteGrade.Good => _config.GoodGradeColor, 
				CompleteGrade.Tragedy => _config.TragedyGradeColor, 
				_ => Color.white,
			};
			return color;
		}

		private string GetGradeLabel(CompleteGrade grade)
		{
			return grade switch
			{
				CompleteGrade.Perfect => _config.PerfectString.GetLocalizedString(), 
				CompleteGrade.Good => _config.GoodString.GetLocalizedString(), 
				CompleteGrade.Tragedy => _config.TragedyString.GetLocalizedString(), 
				_ => string.Empty,
			};
		}

		private void OnSkipPressed(InputAction.CallbackContext context)
		{
			// Skip input goes through the same cooldown and animating checks as escape.
			OnCloseCallback();
		}

		private void EscapePressed()
		{
			// Pushes SkipAnimation onto the escape stack, keeping a single entry of it.
			InputManager.PopEscapeCallback(SkipAnimation);
			InputManager.PushEscapeCallback(SkipAnimation);
			
			OnCloseCallback();
		}
		
		private void OnCloseCallback()
		{
			// Does nothing during the cooldown or once the sequence has finished. Closing after
			// that goes through Hide.
			if (!_interactionCooldown.IsReady)
			{
				return;
			}

			if (IsAnimating)
			{
				SkipAnimation();
			}
		}
		
		private void SkipAnimation()
		{
			// Leaves the panel as AppearEnumerator ends it: every group at full alpha, the grade
			// at scale 1, the bars at the mess position and the texts at their final amounts.
			// StopAllCoroutines also ends any LerpMoney in progress.
			StopAllCoroutines();

			IsAnimating = false;
			_interactionCooldown.Consume();
			
			// Tweens started by DOTween.To on local variables are not tied to these targets, so
			// they are killed through this object, which they use as their target.
			DOTween.Kill(this);
			_gradeCanvasGroup.DOKill();
			_gradeCanvasGroup.alpha = 1f;
			
			_salaryCanvasGroup.DOKill();
			_salaryCanvasGroup.alpha = 1f;
			
			_drugsBonusCanvasGroup.DOKill();
			_drugsBonusCanvasGroup.alpha = 1f;
			
			_messCanvasGroup.DOKill();
			_messCanvasGroup.alpha = 1f;
			
			_messBonusCanvasGroup.DOKill();
			_messBonusCanvasGroup.alpha = 1f;
			
			_messageCanvasGroup.DOKill();
			_messageCanvasGroup.alpha = 1f;
			
			_totalCanvasGroup.DOKill();
			_totalCanvasGroup.alpha = 1f;
			
			_closeCanvasGroup.DOKill();
			_closeCanvasGroup.alpha = 1f;

			_gradeTransform.DOKill();
			_gradeTransform.localScale = Vector3.one;

			var messNormalizedPosition = m_Result.Job.Mess.CalculateNormalizedMessPosition(m_Result.Mess);
			_messHighlight.fillAmount = messNormalizedPosition;
			_messIndicator.SetNormalizedAnchorPosition(messNormalizedPosition);

			_baseSalary.text = _moneyFormat.GetLocalizedString(m_Result.TotalMoney);
			_messBonus.text = _moneyFormat.GetLocalizedString(m_Result.TotalMessBonus);
			_drugsBonus.text = _moneyFormat.GetLocalizedString(m_Result.DrugsBonus);

			var messNormPosition = m_Result.Job.Mess.CalculateNormalizedMessPosition(m_Result.Mess);
			// Jumps to the end point of the penalty swing without the back-and-forth.
			var penaltyNormalizedPosition = Mathf.Lerp(0.0f, messNormPosition, m_Result.Penalty.NormalizedRangeAmount);
			_penaltyIndicator.SetNormalizedAnchorPosition(penaltyNormalizedPosition);

			var penaltyGrade = m_Result.Job.Mess.CalculateGrade(m_Result.Penalty.Mess);
			var penaltyColor = GetGradeColor(penaltyGrade);

			_clientMessage.SetActive(!m_Result.Penalty.Has);
			_penaltyMessMessage.SetActive(m_Result.Penalty.Has);

			if (m_Result.Penalty.Has)
			{
				_messPenalty.text = _moneyFormat.GetLocalizedString(m_Result.Penalty.Money);
			}

			foreach (var text in _gradeColorableTexts)
			{
				text.color = penaltyColor;
			}

			foreach (var text in _gradeColorableTexts)
			{
				text.color = penaltyColor;
			}

			_messageCanvasGroup.DOKill();
			_messageCanvasGroup.alpha = 1f;

			_totalSalary.text = _moneyFormat.GetLocalizedString(m_Result.EarnedMoney + m_Result.EarnedMessBonus + m_Result.DrugsBonus);

			_closeButton.interactable = true;
		}

		private void TestPanel()
		{
			// Builds a Good result from the first Job found in the game database, using fixed
			// sample values, and runs it through Setup.
			var jobConfig = MELRALIX.Game.Instance.Database.Scriptables.Find(x => x is Job) as Job;
			var config = new JobResult(jobConfig, CompleteGrade.Good, 40.0f, 0.2f, new PenaltyData
			{
				Mess = 10.0f,
				Money = 100,
				NormalizedRangeAmount = 0.25f,
				NormalizedPenalty = 0.05f,
			}, 25, 25, 25, 20, 10);
			Setup(config);
		}
	}
}
