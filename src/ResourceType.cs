/// <summary>
/// The four resources. The order matters: WorldPanel indexes its phrase rows by the value, with
/// Plasma as the fourth row.
/// </summary>
public enum ResourceType
{
    Liquid,
    Gas,
    Structure,
    Plasma
}
