/// <summary>
/// The bars by index, as CardManager numbers them (effects, fillers, sliders).
/// </summary>
public enum Parties : byte
{
    Land = 0
}
