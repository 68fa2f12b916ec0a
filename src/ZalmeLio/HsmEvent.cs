/*
 * Events carried through Hsm queues: a signal id with a name looked up in EventSignal, plus a
 * generic subclass adding a typed argument.
 */
namespace ZalmeLio
{
	public class HsmEvent
	{
		protected HsmEvent() {}

		public HsmEvent(int signal)
		{
			Signal = signal;
		}

		public int Signal {get; private set;}
		public string SignalName {get{return ZalmeLioInternals.EventSignal.Name(Signal);}}
	}

	public class HsmEvent <TEventArg> : HsmEvent
	{
		protected HsmEvent() {}

		public HsmEvent(int signal, TEventArg arg) : base(signal)
		{
			Arg = arg;
		}

		public TEventArg Arg {get; protected set;}
	}
}
