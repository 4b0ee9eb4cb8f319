/*
 * Switches the paint mask on this object's paintable textures to match the decals painting tool
 * the local player is holding. It waits for the local player to exist and finish initializing,
 * then follows the player's holding module. When a DecalsPaintingTool is grabbed, it watches the
 * tool's paint layer and applies the first configured mask for that layer to every
 * CwPaintableTexture on this object. Dropping the tool, grabbing nothing or disabling this
 * component releases the active mask and stops watching the tool.
 */
using Dalmelix.Interactables;
using Dalmelix.Paintings;
using Dalmelix.Player;
using PaintCore;
using PaintIn3D;
using PolymindGames;
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.Vehicles
{
    public class ToolMaskSetter : MonoBehaviour
    {
        [SerializeField]
        private List<ToolMask> m_ToolMasks = new List<ToolMask>();

        /// <summary>
        /// Filled once in Awake from this object's own components and handed to masks by reference.
        /// </summary>
        private readonly List<CwPaintableTexture> m_PaintableTextures = new List<CwPaintableTexture>();

        /// <summary>
        /// The mask currently written to the textures, or null; at most one is active at a time.
        /// </summary>
        private ToolMask m_ActiveMask;
        private IHoldingModule m_HoldingModule;
        /// <summary>
        /// Set once Setup has subscribed to the holding module, so OnDisable only unsubscribes what
        /// was actually subscribed.
        /// </summary>
        private bool m_Initialized;

        private void Awake()
        {
            GetComponents(m_PaintableTextures);
        }

        private void OnEnable()
        {
            // If no local player exists yet, setup is deferred until LocalPlayerChanged fires.
            if (!PolymindGames.Player.LocalPlayer)
            {
                PolymindGames.Player.LocalPlayerChanged += OnPlayerChanged;
            }
            else
            {
                OnPlayerChanged(PolymindGames.Player.LocalPlayer);
            }
        }

        private void OnDisable()
        {
            PolymindGames.Player.LocalPlayerChanged -= OnPlayerChanged;
            // Also drops a pending AfterInitialized subscription, for the case where the player
            // was found but not yet initialized.
            if (PolymindGames.Player.LocalPlayer)
            {
                PolymindGames.Player.LocalPlayer.AfterInitialized -= Setup;
            }

            if (m_Initialized && m_HoldingModule != null)
            {
                m_HoldingModule.OnGrab -= OnGrab;
                m_HoldingModule.OnDrop -= OnDrop;
            }

            ClearMasks();
        }

        private void OnPlayerChanged(PolymindGames.Player player)
        {
            // Runs once: it unsubscribes itself, then works from Player.LocalPlayer rather than
            // from its argument.
            PolymindGames.Player.LocalPlayerChanged -= OnPlayerChanged;

            if (!PolymindGames.Player.LocalPlayer.IsInitialized)
            {
                PolymindGames.Player.LocalPlayer.AfterInitialized += Setup;
            }
            else
            {
                Setup();
            }
        }

        private void Setup()
        {
            // Removes itself from AfterInitialized so setup isn't repeated.
            PolymindGames.Player.LocalPlayer.AfterInitialized -= Setup;
            PolymindGames.Player.LocalPlayer.GetModule(out m_HoldingModule);

            m_HoldingModule.OnGrab += OnGrab;
            m_HoldingModule.OnDrop += OnDrop;

            m_Initialized = true;
        }

        private void OnGrab(IHoldable holdable)
        {
            // A null holdable counts as holding nothing, so any active mask is cleared.
            if (holdable == null)
            {
                ClearMasks();
                return;
            }

            if (holdable.gameObject.TryGetComponent(out DecalsPaintingTool _tool))
            {
                // The tool is kept so ClearMasks can unsubscribe from it. The mask for its current
                // layer is applied right away instead of waiting for a change.
                this._tool = _tool;
                _tool.PaintablePropertyChanged += OnPaintablePropertyChanged;
                OnPaintablePropertyChanged(_tool.PaintLayerMask);
            }
        }
        private DecalsPaintingTool _tool = null;

        private void OnPaintablePropertyChanged(PaintableProperty property)
        {
            // Example: with masks for layers A and B, switching from A to B releases A's mask and
            // applies B's. Switching to a layer with no mask releases the active one and leaves
            // none.
            if (TryGetToolMask(property, out var mask))
            {
                // A matching mask that is already active is left alone rather than released and
                // reapplied.
                if (m_ActiveMask == mask)
                    return;

                m_ActiveMask?.Release();
                m_ActiveMask = mask;
                m_ActiveMask.Apply(m_PaintableTextures);
            }
            else if (m_ActiveMask != null)
            {
                m_ActiveMask.Release();
                m_ActiveMask = null;
            }
        }

        private void OnDrop()
        {
            ClearMasks();
        }

        private void ClearMasks()
        {
            if (_tool != null)
            {
                _tool.PaintablePropertyChanged -= OnPaintablePropertyChanged;
            }

            _tool = null;

            if (m_ActiveMask != null)
            {
                m_ActiveMask.Release();
                m_ActiveMask = null;
            }
        }

        private bool TryGetToolMask(PaintableProperty property, out ToolMask outputMask)
        {
            // The first mask in list order whose property matches wins.
            foreach (var mask in m_ToolMasks)
            {
                if (mask.IsValid(property))
                {
                    outputMask = mask;
                    return true;
                }
            }

            outputMask = null;
            return false;
        }

        [System.Serializable]
        private class ToolMask
        {
            [SerializeField]
            private PaintableProperty _property;
            [SerializeField]
            private CwPaintableMeshTexture m_Mask;
            [SerializeField]
            private CwChannel m_Channel;

            /// <summary>
            /// Holds the owner's collection rather than a copy, so UpdateMask works on the current
            /// texture list.
            /// </summary>
            private IEnumerable<CwPaintableTexture> m_TargetTextures;

            public bool IsValid(PaintableProperty property)
            {
                return _property == property;
            }

            public void Apply(IEnumerable<CwPaintableTexture> textures)
            {
                m_TargetTextures = textures;
                UpdateMask();
            }

            public void Release()
            {
                // ClearMask walks the targets, so it has to run before they are dropped.
                ClearMask();
                m_TargetTextures = null;
            }

            /// <summary>
            /// Writes the current texture of the mask's paintable mesh texture, along with the
            /// chosen channel, onto every target.
            /// </summary>
            public void UpdateMask()
            {
                foreach (var paintableTexture in m_TargetTextures)
                {
                    paintableTexture.LocalMaskTexture = m_Mask.Current;
                    paintableTexture.LocalMaskChannel = m_Channel;
                }
            }

            /// <summary>
            /// Only the mask texture is removed; each target's channel keeps its last value.
            /// </summary>
            private void ClearMask()
            {
                foreach (var paintableTexture in m_TargetTextures)
                {
                    paintableTexture.LocalMaskTexture = null;
                }
            }
        }
    }
}
