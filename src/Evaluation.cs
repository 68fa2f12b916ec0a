namespace PelviVio
{
	/// <summary>
	/// A relation of two conditions, as handed out by Logic.GetEvaluation.
	/// </summary>
	public delegate bool Evaluation(bool conditionA, bool conditionB);
}
