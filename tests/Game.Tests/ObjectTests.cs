using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Scenes;
using static Game.Tests.TestScene;

namespace Game.Tests
{
	/// Buffs and level objects (jobs P8, P9, P12), each placed with a character or a body in a small scene.
	public class ObjectTests : TestWorld
	{
		// --- scene pieces, wired as the scripts' fields require ---

		// A thin layer on top of the ground, from x0 to x1 (separate boxes side by side would stop a walker).
		static T Layer<T>(string name, float x0, float x1) where T : Component
		{
			return Box<T>(name, new Vector3((x0 + x1) * 0.5f, -0.01f, 0f), new Vector3(x1 - x0, 0.02f, 4f), false);
		}

		// Profile, sounds, a camera with the player's input, and the placeholder prefabs the objects spawn.
		static void Basics()
		{
			Services();
			var factory = Objects("WallHitEffect");
			foreach (string n in new[] { "Ice", "Mud", "Bubble" })
			{
				// The ice and mud blocks and the bubble are solid.
				var prefab = new GameObject(n);
				if (n == "Bubble") prefab.AddComponent<SphereCollider>().gameObject.AddComponent<Bubble>();
				else prefab.AddComponent<BoxCollider>().size = Vector3.one * 2f;
				factory.factoryPrototypes.Add(new ObjectFactory.ObjectFactoryPrototype(Engine.MakePrefab(prefab)));
			}
		}

		// The host's character, sliding on where the key is let go.
		static JBCharacter Walker(string name, CharacterType type, float y)
		{
			JBCharacter c = Character<JBCharacter>(name, type, new Vector3(0f, y, 0f));
			Set(c.controller, "_groundedDampingStatic", -1f);
			return c;
		}

		static T Level<T>(Func<T> build)
		{
			T made = default(T);
			Play(() =>
			{
				Basics();
				made = build();
			});
			return made;
		}

		// --- P8 buffs ---

		[Fact]
		public void P8_StationsAndSurfacesBuffTheCharacterAndPurgingUndoesIt()
		{
			ScaleBuffStation scale = null;
			BubbleBuffStation bubble = null;
			PurgeBuffs wash = null;
			JBCharacter c = Level(() =>
			{
				Ground(-10f, 60f);
				scale = Box<ScaleBuffStation>("ScaleStation", new Vector3(3f, 1f, 0f), new Vector3(1f, 2f, 4f), true);
				Set(scale, "_animator", scale.gameObject.AddComponent<Animator>());
				Set(scale, "pickupGraphic", Obj("Pickup", scale.transform, Vector3.zero));
				Box<PurgeBuffs>("Shower", new Vector3(8f, 1f, 0f), new Vector3(1f, 2f, 4f), true);
				bubble = Box<BubbleBuffStation>("BubbleStation", new Vector3(12f, 1f, 0f), new Vector3(1f, 2f, 4f), true);
				Set(bubble, "animator", bubble.gameObject.AddComponent<Animator>());
				Box<PurgeBuffs>("Thorns", new Vector3(20f, 6f, 0f), new Vector3(40f, 1f, 4f), true);
				var mud = Layer<BuffOnCollision>("Mud", 18f, 22f);
				mud.buff = "muddy";
				mud.buffOnExit = "mud";
				mud.removeEnterBuffOnExit = true;
				Layer<BuffOnCollision>("Ice", 50f, 54f);
				wash = Box<PurgeBuffs>("Wash", Vector3.zero, new Vector3(4f, 20f, 4f), true);
				wash.gameObject.SetActive(false);
				JBCharacter h = Character<JBCharacter>("Ant", CharacterType.Ant, new Vector3(0f, 0.5f, 0f));
				h.graphic = h.transform.Find("AntGraphic").gameObject.AddComponent<MeshRenderer>();
				h.graphic.sharedMaterial = new Material("Shader \"Character\" { }");
				return h;
			});

			var errors = new List<string>();
			Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Exception) errors.Add(text); });

			// Shrunk at the scale station, which stays in use until a shower washes the buff off.
			Walk(KeyCode.D, 30);
			Assert.True(c.HasBuff<ScaleBuff>());
			Assert.InRange(c.transform.localScale.x, 0.49f, 0.51f);
			Assert.Contains("scale", c.ignoreBuffs);
			Assert.True(scale.InUse);
			Walk(KeyCode.D, 30);
			Assert.True(c.transform.position.x > 9f);
			Assert.Empty(c.BuffList);
			Assert.InRange(c.transform.localScale.x, 0.99f, 1.01f);
			Assert.False(scale.InUse);

			// The bubble floats the character up until thorns pop it, and it falls back.
			Walk(KeyCode.D, 20);
			Assert.True(c.HasBuff<BubbleBuff>());
			Assert.True(c.controller.gravityScale < 0f);
			Assert.True(bubble.InUse);
			Engine.RunFrames(120);
			Assert.False(c.HasBuff<BubbleBuff>());
			Assert.Equal(1f, c.controller.gravityScale);
			Assert.False(bubble.InUse);
			Engine.RunFrames(120);
			Assert.InRange(c.transform.position.y, 0.4f, 0.6f);

			// Muddy in the mud; leaving it, the mud sets 2 s later and holds the character.
			c.transform.position = new Vector3(14f, 0.5f, 0f);
			Input.SetKey(KeyCode.D, true);
			while (c.transform.position.x < 20f) Engine.RunFrames(1);
			Assert.True(c.HasBuff<MuddyBuff>());
			Walk(KeyCode.D, 30);
			Assert.True(c.transform.position.x > 22.5f);
			Assert.False(c.HasBuff<MuddyBuff>());
			Assert.True(c.HasBuff<MudBuff>());
			Assert.True(c.controller.inputEnabled);
			Engine.RunFrames(120);
			Assert.False(c.controller.inputEnabled);
			Assert.Contains("mud", c.ignoreBuffs);

			// Washing takes the mud off and frees the character.
			wash.transform.position = c.transform.position;
			wash.gameObject.SetActive(true);
			Engine.RunFrames(30);
			Assert.Empty(c.BuffList);
			Assert.True(c.controller.inputEnabled);
			Assert.DoesNotContain("mud", c.ignoreBuffs);

			// Ice on the ground freezes the character in a block of ice.
			c.transform.position = new Vector3(48f, 0.5f, 0f);
			c.GetComponent<Rigidbody>().velocity = Vector3.zero;
			Walk(KeyCode.D, 40);
			Assert.True(c.HasBuff<FreezeBuff>());
			Assert.False(c.controller.inputEnabled);
			Assert.Contains("freeze", c.ignoreBuffs);
			Assert.Contains(c.GetComponentsInChildren<Transform>(true), t => t.name.StartsWith("Ice"));
			Application.RegisterLogCallback(null);
			Assert.Empty(errors);
		}

		// --- P9 level objects ---

		// A particle source with its system, emitting only when told.
		static ParticleSource Particles(string name, Transform parent)
		{
			var source = Obj<ParticleSource>(name, parent, Vector3.zero);
			source.system = source.gameObject.AddComponent<ParticleSystem>();
			source.emissionEnabled = false;
			source.shape = ParticleSourceShape.Point;
			return source;
		}

		static Rigidbody Body(string name, Vector3 position, float mass, bool gravity)
		{
			var body = Box<Rigidbody>(name, position, Vector3.one, false);
			body.mass = mass;
			body.useGravity = gravity;
			return body;
		}

		static SteamVent Vent(string name, float x)
		{
			var vent = Obj<SteamVent>(name, null, new Vector3(x, 0f, 0f));
			vent.gameObject.AddComponent<Rigidbody>().isKinematic = true;
			var capsule = vent.gameObject.AddComponent<CapsuleCollider>();
			capsule.isTrigger = true;
			Set(vent, "_capsule", capsule);
			Set(vent, "_force", 30f);
			Set(vent, "_openVent", Particles("Open", vent.transform));
			Set(vent, "_closedVent", Particles("Closed", vent.transform));
			Set(vent, "_jetVent", Obj("Jet", vent.transform, Vector3.zero).AddComponent<SteamJet>());
			GameObject jet = Obj("JetForce", vent.transform, Vector3.zero);
			jet.AddComponent<Rigidbody>().isKinematic = true;
			jet.AddComponent<BoxCollider>().isTrigger = true;
			Set(vent, "_jetForce", jet.AddComponent<TriggeredForce>());
			return vent;
		}

		[Fact]
		public void P9_WaterFloatsCarriesAndSplashes_WindPushesUntilOccluded_SteamJetsUnderTheLighterLoad()
		{
			Water water = null;
			Rigidbody crate = null, balloon = null, heavy = null, light = null;
			GameObject occluder = null;
			JBCharacter c = Level(() =>
			{
				Ground(-10f, 4f);
				// A pool from x 6 to 20 whose surface is at y 0, with a current to the right.
				water = Box<Water>("Pool", new Vector3(13f, -2f, 0f), new Vector3(14f, 4f, 4f), true);
				water.depth = 2f;
				water.currentForce = 5f;
				water.currentSpeed = 3f;
				water.damping = 1f;
				water.splashSource = Particles("Splash", water.transform);
				crate = Body("Crate", new Vector3(8f, 3f, 0f), 1f, true);
				var buoyancy = crate.gameObject.AddComponent<Buoyancy>();
				buoyancy.buoyancyPoint1 = new Vector3(-0.5f, 0f, 0f);
				buoyancy.buoyancyPoint2 = new Vector3(0.5f, 0f, 0f);
				buoyancy.force = 20f;

				// Wind blowing right from x 30 to 40, and a shield waiting to be put in it.
				var wind = Box<WindArea>("Wind", new Vector3(35f, 2f, 0f), new Vector3(10f, 4f, 4f), true);
				Set(wind, "angledObject", Obj("Angled", wind.transform, Vector3.zero).transform);
				balloon = Body("Balloon", new Vector3(31f, 2f, 0f), 1f, false);
				var shield = Body("Shield", new Vector3(36f, 2f, 0f), 1f, false);
				shield.isKinematic = true;
				shield.gameObject.AddComponent<WindOccluder>();
				occluder = shield.gameObject;
				occluder.SetActive(false);

				// Two linked vents: the heavier load closes its vent and the other one jets.
				SteamVent a = Vent("VentA", 50f), b = Vent("VentB", 54f);
				Set(a, "_otherVent", b);
				Set(b, "_otherVent", a);
				heavy = Body("Heavy", new Vector3(50f, 1f, 0f), 5f, false);
				light = Body("Light", new Vector3(54f, 1f, 0f), 1f, false);
				// It is put on its vent a little later.
				light.gameObject.SetActive(false);
				// A lone vent under a body whose collider is on a child.
				Vent("VentC", 60f);
				var rig = Obj("Rig", null, new Vector3(60f, 1f, 0f)).AddComponent<Rigidbody>();
				rig.useGravity = false;
				Obj("Hull", rig.transform, Vector3.zero).AddComponent<BoxCollider>();
				return Walker("Ant", CharacterType.Ant, 0.5f);
			});
			var errors = new List<string>();
			Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Exception) errors.Add(text); });

			// The crate splashes in, floats at the surface and drifts with the current.
			Engine.RunFrames(30);
			light.gameObject.SetActive(true);
			Assert.True(water.splashSource.system.particleCount > 0);
			float low = 0f;
			for (int i = 0; i < 150; i++)
			{
				Engine.RunFrames(1);
				low = Mathf.Min(low, crate.position.y);
			}
			Assert.True(low > -1f);
			Assert.InRange(crate.position.y, -1f, 2.5f);
			Assert.True(crate.position.x > 9f);
			Assert.True(crate.velocity.x > 0f && crate.velocity.x < 3.5f);

			// The wind pushes the balloon until the shield stands in it.
			Assert.True(balloon.velocity.x > 0.5f);
			balloon.velocity = Vector3.zero;
			balloon.position = new Vector3(31f, 2f, 0f);
			occluder.SetActive(true);
			Engine.RunFrames(30);
			Assert.Equal(0f, balloon.velocity.x);

			// The light load is lifted by its jet; the heavy one sits on a closed vent.
			Assert.True(light.velocity.y > 1f);
			Assert.Equal(0f, heavy.velocity.y);

			// A character walking into the pool is in water.
			Walk(KeyCode.D, 40);
			Assert.True(c.controller.inWater);
			Application.RegisterLogCallback(null);
			Assert.Empty(errors);
		}

		[Fact]
		public void P9_TrampolineBouncesTheCharacterAndTheCatapultThrowsACrateToItsTarget()
		{
			Rigidbody crate = null;
			CatapultLaunch flick = null;
			Transform target = null;
			JBCharacter c = Level(() =>
			{
				Ground(-10f, 10f);
				var trampoline = Box<Trampoline>("Mushroom", new Vector3(5f, 0.25f, 0f), new Vector3(2f, 0.5f, 4f), true);
				trampoline.graphic = Obj("Graphic", trampoline.transform, Vector3.zero);

				var catapult = Box<Catapult>("Catapult", new Vector3(20f, 0.5f, 0f), new Vector3(2f, 1f, 4f), true);
				Set(catapult, "_animator", catapult.gameObject.AddComponent<Animator>());
				Set(catapult, "_graphic", Obj("Graphic", catapult.transform, Vector3.zero).transform);
				GameObject origin = Obj("Origin", catapult.transform, Vector3.zero);
				origin.transform.localPosition = new Vector3(0f, 0.5f, 0f);
				Set(catapult, "_origin", origin.transform);
				target = Obj<Transform>("Target", null, new Vector3(28f, 0f, 0f));
				Set(catapult, "_target", target);
				Set(catapult, "_height", 4f);
				flick = Obj("Arm", catapult.transform, Vector3.zero).AddComponent<CatapultLaunch>();
				flick.catapult = catapult;
				crate = Body("Crate", new Vector3(20f, 1f, 0f), 1f, true);
				return Walker("Ant", CharacterType.Ant, 0.5f);
			});

			// The catapult holds the crate on its arm until the arm flicks.
			Engine.RunFrames(30);
			Assert.True(crate.isKinematic);
			Assert.InRange(crate.position.x, 19.9f, 20.1f);
			Assert.InRange(crate.position.y, 0.9f, 1.1f);
			flick.SendMessage("Launch");
			float top = 0f, closest = float.MaxValue;
			for (int i = 0; i < 150; i++)
			{
				Engine.RunFrames(1);
				top = Mathf.Max(top, crate.position.y);
				closest = Mathf.Min(closest, (crate.position - target.position).magnitude);
			}
			Assert.InRange(top, 4.5f, 6f);
			Assert.True(closest < 0.3f);

			// The mushroom bounces the character straight up.
			Input.SetKey(KeyCode.D, true);
			top = 0f;
			for (int i = 0; i < 90; i++)
			{
				Engine.RunFrames(1);
				top = Mathf.Max(top, c.transform.position.y);
				if (c.transform.position.x > 4f) Input.SetKey(KeyCode.D, false);
			}
			Assert.True(top > 3.5f);
			Assert.InRange(c.transform.position.x, 4.5f, 5.5f);
		}

		static CrumblingPlatform Crumbling(string name, float x)
		{
			var platform = Box<CrumblingPlatform>(name, new Vector3(x, 0f, 0f), new Vector3(4f, 1f, 4f), false);
			platform.gameObject.AddComponent<MeshRenderer>();
			var wall = Obj("Wall", platform.transform, Vector3.zero).AddComponent<CrumbleWall>();
			Set(wall, "_graphic", Obj("Graphic", wall.transform, Vector3.zero).AddComponent<MeshRenderer>());
			Set(wall, "_particleSource", Particles("Debris", wall.transform));
			Set(wall, "_inactiveParticleSource", Particles("Dust", wall.transform));
			return platform;
		}

		[Fact]
		public void P9_PlatformsCrumbleAndRecover_CrushersSmash_BouldersAreRecovered()
		{
			CrumblingPlatform first = null, second = null;
			Crushable crate = null;
			Rigidbody boulder = null;
			Transform quarry = null;
			JBCharacter c = Level(() =>
			{
				first = Crumbling("First", 0f);
				second = Crumbling("Second", 6f);
				Get<List<CrumblingPlatform>>(first, "_reactorPlatforms").Add(second);

				// A falling crusher over a crate, and a boulder falling into a pit.
				Box<Crusher>("Crusher", new Vector3(50f, 4f, 0f), new Vector3(2f, 1f, 4f), false).gameObject.AddComponent<Rigidbody>();
				crate = Box<Crushable>("Crate", new Vector3(50f, 0.5f, 0f), Vector3.one, false);
				quarry = Obj<Transform>("Quarry", null, new Vector3(70f, 5f, 0f));
				var zone = Obj<RecoverZone>("RecoverZone", null, Vector3.zero);
				Set(zone, "_origin", quarry);
				boulder = Obj<Rigidbody>("Boulder", null, new Vector3(80f, 2f, 0f));
				boulder.gameObject.AddComponent<SphereCollider>();
				Set(boulder.gameObject.AddComponent<DestroyAfterCrumble>(), "_recoverZone", zone);
				Box<BoulderKillZone>("Pit", new Vector3(80f, -1f, 0f), new Vector3(4f, 1f, 4f), false);
				return Walker("Ant", CharacterType.Ant, 1.2f);
			});

			// The character lands on the first platform, which crumbles under it and takes the next one with it.
			var wall = first.GetComponentInChildren<CrumbleWall>();
			Engine.RunFrames(145);
			Assert.False(first.GetComponent<Collider>().enabled);
			Assert.False(first.GetComponent<Renderer>().enabled);
			Assert.False(Get<MeshRenderer>(wall, "_graphic").enabled);
			Assert.True(Get<ParticleSource>(wall, "_particleSource").system.particleCount > 0);
			Assert.False(c.controller.Grounded);
			Assert.True(c.transform.position.y < 0.9f);

			// A second later it is recovering, and whole again while the next one lies in pieces.
			Engine.RunFrames(120);
			Assert.True(first.GetComponent<Collider>().enabled);
			Assert.True(first.GetComponent<Renderer>().enabled);
			Assert.False(second.GetComponent<Collider>().enabled);
			Assert.True(first.IsDependable());

			// The crusher flattened the crate; the boulder fell into the pit and was put back at the quarry (x 70).
			Assert.False(crate.gameObject.activeSelf);
			Assert.True(boulder.gameObject.activeSelf);
			Assert.InRange(boulder.position.x, 69.9f, 70.1f);
		}

		// A droplet over a lamp: the light it splits leaves as a beam up its origin's up axis.
		static Droplet Droplet(string name, DropletType type, Vector3 position)
		{
			var droplet = Obj<SphereCollider>(name, null, position).gameObject.AddComponent<Droplet>();
			droplet.GetComponent<SphereCollider>().isTrigger = true;
			Set(droplet, "_type", type);
			Set(droplet, "_graphic", droplet.gameObject.AddComponent<MeshRenderer>());
			Set(droplet, "origin", Obj("Origin", droplet.transform, Vector3.zero).transform);
			droplet.mask = 1 << 8;
			var lamp = Obj<SphereCollider>(name + "Lamp", null, position + Vector3.back * 0.5f);
			lamp.gameObject.AddComponent<Rigidbody>().isKinematic = true;
			lamp.gameObject.AddComponent<LightSource>();
			return droplet;
		}

		[Fact]
		public void P9_DropletsSplitLightIntoBeamsThatBurnLogsAndLiftInRainbows_ElephantPushesRocks()
		{
			Flamable log = null, cactus = null;
			Rigidbody nest = null;
			JBCharacter c = Level(() =>
			{
				Ground(-10f, 40f);
				Droplet("Droplet", DropletType.None, new Vector3(-5f, 2f, 0f));
				log = Box<Flamable>("Log", new Vector3(-5f, 8f, 0f), new Vector3(3f, 1f, 4f), false);
				log.gameObject.layer = 8;
				log.achievementName = "logs";
				log.burnTime = 1f;
				log.graphic = log.gameObject.AddComponent<MeshRenderer>();
				log.graphic.sharedMaterial = new Material("Shader \"Wood\" { }");
				Set(log, "_fireParticleSource", Particles("Fire", log.transform));
				nest = Body("Nest", new Vector3(-5f, 9f, 0f), 1f, true);
				nest.isKinematic = true;
				log.dependants = new[] { nest.gameObject };
				cactus = Box<Flamable>("Cactus", new Vector3(-3f, 8f, 0f), Vector3.one, false);
				Set(cactus, "_fireParticleSource", Particles("Fire", cactus.transform));

				Droplet("Rainbow", DropletType.Rainbow, new Vector3(5f, -0.5f, 0f));
				Body("Rock_1", new Vector3(15f, 0.5f, 0f), 3f, false).gameObject.AddComponent<Pushable>();
				return Walker("Elephant", CharacterType.Elephant, 0.5f);
			});

			// The plain beam heats the log until it burns, warming the cactus beside it, and it burns out,
			// dropping what it held.
			Engine.RunFrames(80);
			Assert.True(Get<bool>(log, "_isOnFire"));
			Assert.Equal(1f, Profiles.CurrentProfile.metrics.metrics["fireLog"]);
			Engine.RunFrames(60);
			Assert.False(log.gameObject.activeSelf);
			Assert.False(nest.isKinematic);
			Assert.True(cactus.temperature > 0f);

			// In the rainbow beam the elephant loses its weight and is drawn to the beam, carried along it,
			// and gets its weight back on walking out.
			Input.SetKey(KeyCode.D, true);
			for (int i = 0; i < 60 && !c.HasBuff<ZeroGravityBuff>(); i++) Engine.RunFrames(1);
			Input.SetKey(KeyCode.D, false);
			Assert.Equal(0f, c.controller.gravityScale);
			Engine.RunFrames(120);
			Assert.InRange(c.transform.position.x, 4.8f, 5.2f);
			Assert.InRange(c.GetComponent<Rigidbody>().velocity.y, 0.9f, 1.1f);
			Input.SetKey(KeyCode.D, true);
			Engine.RunFrames(60);
			Assert.True(c.transform.position.x > 6f);
			Assert.False(c.HasBuff<ZeroGravityBuff>());
			Assert.Equal(1f, c.controller.gravityScale);

			// Walking on into the rock, the elephant pushes it: counted once for the achievement.
			Engine.RunFrames(60);
			Input.SetKey(KeyCode.D, false);
			Assert.Equal(1f, Profiles.CurrentProfile.metrics.metrics["elePush"]);
		}

		// --- P12 the 2D prototype pieces, as placed in a mechanics test scene ---

		static T Box2D<T>(string name, Transform parent, Vector3 position, Vector3 size, string tag) where T : Component
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.transform.localPosition = position;
			go.transform.localScale = size;
			if (tag != null) go.tag = tag;
			go.AddComponent<BoxCollider2D>();
			return typeof(T) == typeof(Transform) ? go.transform as T : go.AddComponent<T>();
		}

		static Restarter Exit(CharacterType type, Transform parent, float x)
		{
			var exit = Box2D<Restarter>("Exit" + type, parent, new Vector3(x, 0f, 0f), new Vector3(1f, 2f, 1f), null);
			exit.charType = type;
			GameObject text = Obj("Text", exit.transform, Vector3.zero);
			text.AddComponent<TextMesh>();
			text.AddComponent<MeshRenderer>();
			Obj("displayBox", exit.transform, Vector3.zero);
			return exit;
		}

		// Where a player or item is moved to, coming to rest there.
		static void Place(Transform t, Vector3 position)
		{
			t.position = position;
			t.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		}

		static TextMesh Label(string name)
		{
			return new GameObject(name).AddComponent<TextMesh>();
		}

		// Set again each time the scene is built.
		static Transform ant, hedgehog, item;
		static GroupRestarter exits;
		static CollectibleController things;
		static Restarter frogExit;
		static FallingBlock block;
		static WindAreaController windControl;
		static WindArea gust;

		static void Mechanics()
		{
			Basics();
			ant = Box2D<Transform>("Ant", null, new Vector3(0f, 50f, 0f), Vector3.one, "Player");
			ant.gameObject.AddComponent<Rigidbody2D>();
			hedgehog = Box2D<Transform>("Hedgehog", null, new Vector3(2f, 50f, 0f), Vector3.one, "Player");
			hedgehog.gameObject.AddComponent<Rigidbody2D>();
			item = Box2D<Transform>("Crate", null, new Vector3(20f, 3f, 0f), Vector3.one, "Item");
			item.gameObject.AddComponent<Rigidbody2D>();
			item.gameObject.AddComponent<PositionReset>();

			exits = Obj<GroupRestarter>("Exits", null, Vector3.zero);
			exits.mustCollectAll = true;
			exits.message = Label("Message");
			exits.message.gameObject.SetActive(false);
			Exit(CharacterType.Ant, exits.transform, 10f);
			Exit(CharacterType.Hedgehog, exits.transform, 12f);
			frogExit = Exit(CharacterType.Frog, null, 14f);

			things = Obj<CollectibleController>("Things", null, Vector3.zero);
			exits.collectibleController = things;
			things.text = Label("Got");
			Box2D<Collectible>("Thing", things.transform, new Vector3(5f, 0f, 0f), Vector3.one, null).charTypes = new[] { CharacterType.Ant };

			Box2D<DeathZone>("Pit", null, new Vector3(20f, -5f, 0f), new Vector3(10f, 2f, 1f), null);
			block = Box2D<FallingBlock>("Block", null, new Vector3(30f, 0f, 0f), Vector3.one, null);
			block.gameObject.AddComponent<MeshRenderer>();

			windControl = Obj<WindAreaController>("WindControl", null, Vector3.zero);
			gust = Box<WindArea>("Gust", new Vector3(40f, 5f, 0f), Vector3.one, true);
			Set(gust, "angledObject", gust.transform);
			var toggled = Box<WindArea>("Draught", new Vector3(44f, 5f, 0f), Vector3.one, true);
			Set(toggled, "angledObject", toggled.transform);
			var sw = Box2D<WindAreaSwitch>("Switch", windControl.transform, new Vector3(40f, 0f, 0f), Vector3.one, null);
			Set(sw, "targets", new[] { toggled });
			Set(sw, "deactivators", new[] { item });
			Set(windControl, "windAreaSwitchers", new List<WindAreaSwitch> { sw });
			Set(windControl, "windAreas", new List<GameObject> { gust.gameObject });
		}

		[Fact]
		public void P12_PrototypePiecesWorkAsPlaced()
		{
			Engine.RegisterScene("mechanicLevelLoader", () => Basics());
			Engine.RegisterScene("Mechanics", Mechanics);
			Application.LoadLevel("Mechanics");
			Engine.RunFrames(2);
			Assert.Equal("EXIT\nANT", exits.allRestarters[0].GetComponentInChildren<TextMesh>().text);
			Assert.Equal("EXIT\n DISABLED", frogExit.GetComponentInChildren<TextMesh>().text);
			Assert.False(frogExit.GetComponent<Collider2D>().enabled);
			Assert.False(things.text.gameObject.activeSelf);

			// The crate falls into the pit and is put back; pushed onto the switch it turns the wind off
			// and flips the draught, and taken off again it turns them back.
			Engine.RunFrames(120);
			Assert.InRange(item.position.y, -5f, 3f);
			var draught = GameObject.Find("Draught").GetComponent<WindArea>();
			Place(item, new Vector3(40f, 0f, 0f));
			Engine.RunFrames(1);
			Assert.False(gust.gameObject.activeSelf);
			Assert.False(draught.enabled);
			Place(item, new Vector3(20f, 3f, 0f));
			Engine.RunFrames(1);
			Assert.True(gust.gameObject.activeSelf);
			Assert.True(draught.enabled);

			// The block gives way a second after the hedgehog steps on it and is back two seconds later.
			Place(hedgehog, new Vector3(30f, 0f, 0f));
			Engine.RunFrames(70);
			Assert.False(block.GetComponent<MeshRenderer>().enabled);
			Assert.False(block.GetComponent<Collider2D>().enabled);
			Engine.RunFrames(120);
			Assert.True(block.GetComponent<MeshRenderer>().enabled);

			// Both at their exits with the thing left: they are told to collect it.
			Place(ant, new Vector3(10f, 0f, 0f));
			Place(hedgehog, new Vector3(12f, 0f, 0f));
			Engine.RunFrames(1);
			Assert.True(exits.message.gameObject.activeSelf);
			Assert.Equal("Collect all collectibles.", exits.message.text);
			Engine.RunFrames(70);
			Assert.False(exits.message.gameObject.activeSelf);

			// The ant takes the thing; back at the exits the level is left.
			Place(ant, new Vector3(5f, 0f, 0f));
			Engine.RunFrames(1);
			Assert.Equal("ANT GOT THE THING!", things.text.text);
			Assert.True(things.text.gameObject.activeSelf);
			Assert.Empty(things.collectibles);
			Place(ant, new Vector3(10f, 0f, 0f));
			Place(hedgehog, new Vector3(12f, 0f, 0f));
			Engine.RunFrames(2);
			Assert.Equal("mechanicLevelLoader", Application.loadedLevelName);

			// A player in the pit restarts the scene.
			Application.LoadLevel("Mechanics");
			Engine.RunFrames(2);
			Transform first = ant;
			Place(ant, new Vector3(20f, -5f, 0f));
			Engine.RunFrames(2);
			Assert.Equal("Mechanics", Application.loadedLevelName);
			Assert.True(first == null);
			Assert.NotNull(ant);
		}
	}
}
