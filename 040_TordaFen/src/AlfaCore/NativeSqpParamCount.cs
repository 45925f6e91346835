namespace AlfaCore;

/// <summary>
/// The number of occurrences of one SQL variable.
/// </summary>
public class NativeSqpParamCount
{
    public NativeSqpParamCount(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public int Count { get; set; }
}
