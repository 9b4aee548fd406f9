
/// <summary>
/// An action exposing a single Excecute method to run it.
/// </summary>
public interface IAPIRequestAction
{
    void Excecute();
}
