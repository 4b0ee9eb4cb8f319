/*
 * Registers a dialogue asset with the owning NPC's dialogue behaviour while this component is
 * enabled, and unregisters it on disable. The behaviour is fetched in Setup, which needs an
 * initialized owner, so OnEnable either runs Setup at once or defers it to the owner's Initialized
 * event. Save loading feeds LoadState, which restores the start flag and then either registers
 * right away or leaves a flag for Setup to act on. Handing out the dialogue through GetDialogue
 * spends the cooldown and, for single-use dialogues, schedules its own unregistration.
 */
using Dalmelix.Gameplay.NPC;
using Dalmelix.Managers;
using Dalmelix.Quests.Speeches;
using UnityEngine;
using UnityEngine.Events;

public class NpcDialogue : MonoBehaviour
{
    [SerializeField] private NpcPlayer _owner;
    [SerializeField] private bool _enabledOnStart;
    
    [SerializeField] private DialogueSO _dialogue;
    [SerializeField] private bool _singleTimeUse = true;
    [SerializeField] private Cooldown _cooldown = new Cooldown(10);
    
    public UnityEvent _onStartedAction;
    public UnityEvent _onCompletedAction;
    
    private bool _enableOnSetup = false;
    public bool IsRegistered { get; private set; } = false;
    
    /// <summary>
    /// Single-use dialogues report ready whatever the cooldown says, because GetDialogue
    /// unregisters them after one use.
    /// </summary>
    public bool IsReady => _singleTimeUse || _cooldown.IsReady;
    private INpcDialoguesBehaviour _dialoguesBehaviour;
    
    /// <summary>
    /// Set the first time Setup applies _enabledOnStart and restored by LoadState, so a reloaded
    /// NPC does not register its start dialogue again on its own.
    /// </summary>
    public bool WasStartEnabled { get; private set; }

    private void OnEnable()
    {
        // Without an initialized owner the behaviour cannot be fetched yet, so Setup waits for the
        // owner's Initialized event.
        if (_owner.IsInitialized)
        {
            Setup();
            return;
        }   

        _owner.Initialized += Setup;
    }

    private void OnDisable()
    {
        // Drops a pending subscription in case the owner never initialized while this component
        // was enabled.
        _owner.Initialized -= Setup;
        if(IsRegistered)
            DisableDialogue();
        
        
    }

    private void Setup()
    {
        // Unsubscribes first so each Initialized subscription runs Setup only once.
        _owner.Initialized -= Setup;
        _owner.GetBehaviour(out _dialoguesBehaviour);
        // While a save is loading, registration is left to LoadState rather than to the start
        // flag.
        if (GameplayManager.IsLoading)
            return;
        if (_enabledOnStart && !WasStartEnabled )
        {
            WasStartEnabled = true;
            EnableDialogue();
        }
        
        // Set by LoadState when it ran before the behaviour was fetched; the IsRegistered check in
        // EnableDialogue stops this from registering twice after the start branch.
        if (_enableOnSetup)
            EnableDialogue();
    }
    
    public DialogueSO GetDialogue()
    {
        // Every handout spends the cooldown, even for single-use dialogues whose IsReady ignores
        // it.
        _cooldown.Consume();
        if(_singleTimeUse)
            this.InvokeNextFrame(DisableDialogue);
        return _dialogue;
    }
    
    public void EnableDialogue()
    {
        // Repeat calls do nothing, so this method never hands the behaviour the same dialogue
        // twice.
        if(IsRegistered)
            return;
        IsRegistered = true;
        _dialoguesBehaviour.RegisterDialogue(this);
    }
    
    public void DisableDialogue()
    {
        // No guard here; OnDisable checks IsRegistered before calling.
        IsRegistered = false;
        _dialoguesBehaviour.UnregisterDialogue(this);
    }

    public void LoadState(bool isRegistered, bool wasStartEnabled)
    {
        WasStartEnabled = wasStartEnabled;
        if(isRegistered)
        {
            // Null means Setup has not run yet, so registration is deferred through
            // _enableOnSetup.
            if(_dialoguesBehaviour != null)
                EnableDialogue();
            else _enableOnSetup = true;
        }
    }
}
