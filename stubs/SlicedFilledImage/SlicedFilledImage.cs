// Stand-in for the SlicedFilledImage UI component: a graphic that keeps its fill amount.
using UnityEngine;
using UnityEngine.UI;

public class SlicedFilledImage : MaskableGraphic
{
    [SerializeField, Range(0f, 1f)]
    private float m_FillAmount = 1f;

    public float fillAmount
    {
        get => m_FillAmount;
        set => m_FillAmount = Mathf.Clamp01(value);
    }
}
