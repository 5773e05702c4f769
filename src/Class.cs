/// <summary>
/// A character's class; items may require one.
/// </summary>
public enum Class
{
    NoClass,
    Ranger,
}
