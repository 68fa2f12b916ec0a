namespace PelviVio
{
	/// <summary>
	/// Operator relating two conditions in Logic.Evaluate.
	/// </summary>
	public enum EvaluationOperator
	{
		And,
		Or,
		XOr,
		NAnd,
		NOr,
		NXOr
	}
}
