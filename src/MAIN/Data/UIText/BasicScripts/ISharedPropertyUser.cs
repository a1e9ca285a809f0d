/// <summary>
/// Contract with one parameterless callback, PropertyUpdated, for implementers to handle.
/// </summary>
public interface ISharedPropertyUser
{
    void PropertyUpdated();
}
