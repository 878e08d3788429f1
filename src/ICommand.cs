/// <summary>
/// Command contract to run, reverse and clear one command.
/// </summary>
public interface ICommand
{
    void Execute();
    void UnDo();
    void Clear();
}
