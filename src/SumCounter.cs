/// <summary>
/// Keeps a running total of T values, adding through dynamic at runtime.
/// </summary>
public class SumCounter<T>
{
    public void Add(T value) { Sum = (dynamic)Sum + (dynamic)value; }
    public T Sum { get; private set; }
}
