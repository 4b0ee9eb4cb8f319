/*
 * Exposes a wheel slice's angular range, set in the inspector, and the SelectableUI that
 * RequireComponent keeps on the same object. The getter looks that component up on first read and
 * caches it.
 */
using PolymindGames.UISystem;
using UnityEngine;

namespace Dalmelix.UI
{
    [RequireComponent(typeof(SelectableUI))]
    public abstract class BaseWheelElement<T> : MonoBehaviour, IWheelElement
    {
        /// <summary>
        /// x is the start angle and y the end angle. The Range attribute limits them to -360..360
        /// only when edited in the inspector.
        /// </summary>
        public Vector2 AngleCoverage => new Vector2(m_AngleStart, m_AngleEnd);
        public SelectableUI Selectable
        {
            get
            {
                if (m_Selectable == null)
                    m_Selectable = GetComponent<SelectableUI>();

                return m_Selectable;
            }
        }

        [SerializeField, Range(-360f, 360f)]
        private float m_AngleStart;

        [SerializeField, Range(-360f, 360f)]
        private float m_AngleEnd;

        private SelectableUI m_Selectable;
    }
}
