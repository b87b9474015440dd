/// <summary>
/// Where an amount of a multi-sourced currency came from (a world, through WorldReference). It is
/// used as a dictionary key, so implementers override Equals and GetHashCode.
/// </summary>
public interface ICurrencySource
{
}
