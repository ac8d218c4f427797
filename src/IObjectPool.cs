/// <summary>
/// Pool contract: get and release elements, count active and inactive ones, cap idle ones, prefill
/// and clear.
/// </summary>
public interface IObjectPool<T>
{
    int Count { get; }
    
    int Active { get; }
    
    int Inactive { get; }
    
    uint MaximumInactiveElements { get; set; }

    T Get();

    void Release(T element);
    
    void Clear();
    
    void Populate(uint size);
}
