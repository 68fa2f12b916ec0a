namespace ZalmeLioInternals
{
	/// <summary>
	/// One entry of a state's transition table, kept sorted by Signal. Validate says whether the
	/// entry takes the event; a deferral records itself on the register and answers false.
	/// </summary>
	public interface IStateTransition
	{
		int Signal {get;}

		bool Validate(EventRegister eventRegister);
	}
}
