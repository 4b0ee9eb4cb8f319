// Stand-in for Paint in 3D's counter base (PaintCore): follows a paintable texture and recounts it on the next frame after a change.
using System;
using UnityEngine;

namespace PaintCore
{
    public abstract class CwTextureCounter : MonoBehaviour
    {
        [SerializeField] protected CwPaintableTexture paintableTexture;

        private CwPaintableTexture m_Subscribed;
        protected bool m_Dirty = true;

        public event Action OnUpdated;

        protected abstract void Recount();

        protected void RaiseUpdated() => OnUpdated?.Invoke();

        private void OnEnable() => Subscribe();

        private void Subscribe()
        {
            OnDisable();
            m_Subscribed = paintableTexture;
            if (m_Subscribed != null)
                m_Subscribed.OnModified += OnPaintableModified;
            m_Dirty = true;
        }

        private void OnDisable()
        {
            if (m_Subscribed != null)
                m_Subscribed.OnModified -= OnPaintableModified;
            m_Subscribed = null;
        }

        private void Update()
        {
            if (m_Subscribed != paintableTexture)
                Subscribe();
            if (m_Dirty && paintableTexture && paintableTexture.Activated)
            {
                m_Dirty = false;
                Recount();
            }
        }

        private void OnPaintableModified(bool preview)
        {
            if (!preview)
                m_Dirty = true;
        }
    }
}
