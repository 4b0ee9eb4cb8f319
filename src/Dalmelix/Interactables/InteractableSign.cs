/*
 * Makes a sign whose label text and colour the player edits through SignUI while a dedicated
 * Cinemachine camera frames it. Interacting registers the camera with the player's FOV handler,
 * raises its priority and opens the editor with callbacks that write into the label live. Closing
 * lowers the priority, unregisters the camera and raises EditionCompleted. Paint updates from the
 * channel counter are forwarded as PaintChanged, and FreshPaintCoverage turns its counts into a
 * ratio.
 */
using System.Collections.Generic;
using Cinemachine;
using KBCore.Refs;
using PaintCore;
using PolymindGames;
using PolymindGames.UserInterface;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Localization;

namespace Dalmelix.Interactables
{
    public class InteractableSign : ExtendedInteractable, Dalmelix.UI.Interaction.IToolInteractionDisplayInfo
    {
        [Child, SerializeField]
        private TMP_Text _signLabel;

        [SerializeField]
        private CwPaintableTexture _baseColorTexture;

        [SerializeField]
        private CwPaintableTexture _coverageTexture;
        
        [SerializeField]
        private CwChannelCounter _channelCounter;

        [Child, SerializeField]
        private CinemachineVirtualCamera _interactionCamera;

        [Self, SerializeField]
        private Grabbable _grabbable;

        [FormerlySerializedAs("_interactionRestoreDelay")]
        [SerializeField]
        private float _inputRestoreDelay = 1f;
        
        [SerializeField]
        private InteractionData _grabbingInteraction;

        public UnityEvent EditionCompleted;
        public UnityEvent PaintChanged;

        public string Text => _signLabel.text;
        public Color Color => _signLabel.color;
        
        /// <summary>
        /// Example: a CountB of 250 out of a Total of 1000 gives 0.25; the casts keep the division
        /// in floating point.
        /// </summary>
        public float FreshPaintCoverage => (float)_channelCounter.CountB / (float)_channelCounter.Total; 

        protected override void Awake()
        {
            base.Awake();
            // Cinemachine follows the highest-priority virtual camera, so -1 keeps this one out of
            // use until OnInteracted raises it to 100.
            _interactionCamera.Priority = -1;
        }

        private void OnEnable()
        {
            // Subscribed and unsubscribed in the enable and disable pair, so a disabled sign
            // raises no PaintChanged.
            _channelCounter.OnUpdated += OnPaintUpdated;
        }

        private void OnDisable()
        {
            _channelCounter.OnUpdated -= OnPaintUpdated;
        }

        /// <summary>
        /// Yields zero, one or two entries: the sign's own interaction if the local player may use
        /// it, plus the grabbing interaction if the Grabbable allows it.
        /// </summary>
        public override IEnumerable<InteractionData> GetInteractions()
        {
            if (IsInteractionEnabled(PolymindGames.Player.LocalPlayer)) {
                yield return m_InteractionData;
            }
            if (_grabbable.InteractionEnabled) {
                yield return _grabbingInteraction;
            }
        }

        public void SetText(string text)
        {
            _signLabel.text = text;
        }
        
        public void SetColor(Color color)
        {
            _signLabel.color = color;
        }

        protected override void OnInteracted(ICharacter character)
        {
            if (PolymindGames.Player.LocalPlayer != null && 
                PolymindGames.Player.LocalPlayer.TryGetModule(out ICameraFOVHandler fovHandler))
            {
                // Registered before the priority is raised; OnEditionClosed unregisters the same
                // camera.
                fovHandler.RegisterVirtualCamera(_interactionCamera);
            }

            _interactionCamera.Priority = 100;
            // The editor starts from the current text and colour, and the text and colour
            // callbacks write straight into the label while editing.
            Dalmelix.UI.SignUI.Show(_signLabel.text, _signLabel.color, _inputRestoreDelay, OnTextChanged, OnColorChanged, OnEditionClosed);
        }

        private void OnTextChanged(string text)
        {
            _signLabel.text = text;
        }
        
        private void OnColorChanged(Color color)
        {
            _signLabel.color = color;
        }

        private void OnEditionClosed()
        {
            // Lowering the priority hands control back to the previous camera before this one is
            // unregistered.
            _interactionCamera.Priority = -1;

            if (PolymindGames.Player.LocalPlayer != null && 
                PolymindGames.Player.LocalPlayer.TryGetModule(out ICameraFOVHandler fovHandler))
            {
                fovHandler.UnregisterVirtualCamera(_interactionCamera);
            }
            
            EditionCompleted?.Invoke();
        }
        
        private void OnPaintUpdated()
        {
            PaintChanged?.Invoke();
        }

        #region Interactable Display

        /// <summary>
        /// Exposes the base Title and Icon to the tool interaction display.
        /// </summary>
        public string InteractTitle => Title;
        public Sprite InteractIcon => Icon;

        #endregion
    }
}
