/// <summary>
/// Plain mutable value type holding two integers, with no behavior.
/// </summary>
internal struct IntPair
{
    public int FirstValue;
    public int SecondValue;
}
