using System.Collections.Generic;
using ZalmeLio;
using ZalmeLioInternals;
using Xunit;

namespace Game.Tests
{
	public class HsmTests
	{
		static readonly int Go = EventSignal.Define("TestGo", 1);
		static readonly int Stay = EventSignal.Define("TestStay", 1);

		[Fact]
		public void S1_NestedStatesTakeGuardedTransitionsAndBroadcasts()
		{
			var log = new List<string>();
			bool open = false;
			var hsm = new Hsm("Test");
			IState outer = hsm.Root.CreateState("Outer", () => log.Add("+Outer"), () => log.Add("-Outer"));
			IState a = outer.CreateState("A", () => log.Add("+A"), () => log.Add("-A"));
			IState b = outer.CreateState("B", () => log.Add("+B"), () => log.Add("-B"));
			a.CreateTransition(Go, b, () => log.Add("A>B"), null, () => open);
			// What A's closed guard leaves goes on to Outer.
			outer.CreateTransition(Go, () => log.Add("Outer"));
			hsm.Start();
			Assert.Equal(new[] { "+Outer", "+A" }, log);

			hsm.Post(Go);
			Assert.True(a.Active);

			// A machine that stops on the broadcast does not cut it short for the others.
			var stopping = new Hsm("Stopping");
			stopping.Root.CreateState("S").CreateTransition(Go, () => stopping.Stop());
			stopping.Start();
			open = true;
			Hsm.Broadcast(Go);
			Assert.True(b.Active);
			Assert.True(outer.Active);
			Assert.Equal(new[] { "+Outer", "+A", "Outer", "-A", "A>B", "+B" }, log);
			hsm.Stop();

			// Transitions reach down to a grandchild and back up to a grandparent.
			var deep = new Hsm("Deep");
			IState g = deep.Root.CreateState("G");
			IState p = g.CreateState("P");
			IState c = p.CreateState("C");
			IState o = p.CreateState("O");
			g.CreateTransition(Go, o);
			o.CreateTransition(Stay, g);
			deep.Start();
			deep.Post(Go);
			Assert.True(o.Active);
			deep.Post(Stay);
			Assert.True(c.Active);
			deep.Stop();
		}

		[Fact]
		public void DeferredEventsWaitForTheNextStateAndHistoryRestoresSubstates()
		{
			int x = EventSignal.Define("TestDeferX");
			int next = EventSignal.Define("TestNext"), leave = EventSignal.Define("TestLeave");
			int back = EventSignal.Define("TestBack"), backDeep = EventSignal.Define("TestBackDeep");
			int handled = 0;
			var hsm = new Hsm("History");
			IState outer = hsm.Root.CreateState("Outer");
			IState a = outer.CreateState("A");
			IState b = outer.CreateState("B");
			IState b1 = b.CreateState("B1");
			IState b2 = b.CreateState("B2");
			IState other = hsm.Root.CreateState("Other");
			a.DeferEvent(x);
			a.CreateTransition(Go, b);
			b.CreateTransition(x, () => handled++);
			b1.CreateTransition(next, b2);
			outer.CreateTransition(leave, other);
			other.CreateTransition(back, outer.ShallowHistory);
			other.CreateTransition(backDeep, outer.DeepHistory);
			hsm.Start();

			// A defers X: held once (a second copy is dropped), then handled in B after leaving A.
			hsm.Post(x);
			hsm.Post(x);
			Assert.Equal(0, handled);
			hsm.Post(Go);
			Assert.Equal(1, handled);
			Assert.True(b1.Active);

			// Shallow history comes back to B but starts B at B1; deep history comes back to B2.
			hsm.Post(next);
			hsm.Post(leave);
			Assert.True(other.Active);
			Assert.False(outer.Active);
			hsm.Post(back);
			Assert.True(b.Active);
			Assert.True(b1.Active);
			hsm.Post(next);
			hsm.Post(leave);
			hsm.Post(backDeep);
			Assert.True(b2.Active);
			Assert.False(a.Active);
			hsm.Stop();
		}
	}
}
