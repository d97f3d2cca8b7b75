/// <summary>
/// Holds two integers; the inflater fills mrln with one code length per symbol.
/// </summary>
internal struct yugr {
	public int mrlm;
	public int mrln;
}
