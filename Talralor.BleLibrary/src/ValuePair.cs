/// <summary>
/// Plain struct of two public int fields, copied on assignment.
/// </summary>
internal struct ValuePair
{
    public int First;

    public int Second;
}
