using JalveVio.Bottango.Articulation;

/// <summary>
/// Something that can be animated, reached through its driver.
/// </summary>
public interface IAnimatable
{
    IAnimatableDriver GetAnimatableDriver();

    /// <summary>
    /// Any change to the animatable may require this method to return a differnet type of track,
    /// filled correctly so the track can be imideitly evaluated to get a new target
    /// </summary>
    /// <returns></returns>
    BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip);
}
