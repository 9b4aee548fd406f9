/*
 * Undo record for an audio effector's live-on-launch flag. Apply writes newState and Revert writes
 * oldState; both values come from the caller rather than from the effector. Only the field is set,
 * and no event is sent.
 */
using JalveVio.Bottango;

public class AudioClipLiveOnLaunchChangedCommandState : AudioCommandState
{
    public bool oldState;
    public bool newState;
    public AudioClipLiveOnLaunchChangedCommandState(BotAudioEffector audioEffector, bool oldState, bool newState) : base()
    {
        this.oldState = oldState;
        this.newState = newState;
        this.audioEffector = audioEffector;
    }

    public override void Apply()
    {
        audioEffector.liveOnLaunch = newState;

    }

    public override string GetName()
    {
        return "Audio Live On Launch Changed";
    }

    public override void Revert()
    {
        audioEffector.liveOnLaunch = oldState;
    }
}
