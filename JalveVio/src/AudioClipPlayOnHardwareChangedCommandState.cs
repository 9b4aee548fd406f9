/*
 * Undo record for whether an audio effector plays on hardware. Apply and Revert switch the feature
 * through EnablePlayOnHardware or DisablePlayOnHardware. Each then sends a
 * UIEvent_AudioPlayOnHardwareChanged carrying the effector.
 */
using JalveVio.Core.Events;
using JalveVio.Bottango;
using JalveVio.Bottango.UI;

public class AudioClipPlayOnHardwareChangedCommandState : AudioCommandState
{
    public bool oldState;
    public bool newState;
    public AudioClipPlayOnHardwareChangedCommandState(BotAudioEffector audioEffector, bool oldState, bool newState) : base()
    {
        this.oldState = oldState;
        this.newState = newState;
        this.audioEffector = audioEffector;
    }

    public override void Apply()
    {
        if (newState)
        {
            audioEffector.EnablePlayOnHardware();
        }
        else
        {
            audioEffector.DisablePlayOnHardware();
        }

        // The event is sent after either branch, so receivers see the effector in its updated
        // state.
        EventsManager.Instance.SendEvent(new UIEvent_AudioPlayOnHardwareChanged(audioEffector));
    }

    public override string GetName()
    {
        return "Audio Play On Hardware Changed";
    }

    public override void Revert()
    {
        // Revert goes through the same enable and disable calls rather than writing a field, so
        // whatever those methods do is repeated on undo.
        if (oldState)
        {
            audioEffector.EnablePlayOnHardware();
        }
        else
        {
            audioEffector.DisablePlayOnHardware();
        }
        EventsManager.Instance.SendEvent(new UIEvent_AudioPlayOnHardwareChanged(audioEffector));
    }
}
