namespace GarbeRex.NET
{
	/// <summary>
	/// <c>CombinationLicense</c> is a domain license of a product combination.
	/// </summary>
	public class CombinationLicense : DomainLicense
	{
	}
}
