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
		public void NestedStatesTakeGuardedTransitionsAndBroadcasts()
		{
			var log = new List<string>();
			bool open = false;
			var hsm = new Hsm("Test");
			IState outer = hsm.Root.CreateState("Outer", () => log.Add("+Outer"), () => log.Add("-Outer"));
			IState a = outer.CreateState("A", () => log.Add("+A"), () => log.Add("-A"));
			IState b = outer.CreateState("B", () => log.Add("+B"), () => log.Add("-B"));
			a.CreateTransition(Go, b, () => log.Add("A>B"), null, () => open);
			hsm.Start();
			Assert.Equal(new[] { "+Outer", "+A" }, log);

			hsm.Post(Go);
			Assert.True(a.Active);

			open = true;
			Hsm.Broadcast(Go);
			Assert.True(b.Active);
			Assert.True(outer.Active);
			Assert.Equal(new[] { "+Outer", "+A", "-A", "A>B", "+B" }, log);
			hsm.Stop();
		}
	}
}
