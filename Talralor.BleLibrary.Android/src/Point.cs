/// <summary>
/// Holds a pair of integer coordinates as mutable public fields.
/// </summary>
internal struct Point
{
    public int X;
    public int Y;
}
