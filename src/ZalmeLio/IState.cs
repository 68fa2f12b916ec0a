using System;

namespace ZalmeLio
{
	/// <summary>
	/// What a state hands its builder: its activity, names and history targets, and the calls that
	/// add substates, transitions and deferrals. PseudoState implements it; the optional arguments
	/// match PseudoState's.
	/// </summary>
	public interface IState
	{
		bool Active {get;}
		string Name {get;}
		string QualifiedName {get;}

		IState DeepHistory {get;}
		IState ShallowHistory {get;}

		IState CreateState(string name, Action entryAction = null, Action exitAction = null);
		void CreateTransition(int signal, Action transitionAction, Func<bool> guardCondition = null);
		void CreateTransition(int signal, IState target, Action transitionAction = null, IState transitionScope = null, Func<bool> guardCondition = null);
		void DeferEvent(int signal);
	}
}
