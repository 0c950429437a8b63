/// <summary>
/// Contract for objects that expose a locked flag along with Lock and Unlock operations.
/// </summary>
public interface ILocked
{
    bool locked { get; }
    void Lock();

    void Unlock();
}
