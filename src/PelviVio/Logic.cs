using System.ComponentModel;

namespace PelviVio
{
	/// <summary>
	/// Static class which contains helper functions for manipulating boolean values and relationships.
	/// </summary>
	public static class Logic
	{
		/// <summary>
		/// Evaluate the relationship between two boolean values and an associated EvaluationOperator.
		/// </summary>
		/// <returns><c>true</c>, if the relationship holds, <c>false</c> otherwise.</returns>
		/// <param name="conditionA">The condition to evaluate A.</param>
		/// <param name="conditionB">The condition to evaluate B.</param>
		/// <param name="op">The EvaluationOperator.</param>
		public static bool Evaluate(bool conditionA, bool conditionB, EvaluationOperator op)
		{
			// Each case mirrors the matching static helper below, so a change to one operator must
			// be made in both places to keep Evaluate and GetEvaluation in agreement.
			switch (op)
			{
				case EvaluationOperator.And:
					return (conditionA && conditionB);
				case EvaluationOperator.Or:
					return (conditionA || conditionB);
				case EvaluationOperator.XOr:
					return (conditionA ^ conditionB);
				case EvaluationOperator.NAnd:
					return !(conditionA && conditionB);
				case EvaluationOperator.NOr:
					return !(conditionA || conditionB);
				case EvaluationOperator.NXOr:
					return !(conditionA ^ conditionB);
			}
		
			// Reached only for a value outside the six defined operators, such as an integer cast
			// into the enum; there is no default result.
			throw new InvalidEnumArgumentException("op", (int)op, typeof(EvaluationOperator));
		}

		/// <summary>
		/// Gets the evaluation delegate for a particular operation.
		/// </summary>
		/// <returns>The evaluation.</returns>
		/// <param name="op">The EvaluationOperator.</param>
		public static Evaluation GetEvaluation(EvaluationOperator op)
		{
			// Returns a new delegate on every call, so callers that evaluate every frame should
			// cache the result.
			switch (op)
			{
				case EvaluationOperator.And: return new Evaluation(And);
				case EvaluationOperator.Or: return new Evaluation(Or);
				case EvaluationOperator.XOr: return new Evaluation(XOr);
				case EvaluationOperator.NAnd: return new Evaluation(NAnd);
				case EvaluationOperator.NOr: return new Evaluation(NOr);
				case EvaluationOperator.NXOr: return new Evaluation(NXOr);
			}
		
			// Undefined operator values fail here the same way they do in Evaluate.
			throw new InvalidEnumArgumentException("op", (int)op, typeof(EvaluationOperator));
		}

		/// <summary>
		/// Not the specified condition.
		/// </summary>
		/// <param name="not">If set to <c>true</c>, the condition will be inversed.</param>
		public static bool Not(bool condition, bool not)
		{
			// Acts as a conditional inversion: with not false the condition passes through
			// unchanged.
			return not ? !condition : condition;
		}

		/// <summary>
		/// Perform the And operation.
		/// </summary>
		/// <returns><c>true</c>, if both conditions are true, <c>false</c> otherwise.</returns>
		public static bool And(bool conditionA, bool conditionB)
		{
			return (conditionA && conditionB);
		}

		/// <summary>
		/// Perform the Or operation.
		/// </summary>
		public static bool Or(bool conditionA, bool conditionB)
		{
			return (conditionA || conditionB);
		}

		/// <summary>
		/// Perform the Other Or operation.
		/// </summary>
		public static bool XOr(bool conditionA, bool conditionB)
		{
			// On bools, ^ is true exactly when the two conditions differ.
			return (conditionA ^ conditionB);
		}

		/// <summary>
		/// Perform the Not And operation.
		/// </summary>
		public static bool NAnd(bool conditionA, bool conditionB)
		{
			return !(conditionA && conditionB);
		}

		/// <summary>
		/// Perform the Not Or operation.
		/// </summary>
		public static bool NOr(bool conditionA, bool conditionB)
		{
			return !(conditionA || conditionB);
		}

		/// <summary>
		/// Perform the Not Other Or operation.
		/// </summary>
		public static bool NXOr(bool conditionA, bool conditionB)
		{
			// True when both conditions are equal, for example true and true, or false and false.
			return !(conditionA ^ conditionB);
		}
	}
}
