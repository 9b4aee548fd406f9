/// <summary>
/// Domains for command states, and an interface to apply, revert and describe one.
/// </summary>
public enum CommandStateDomain
{
    Configure,
    Animate,
    Driver,
    Audio,
    Any
}

public interface ICommandState
{
    void Apply();
    void Revert();

    bool IsEquivilent();

    CommandStateDomain GetDomain();

    string GetName();

    bool EffectsSaveState();
}
