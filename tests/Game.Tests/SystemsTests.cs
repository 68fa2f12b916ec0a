/*
 * Exercises shared services outside any level: the Messenger and message components, BBJuice
 * tweens, the sound factory, the object pools with their proxies and registry, and the JSON behind
 * profiles. Pools and sounds keep static caches, so the constructor clears them and each test
 * builds its own factories through BuildSoundScene, BuildObjectFactory or Engine.Build. Timed
 * behaviour is checked by running frame counts on each side of a deadline, so a time of t seconds
 * must fall between the two counts used. The profile and JSON tests need no scene: they write text
 * and parse it back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PelviVio;
using UnityEngine;
using UnityEngine.EventSystems;
using ZalmeLio;
using ZalmeLioInternals;
using Xunit;
using static Scenes;
using static Game.Tests.TestScene;

namespace Game.Tests
{
	/// Takes the messages that TriggerMessage, InitializationMessage and the pools post.
	public class SystemsReceiver : MonoBehaviour, ISpawnable
	{
		/// <summary>
		/// Each callback appends a fixed label, so tests compare the whole list to learn which
		/// calls arrived and in what order.
		/// </summary>
		public List<string> got = new List<string>();
		void Hello() { got.Add("Hello"); }
		void Greet(string who) { got.Add("Greet " + who); }
		public void OnSpawn() { got.Add("spawn"); }
		public void OnRecycle() { got.Add("recycle"); }
	}

	public class SystemsTests : TestWorld
	{
		/// Clears the pools' and sound factory's static caches, which outlive the objects of a test.
		public SystemsTests()
		{
			// Each pair names a type and one of its static fields, and all are set to null; xUnit
			// builds a new instance for every test, so this runs before each one.
			foreach (var pair in new[] { (typeof(SoundFactory), "soundFactories"), (typeof(SoundFactory), "_prototypes"), (typeof(SoundFactory), "_channels"),
				(typeof(SoundFactory), "dynamicFactory"), (typeof(SoundFactoryInstance), "activeSounds"), (typeof(ObjectFactory), "objectFactories"),
				(typeof(ObjectFactory), "_prototypes"), (typeof(ObjectFactory), "_pool"), (typeof(ObjectFactory), "proxies"), (typeof(BBJuice), "loggedJuices"), (typeof(ObjectRegistry), "_instance") })
			{
				SetStatic(pair.Item1, pair.Item2, null);
			}
		}

		/// A listener, an object factory and a sound factory whose sources come from a pooled prefab.
		static void BuildSoundScene(params SoundFactoryPrototype[] prototypes)
		{
			// The object factory is built alongside because sound sources are pooled copies of the
			// Source prefab; the two channels are SoundFX and Music, both at volume 1.
			Engine.Build(() =>
			{
				new GameObject("Listener").AddComponent<AudioListener>();
				var objects = new GameObject("Objects").AddComponent<ObjectFactory>();
				objects.categories = new List<string> { "Default" };
				var source = new GameObject("Source");
				source.AddComponent<AudioSource>();
				Engine.MakePrefab(source);
				var factory = new GameObject("Sounds").AddComponent<SoundFactory>();
				factory.channels = new List<SoundFactoryChannel> { new SoundFactoryChannel("SoundFX", "soundfx", 1f), new SoundFactoryChannel("Music", "music", 1f) };
				factory.factoryPrototypes = new List<SoundFactoryPrototype>(prototypes);
				factory.defaultSourcePrefab = source.GetComponent<AudioSource>();
			});
		}

		/// <summary>
		/// Wraps a prefab carrying SystemsReceiver, so spawn and recycle calls are logged; the
		/// defaults are a count of 0 with IgnoreMaxCount, and the limit tests pass both.
		/// </summary>
		static ObjectFactory.ObjectFactoryPrototype Pooled(string name, int maxCount = 0, ObjectFactory.MaxCountBehaviour behaviour = ObjectFactory.MaxCountBehaviour.IgnoreMaxCount)
		{
			var go = new GameObject(name);
			go.AddComponent<SystemsReceiver>();
			Engine.MakePrefab(go);
			return new ObjectFactory.ObjectFactoryPrototype(go) { isPrefab = true, maxCount = maxCount, maxCountBehaviour = behaviour };
		}

		static void BuildObjectFactory(params ObjectFactory.ObjectFactoryPrototype[] prototypes)
		{
			Engine.Build(() =>
			{
				var factory = new GameObject("Objects").AddComponent<ObjectFactory>();
				factory.categories = new List<string> { "Default" };
				factory.factoryPrototypes = new List<ObjectFactory.ObjectFactoryPrototype>(prototypes);
			});
		}

		static SoundFactoryPrototype Sound(string name, float seconds)
		{
			var prototype = new SoundFactoryPrototype { name = name, channel = "SoundFX" };
			// Mono at 44100 Hz with seconds × 44100 samples, so Sound("jump", 0.5f) has 22050
			// samples, half a second, which the lifetime checks below rely on.
			prototype.clips.Add(AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false));
			return prototype;
		}

		[Fact]
		public void S2_MessagesReachListenersReceiversAndMachines()
		{
			// Messenger: typed listeners run by order until one uses the message; a posted signal
			// reaches only the listeners of that signal.
			var log = new List<string>();
			Action<MessageCharacterSwitch> late = m => log.Add("late");
			Action<MessageCharacterSwitch> early = m => { log.Add("early " + m.character); m.Use(); };
			// late is added first with order 1 and early second with order 0; early still runs
			// first and calls Use, so late never logs.
			Messenger.AddListener(late, 1);
			Messenger.AddListener(early, 0);
			MessageCharacterSwitch.Send(CharacterType.Monkey);
			int wanted = Messenger.SignalHash("TestWanted"), other = Messenger.SignalHash("TestOther");
			Messenger.AddListener(wanted, s => log.Add("signal"));
			Messenger.Post(other);
			Messenger.Post(wanted);
			Assert.Equal(new[] { "early Monkey", "signal" }, log);

			// TriggerMessage posts upwards from its receiver when a body enters its trigger, then
			// removes itself; InitializationMessage posts with its parameter at Start.
			SystemsReceiver parent = null, initReceiver = null;
			GameObject trigger = null;
			Engine.Build(() =>
			{
				parent = new GameObject("Parent").AddComponent<SystemsReceiver>();
				var child = new GameObject("Child");
				child.transform.parent = parent.transform;
				trigger = new GameObject("Trigger");
				// The trigger is a unit box at the origin and the body starts at x 5, outside it,
				// so nothing is sent until the body is moved in.
				trigger.AddComponent<BoxCollider>().isTrigger = true;
				trigger.AddComponent<TriggerMessage>().triggers = new[]
				{
					new TriggerMessage.TriggerInfo { delivery = bbMessageDelivery.SendMessageUpwards, receiver = child, message = "Hello" }
				};
				var body = new GameObject("Body");
				body.transform.position = new Vector3(5f, 0f, 0f);
				body.AddComponent<BoxCollider>();
				body.AddComponent<Rigidbody>().useGravity = false;
				initReceiver = new GameObject("Init").AddComponent<SystemsReceiver>();
				InitializationMessage.Add(initReceiver.gameObject, bbInitializationEvent.Start, bbMessageDelivery.SendMessage, "Greet", "you");
			});
			Engine.RunFrames(2);
			Assert.Empty(parent.got);
			Assert.Equal(new[] { "Greet you" }, initReceiver.got);
			Assert.Null(initReceiver.GetComponent<InitializationMessage>());
			GameObject.Find("Body").transform.position = Vector3.zero;
			Engine.RunFrames(2);
			Assert.Equal(new[] { "Hello" }, parent.got);
			Assert.True(trigger == null);

			// A click on an EventSignalBroadcast broadcasts its signal and argument to started machines.
			int go = EventSignal.Define("TestBroadcastGo", 1);
			var hsm = new Hsm("Broadcast");
			IState idle = hsm.Root.CreateState("Idle");
			IState done = hsm.Root.CreateState("Done");
			string arg = null;
			// The transition's action reads the string argument of the event that fired it.
			idle.CreateTransition(go, done, () => arg = ((HsmEvent<string>)hsm.CurrentEvent).Arg);
			hsm.Start();
			var button = new GameObject("Button").AddComponent<EventSignalBroadcast>();
			Set(button, "_signal", go);
			button.eventArg = "play";
			EventSystem.Click(button.gameObject);
			Assert.True(done.Active);
			Assert.Equal("play", arg);
			hsm.Stop();
		}

		[Fact]
		public void S4_JuiceAskedBeforeStartMovesABodyKinematicallyAndCallsBack()
		{
			var box = new GameObject("Box");
			var body = box.AddComponent<Rigidbody>();
			var calls = new List<string>();
			// Asked before any frame has run: a smoothstep move to x 2 over 0.5 s with an event at
			// 0.1 s and an end callback, plus a scale and a rotation over the same time.
			BBJuice.MoveTo(box, new Vector3(2f, 0f, 0f), 0.5f, BBJuice.Options.TweenSmoothStep().EventAbsolute(0.1f, o => calls.Add("event")).CallbackEnd(o => calls.Add("moved")));
			box.ScaleTo(Vector3.one * 2f, 0.5f, BBJuice.Options);
			BBJuice.RotateTo(box, new Vector3(0f, 90f, 0f), 0.5f);
			var shaken = new GameObject("Shaken");
			BBJuice.RumblePosition(shaken, Vector3.one, 0.3f);
			BBJuice.NextThink(0.25f, () => calls.Add("think"));
			// After 15 frames the move is partway, x 0.5 to 1.5, the body is kinematic while
			// juiced, and only the 0.1 s event and the 0.25 s think have fired.
			Engine.RunFrames(15);
			Assert.NotEqual(Vector3.zero, shaken.transform.position);
			Assert.True(body.isKinematic);
			Assert.True(BBJuice.IsJuicing(box));
			Assert.InRange(box.transform.position.x, 0.5f, 1.5f);
			Assert.Equal(0f, box.transform.position.y);
			Assert.Equal(new[] { "event", "think" }, calls);
			// 20 more frames pass the 0.5 s end: the body is back under physics, the end callback
			// came last, and the rumble is back at zero.
			Engine.RunFrames(20);
			Assert.False(body.isKinematic);
			Assert.False(BBJuice.IsJuicing());
			Assert.Equal(new[] { "event", "think", "moved" }, calls);
			Assert.Equal(Vector3.zero, shaken.transform.position);
			Assert.Equal(90f, box.transform.eulerAngles.y, 3);
			Assert.Equal(2f, box.transform.position.x, 2);
			Assert.Equal(2f, box.transform.localScale.y, 4);

			// A move that is stopped gives the body back to physics.
			BBJuice.MoveTo(box, Vector3.zero, 0.5f);
			Engine.RunFrames(5);
			Assert.True(body.isKinematic);
			// StopAll returns how many juices it stopped on the object, here the one move.
			Assert.Equal(1, BBJuice.StopAll(box));
			Engine.RunFrames(2);
			Assert.False(body.isKinematic);
		}

		[Fact]
		public void JuiceLoopsPingPongsAndStopsOnCancelStopOrSkip()
		{
			object looped = new object(), ponged = new object(), cancelled = new object(), stopped = new object(), skipped = new object();
			var log = new List<string>();
			float pong = 0f, pongMax = 0f, skip = 0f;
			bool cancel = false;
			// The three 1 s juices are ended after 10 frames by the cancel condition, StopAll and
			// SkipAll; the looping and ping-pong ones each run 0.5 s twice.
			BBJuice.Juice(looped, t => { }, 0.5f, BBJuice.Options.Loop(2).CallbackLoop(o => log.Add("loop")).CallbackEnd(o => log.Add("loop end")));
			BBJuice.Juice(ponged, t => { pong = t; pongMax = Mathf.Max(pongMax, t); }, 0.5f, BBJuice.Options.PingPong(2).CallbackEnd(o => log.Add("pong end")));
			BBJuice.Juice(cancelled, t => { }, 1f, BBJuice.Options.CancelOn(() => cancel).CallbackEnd(o => log.Add("cancel end")).CallbackStopped(o => log.Add("cancelled")));
			BBJuice.Juice(stopped, t => { }, 1f, BBJuice.Options.CallbackEnd(o => log.Add("stop end")).CallbackStopped(o => log.Add("stopped")));
			BBJuice.Juice(skipped, t => skip = t, 1f, BBJuice.Options.CallbackEnd(o => log.Add("skip end")));
			Engine.RunFrames(10);
			cancel = true;
			Assert.Equal(1, BBJuice.StopAll(stopped));
			Assert.Equal(1, BBJuice.SkipAll(skipped));
			Engine.RunFrames(2);
			Assert.Equal(1f, skip);
			// cancelled precedes stopped although StopAll came after cancel was set, and nothing
			// was logged at the calls, so these callbacks arrive in the following frames; the skip
			// also set its value to 1.
			Assert.Equal(new[] { "cancelled", "stopped", "skip end" }, log);
			Assert.False(BBJuice.IsJuicing(cancelled) || BBJuice.IsJuicing(stopped) || BBJuice.IsJuicing(skipped));
			log.Clear();
			Engine.RunFrames(60);
			// Two loops give one loop callback before the end; the ping-pong reached 1 and
			// finished back at 0.
			Assert.Equal(new[] { "loop", "loop end", "pong end" }, log);
			Assert.Equal(1f, pongMax);
			Assert.Equal(0f, pong);
		}

		[Fact]
		public void S5_SoundsPlayByNameTakeChannelVolumeAndAreRecycledWhenDone()
		{
			BuildSoundScene(Sound("jump", 0.5f), Sound("buttonClick", 0.1f), Sound("wind", 0.5f), Sound("hum", 1f));
			SoundFactorySpawner spawner = null;
			GameObject button = null;
			MultiPointSoundSource multi = null;
			Engine.Build(() =>
			{
				var line = new GameObject("Line").AddComponent<SoundFactoryAudioLine>();
				Set(line, "_soundPrototype", "hum");
				line.loop = line.playOnStart = true;
				line.worldPoint1 = new Vector3(-10f, 0f, 0f);
				line.worldPoint2 = new Vector3(10f, 0f, 0f);
				multi = new GameObject("Multi").AddComponent<MultiPointSoundSource>();
				Set(multi, "_soundPrototype", "hum");
				multi.playOnStart = true;
				multi.points.Add(new GameObject("Far").transform);
				multi.points[0].position = new Vector3(0f, 0f, 20f);
				multi.points.Add(new GameObject("Near").transform);
				multi.points[1].position = new Vector3(4f, 0f, 2f);
				spawner = new GameObject("Spawner").AddComponent<SoundFactorySpawner>();
				Set(spawner, "_audioName", "wind");
				Set(spawner, "_spawnType", SoundFactorySpawnType.Start);
				Set(spawner, "_volume", 1f);
				Set(spawner, "_playLoop", true);
				Set(spawner, "_loops", 3);
				Set(spawner, "_startFade", new SoundFactorySpawner.FadeSettings());
				Set(spawner, "_disableFade", new SoundFactorySpawner.FadeSettings());
				button = new GameObject("Button");
				button.AddComponent<ButtonSoundFactory>();
			});
			// The handle's 0.8 times the SoundFX channel's 0.5, set after Play, gives the 0.4
			// checked below.
			SoundFactoryHandle jump = SoundFactory.Prefetch("jump").SetVolume(0.8f).Play();
			SoundFactory.SetVolume("SoundFX", 0.5f);
			EventSystem.Click(button);
			Engine.RunFrames(3);
			Assert.Equal("SF_SPAWNED", jump.status);
			Assert.Equal(SoundFactoryInstanceState.Playing, jump.instance.state);
			Assert.Equal(0.4f, jump.instance.source.volume, 4);
			Assert.True(SoundFactory.GetPrototype("buttonClick").instances[0].isPlaying);
			SoundFactoryInstance wind = SoundFactory.GetPrototype("wind").instances[0];
			Assert.True(wind.source.loop);

			// A line source sits at the point of its line nearest the listener, a multi-point one at
			// its nearest point; a fade to silence removes the sound.
			SoundFactory.Listener.transform.position = new Vector3(3f, 5f, 0f);
			Engine.RunFrames(1);
			List<SoundFactoryInstance> hums = SoundFactory.GetPrototype("hum").instances;
			// The line runs along x from -10 to 10 and the listener is at (3, 5, 0), so its
			// nearest point is (3, 0, 0); (4, 0, 2) is about 5.5 away against about 20.8 for (0,
			// 0, 20).
			Assert.Equal(new Vector3(3f, 0f, 0f), hums[0].transform.position);
			Assert.Equal(new Vector3(4f, 0f, 2f), multi.Handle.instance.transform.position);
			multi.Handle.Fade(0f, 0.2f, true);

			// The one-shot goes back to the pool at the clip's end; the spawner's sound loops three times.
			Engine.RunFrames(30);
			// The 0.5 s jump clip has ended, so its object is pooled and inactive; the faded hum
			// is inactive at volume 0.
			Assert.Equal(ObjectFactoryInstanceState.Pooled, jump.instance.GetComponent<ObjectFactoryInstance>().state);
			Assert.False(jump.instance.gameObject.activeSelf);
			Assert.True(wind.isPlaying);
			Assert.False(multi.Handle.instance.gameObject.activeSelf);
			Assert.Equal(0f, multi.Handle.instance.Volume);
			// Three loops of the 0.5 s wind clip, 1.5 s, are over, and prefetching jump reuses the
			// pooled instance.
			Engine.RunFrames(60);
			Assert.False(wind.gameObject.activeSelf);
			Assert.Same(jump.instance, SoundFactory.Prefetch("jump").instance);

			// With a reverb filter the decay is waited out after the clip: 1 s of hum and 0.5 s of tail.
			SoundFactoryHandle echo = SoundFactory.Prefetch("hum");
			echo.instance.gameObject.AddComponent<AudioReverbFilter>().decayTime = 0.5f;
			echo.Play();
			// 75 frames fall inside the 1.5 s of clip plus decay, and 105 frames fall past it.
			Engine.RunFrames(75);
			Assert.True(echo.instance.gameObject.activeSelf);
			Engine.RunFrames(30);
			Assert.False(echo.instance.gameObject.activeSelf);

			// Played on an inactive object, a sound starts no lifetime watcher and logs no error.
			var errors = new List<string>();
			Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Error) errors.Add(text); });
			SoundFactoryHandle idle = SoundFactory.Prefetch("jump");
			idle.instance.gameObject.SetActive(false);
			idle.instance.Play();
			Application.RegisterLogCallback(null);
			Assert.Empty(errors);
		}

		[Fact]
		public void SoundsKeepConcurrencyAndSpacingLimitsAndReportTheirState()
		{
			SoundFactoryPrototype step = Sound("step", 0.2f), hit = Sound("hit", 1f);
			// step may play twice at once, and a hit must come at least 0.5 s after the previous
			// one.
			step.maxConcurrent = 2;
			hit.minTimeDifference = 0.5f;
			BuildSoundScene(step, hit);
			Assert.Equal("SF_NO_PROTOTYPE", SoundFactory.Prefetch("missing").status);

			// Two steps at once are allowed, a third is refused until one has finished and gone back to the pool.
			SoundFactory.Prefetch("step").Play();
			SoundFactory.Prefetch("step").Play();
			SoundFactoryHandle third = SoundFactory.Prefetch("step");
			Assert.Equal("SF_MAX_CONCURRENT", third.status);
			Assert.False(third.Valid());
			// The 0.2 s steps have ended and returned to the pool within 40 frames, so a new one
			// spawns.
			Engine.RunFrames(40);
			Assert.Equal("SF_SPAWNED", SoundFactory.Prefetch("step").Play().status);

			// A hit within half a second of the last one is refused.
			SoundFactoryHandle first = SoundFactory.Prefetch("hit").Play();
			Engine.RunFrames(10);
			Assert.Equal("SF_OVERSPAWN_TIME", SoundFactory.Prefetch("hit").status);
			// Pausing the source directly shows up in the instance state, and Stop moves it to
			// Stopped.
			first.instance.source.Pause();
			Assert.Equal(SoundFactoryInstanceState.Paused, first.instance.state);
			first.Stop();
			Assert.Equal(SoundFactoryInstanceState.Stopped, first.instance.state);
			Engine.RunFrames(21);
			// 31 frames after the first hit pass the 0.5 s spacing; this handle is only checked
			// and never played.
			Assert.Equal("SF_SPAWNED", SoundFactory.Prefetch("hit").status);

			// A bare clip plays through the dynamic factory, on the first channel.
			SoundFactory.SetVolume("SoundFX", 0.5f);
			// 4410 samples at 44100 Hz make a 0.1 s clip with no prototype; its volume of 0.5
			// matches the SoundFX channel.
			SoundFactoryHandle clip = SoundFactory.Prefetch(AudioClip.Create("bare", 4410, 1, 44100, false)).Play();
			Engine.RunFrames(2);
			Assert.True(clip.IsPlaying);
			Assert.Equal(0.5f, clip.instance.source.volume);
		}

		[Fact]
		public void S6_PooledObjectsSpawnByNameAndVariantAndGoBackToThePool()
		{
			ObjectFactory.ObjectFactoryPrototype crate = Pooled("Crate"), barrel = Pooled("Barrel"), puff = Pooled("Puff");
			// prespawn 2 fills the Crate pool at build time, which the count check after the build
			// relies on.
			crate.prespawn = 2;
			var system = puff.gameObject.AddComponent<ParticleSystem>();
			system.loop = false;
			system.duration = 0.5f;
			system.startLifetime = 0.25f;
			puff.gameObject.AddComponent<ParticleHandler>();
			RegisterObjectSpawner spawner = null;
			Engine.Build(() =>
			{
				var factory = new GameObject("Objects").AddComponent<ObjectFactory>();
				factory.categories = new List<string> { "Default" };
				factory.factoryPrototypes = new List<ObjectFactory.ObjectFactoryPrototype> { crate, barrel, puff };
				// Crate has weight 1 and Barrel weight 0, so the weighted pick below yields Crate
				// and Barrel is reached by index 1.
				factory.objectProxies = new List<ObjectFactory.ObjectProxy>
				{
					new ObjectFactory.ObjectProxy { name = "Props", factoryPrototypes = new List<ObjectFactory.ObjectProxy.ObjectProxyItem>
					{
						new ObjectFactory.ObjectProxy.ObjectProxyItem { prototypeName = "Crate", weight = 1f },
						new ObjectFactory.ObjectProxy.ObjectProxyItem { prototypeName = "Barrel", weight = 0f }
					} }
				};
				var registry = ScriptableObject.CreateInstance<ObjectRegistry>();
				registry.registers = new[] { new ObjectRegistry.ObjectRegister("Barrels") { variants = new[] { new ObjectRegistry.ObjectVariant(barrel.gameObject) } } };
				spawner = new GameObject("Spawner").AddComponent<RegisterObjectSpawner>();
				spawner.transform.position = new Vector3(3f, 1f, 0f);
				spawner.objectName = "Barrels";
				spawner.action = RegisterObjectSpawner.Action.AddAsChild;
				// The spawner adds its barrel as a child and then removes its own component,
				// checked by spawner == null below.
				spawner.postAction = RegisterObjectSpawner.PostAction.RemoveComponent;
			});
			Assert.Equal(2, ObjectFactory.Pool["Crate"].Count);

			// By name: a prespawned copy comes out at the asked position and hears OnSpawn, then OnRecycle.
			GameObject one = ObjectFactory.Prefetch("Crate").Position(Vector3.up).Spawn();
			var receiver = one.GetComponent<SystemsReceiver>();
			Assert.True(one.activeInHierarchy);
			Assert.Equal(Vector3.up, one.transform.position);
			Assert.Same(ObjectFactory.Pool["Crate"][0].gameObject, one);
			ObjectFactory.Recycle(one);
			Assert.False(one.activeSelf);
			Assert.Equal(new[] { "spawn", "recycle" }, receiver.got);

			// A proxy picks its variants by weight, or by index; a timed recycle waits its time.
			Assert.Equal("Crate(Clone)", ObjectFactory.Prefetch("Props").Spawn().gameObject.name);
			GameObject b = ObjectFactory.Prefetch("Props", 1).Spawn();
			Assert.Equal("Barrel(Clone)", b.name);
			// 24 frames fall short of the 0.5 s delay and 32 frames pass it.
			ObjectFactory.Recycle(b, 0.5f);
			Engine.RunFrames(24);
			Assert.True(b.activeSelf);
			Engine.RunFrames(8);
			Assert.False(b.activeSelf);

			// The registry spawner put a barrel under itself; a particle puff goes back once its system has stopped.
			Transform placed = spawner.transform.GetChild(0);
			Assert.Equal("Barrel(Clone)", placed.name);
			Assert.Equal(new Vector3(3f, 1f, 0f), placed.position);
			Assert.True(spawner == null);
			GameObject p = ObjectFactory.Prefetch("Puff").Spawn();
			Engine.RunFrames(20);
			Assert.True(p.activeSelf);
			Assert.True(p.GetComponent<ParticleSystem>().particleCount > 0);
			Engine.RunFrames(40);
			// By now the 0.5 s duration plus 0.25 s particle lifetime have run out and the puff is
			// back in the pool.
			Assert.False(p.activeSelf);
		}

		[Fact]
		public void PoolsKeepTheirMaxCountPoliciesPrespawnAndTimedRecycles()
		{
			// One prototype per policy: Bullet stops at 2, Spark reuses its oldest past 2, and
			// Boss is a singleton; Dust has no limit but is prespawned with Initialize.
			ObjectFactory.ObjectFactoryPrototype bullet = Pooled("Bullet", 2, ObjectFactory.MaxCountBehaviour.StopSpawning),
				spark = Pooled("Spark", 2, ObjectFactory.MaxCountBehaviour.RecycleOldest),
				boss = Pooled("Boss", 1, ObjectFactory.MaxCountBehaviour.Singleton),
				dust = Pooled("Dust");
			dust.prespawn = 1;
			dust.prespawnType = ObjectFactoryPrespawnType.Initialize;
			BuildObjectFactory(bullet, spark, boss, dust);
			var dustReceiver = ObjectFactory.Pool["Dust"][0].GetComponent<SystemsReceiver>();
			Assert.True(dustReceiver.gameObject.activeSelf);
			Engine.RunFrames(2);
			// The Initialize copy is active at build and goes back within 2 frames, hearing
			// OnRecycle but no OnSpawn.
			Assert.False(dustReceiver.gameObject.activeSelf);
			Assert.Equal(new[] { "recycle" }, dustReceiver.got);

			ObjectFactory.Prefetch("Bullet").Spawn();
			ObjectFactory.Prefetch("Bullet").Spawn();
			Assert.False(ObjectFactory.Prefetch("Bullet").Spawn().Valid);
			GameObject oldest = ObjectFactory.Prefetch("Spark").Spawn();
			// The frame between the two sparks makes the first clearly the oldest, and the third
			// spawn takes it over.
			Engine.RunFrames(1);
			ObjectFactory.Prefetch("Spark").Spawn();
			Assert.Same(oldest, ObjectFactory.Prefetch("Spark").Spawn().gameObject);
			GameObject theBoss = ObjectFactory.Prefetch("Boss").Spawn();
			Assert.Same(theBoss, ObjectFactory.Prefetch("Boss").Spawn().gameObject);

			// A second timed recycle replaces the first, and a cancelled one never comes.
			ObjectFactory.Recycle(theBoss, 0.2f);
			ObjectFactory.Recycle(theBoss, 0.5f);
			ObjectFactory.Recycle(oldest, 0.2f);
			ObjectFactory.CancelTimedRecycle(oldest);
			// 18 frames pass the replaced 0.2 s delay but not 0.5 s, so the boss stays active; 32
			// frames pass 0.5 s, and the cancelled spark stays.
			Engine.RunFrames(18);
			Assert.True(theBoss.activeSelf);
			Engine.RunFrames(14);
			Assert.False(theBoss.activeSelf);
			Assert.True(oldest.activeSelf);
		}

		[Fact]
		public void S3_ProfileJsonIsWrittenParsedBackAndRead()
		{
			// Written where the decimal separator is a comma, numbers still come out as JSON numbers.
			CultureInfo culture = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
			comma.NumberFormat.NumberDecimalSeparator = ",";
			CultureInfo.CurrentCulture = comma;
			var profile = new Profile();
			// The quotes in the name test string escaping through the round trip.
			profile.username = "Zed \"Z\" Smith";
			profile.metrics.Set("jumps", 2.5f);
			profile.levelTimes.Set("Level1", 61.25f);
			profile.stars.Set("Level1", 3);
			profile.unlockedLevels.Add(2);
			profile.seenTutorials.Add("jump");
			string text = profile.ToJsonObject().ToString();
			// The culture is restored before parsing, so the text is read under the test's usual
			// culture.
			CultureInfo.CurrentCulture = culture;

			JsonElement parsed = Json.DeserializeToElement(text);
			Assert.Equal(text, parsed.ToString());
			// nextLevel, never set here, is written as -1.
			Assert.Equal(-1, parsed.AsJsonObject().Get("nextLevel", 0));
			var back = new Profile();
			back.FromJsonObject(parsed.AsJsonObject());
			Assert.Equal("Zed \"Z\" Smith", back.username);
			Assert.Equal(2.5f, back.metrics.metrics["jumps"]);
			Assert.Equal(61.25f, back.levelTimes.metrics["Level1"]);
			Assert.Equal(3, back.stars.metrics["Level1"]);
			// The test never adds 0, so the 0 in the read list comes from Profile itself.
			Assert.Equal(new[] { 0, 2 }, back.unlockedLevels);
			Assert.Equal(new[] { "jump" }, back.seenTutorials);
			Assert.True(back.firstTimeRun);
		}

		[Fact]
		public void JsonReadsArraysNullsAndCurvesAndRefusesBadText()
		{
			// Spaces around tokens are accepted; big, 12345678901, exceeds the int range and is
			// read as a long.
			JsonObject obj = Json.DeserializeToElement(" { \"grid\" : [ [1, 2], [], [3.5, -4e3] ], \"names\": [\"a\", null], \"gone\": null, \"big\": 12345678901 } ").AsJsonObject();
			JsonArray grid = obj["grid"].AsJsonArray();
			Assert.Equal(new[] { 1, 2 }, grid[0].AsJsonArray().AsIntArray());
			Assert.Equal(0, grid[1].AsJsonArray().Count);
			Assert.Equal(new[] { 3.5f, -4000f }, grid[2].AsJsonArray().AsFloatArray());
			// A null inside a string array stays null, and a null value gives back the supplied
			// default.
			Assert.Equal(new[] { "a", null }, obj.Get("names", new string[0]));
			Assert.True(obj["gone"].IsJsonNull);
			Assert.Equal("fallback", obj.Get("gone", "fallback"));
			Assert.Equal(12345678901L, obj.Get("big", 0L));
			// Output is compact, with -4e3 written as -4000.
			Assert.Equal("{\"grid\":[[1,2],[],[3.5,-4000]],\"names\":[\"a\",null],\"gone\":null,\"big\":12345678901}", obj.ToString());
			int[] fallback = { 9 };
			// names cannot be read as ints, so the same fallback array instance comes back.
			Assert.Same(fallback, obj.Get("names", fallback));

			// A curve goes out as its keys and comes back evaluating the same.
			AnimationCurve curve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 2f), new Keyframe(0.5f, 1f, 0f, 0f), new Keyframe(1f, 0.25f, -1f, 0f));
			// The cast wraps the curve for writing; assigning the read wrapper to an
			// AnimationCurve converts it back.
			string curveText = ((JsonAnimationCurve)curve).ToJsonObject().ToString();
			var read = new JsonAnimationCurve();
			read.FromJsonObject(Json.DeserializeToElement(curveText).AsJsonObject());
			AnimationCurve copy = read;
			Assert.Equal(3, copy.keys.Length);
			Assert.Equal(curve.Evaluate(0.3f), copy.Evaluate(0.3f));
			Assert.Equal(curve.Evaluate(0.8f), copy.Evaluate(0.8f));

			// Each text is malformed in one way: empty text, an unclosed object, array or string,
			// a missing colon, an unquoted key, a trailing comma, a partial literal, text after
			// the value, or a missing comma.
			foreach (string bad in new[] { "", "{\"a\":1", "[1,2", "{\"a\" 1}", "{a:1}", "[1,]", "\"open", "tru", "{} x", "[1 2]" })
			{
				Assert.Throws<FormatException>(() => Json.DeserializeToElement(bad));
			}
		}
	}
}
