namespace PelviVio
{
	/// <summary>
	/// Operator relating two numbers in Math.Compare.
	/// </summary>
	public enum CompareOperator
	{
		EqualTo,
		NotEqualTo,
		LessThan,
		LessThanOrEqualTo,
		GreaterThan,
		GreatherThanOrEqualTo
	}
}
