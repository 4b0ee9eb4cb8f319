/// <summary>
/// An effect that shows a progress from 0 to 1 (e.g. an outline colour along a gradient).
/// </summary>
public interface IProgressEffect
{
    void SetProgress(float normalizedValue);
}
