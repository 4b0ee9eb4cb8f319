/*
 * Plays car jack sounds from events raised by the CarJackTool on the same object: a one-shot sound
 * when a slot is inserted, and a looping lift or lower sound while the jack keeps moving. Each
 * Moved event records the time and direction, and starts one coroutine if none is running. That
 * coroutine swaps clips when the direction reverses and ends once about 0.1 seconds pass without
 * another Moved event.
 */
using UnityEngine;
using MELRALIX.Audio;
using Dalmelix.Interactables;

namespace Dalmelix.Audio
{
    public class CarJackAudio :  HoldableAudio
    {
        [SerializeField] private AudioReference _liftingAudio;
        [SerializeField] private AudioReference _loweringAudio;
        [SerializeField] private AudioReference _slotAudio;
        private CarJackTool _carJackTool;

        /// <summary>
        /// Time.time of the latest Moved event; the coroutine compares against it to tell that
        /// movement has stopped.
        /// </summary>
        private float _movingUpdate;
        private Direction _direction;
        private Coroutine _movingAudioEnumerator;
        private AudioPlayer _movingAudioPlayer;
        
        private enum Direction
        {
            Up, Down
        }
        
        private void Awake()
        {
            _carJackTool = GetComponent<CarJackTool>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            _carJackTool.SlotInserted += OnSlotInserted;
            _carJackTool.Moved += OnMoved;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            
            _carJackTool.SlotInserted -= OnSlotInserted;
            _carJackTool.Moved -= OnMoved;

            // The coroutine is stopped and its field cleared, because OnMoved's ??= only starts a
            // new coroutine while the field is null.
            if (_movingAudioEnumerator != null)
            {
                StopCoroutine(_movingAudioEnumerator);
                _movingAudioEnumerator = null;
            }
            StopMovingAudio();
        }
        
        private void OnMoved(float previous, float current)
        {
            _movingUpdate = Time.time;

            // A drop from previous to current counts as Up, for example 0.6 to 0.4 gives Up.
            _direction = previous > current ? Direction.Up : Direction.Down;
            _movingAudioEnumerator ??= StartCoroutine(MovingAudioEnumerator());
        }
        
        private System.Collections.IEnumerator MovingAudioEnumerator()
        {
            StopMovingAudio();
            _movingAudioPlayer = PlayDirectionAudio(_direction);
            var direction = _direction;
            
            do
            {
                yield return null;
                
                if (direction != _direction)
                {
                    StopMovingAudio();
                    _movingAudioPlayer = PlayDirectionAudio(_direction);
                    direction = _direction;
                }
                
            } while (!(Time.time - _movingUpdate > 0.1f));

            // Reached on the first frame more than 0.1 s after the last move; a last move at 5.00
            // s ends the loop just past 5.10 s.
            StopMovingAudio();
            _movingAudioEnumerator = null;
        }
        
        private void OnSlotInserted()
        {
            _slotAudio.Play(transform.position);
        }

        private AudioPlayer PlayDirectionAudio(Direction direction)
        {
            var reference = direction == Direction.Down ? _loweringAudio: _liftingAudio;
            return reference.Play(transform, true);
        }
        
        private void StopMovingAudio()
        {
            if (_movingAudioPlayer != null)
            {
                _movingAudioPlayer.Stop();
                _movingAudioPlayer = null;
            }
        }
    }
}
