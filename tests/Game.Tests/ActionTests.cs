/*
 * Builds small play scenes from the shared test helpers, then drives the characters' context
 * actions by tapping the HUD's context buttons and checks the scene after running frames. Each
 * test calls Level with a callback that adds its own characters and level objects on top of the
 * common setup. Press finds the one button for an action through its ContextItem's type, clicks it
 * with EventSystem.Click and runs a single frame. The constructor empties the global context
 * object list and starts collecting logged errors and exceptions, and every test ends by asserting
 * that none were logged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Scenes;
using static Game.Tests.TestScene;

namespace Game.Tests
{
	/// Context actions (P6) and the monkey's vines (P7): characters and level objects in a small level
	/// with the HUD's context button, driven by the frame loop and the stand-in physics.
	public class ActionTests : TestWorld
	{
		/// <summary>
		/// Text of each error or exception logged during the test; the last assert of each test
		/// fails with the distinct texts joined by newlines.
		/// </summary>
		readonly List<string> errors = new List<string>();

		public ActionTests()
		{
			// xUnit creates a new instance for every test, so this static list is emptied before
			// each test runs.
			ContextObject.globalContextObjects.Clear();
			// Only Exception and Error entries are kept; warnings and plain logs are ignored.
			Application.RegisterLogCallback((text, stack, type) =>
			{
				if (type == LogType.Exception || type == LogType.Error) errors.Add(text);
			});
		}

		// --- the level ---

		static T Collider<T>(GameObject go, bool trigger) where T : Collider
		{
			T c = go.AddComponent<T>();
			c.isTrigger = trigger;
			return c;
		}

		/// A context object offering one action to the given characters within reach, with its trigger sphere.
		static ContextObject Context(GameObject go, ContextType type, float reach, params CharacterType[] characters)
		{
			// The character types are copied into a new list; reach becomes the relation's
			// maxDistance.
			var relation = new ContextObject.Relation { type = type, maxDistance = reach, validCharacters = new List<CharacterType>(characters) };
			// The relation's collider is a trigger sphere on the same object, left at its default
			// radius.
			relation.collider = Collider<SphereCollider>(go, true);
			go.layer = 2;
			ContextObject context = go.AddComponent<ContextObject>();
			// Replaces any relations with this single one.
			context.relations = new List<ContextObject.Relation> { relation };
			return context;
		}

		/// Camera, input, HUD with its context button, game controller, profile, sounds, the prototypes
		/// the actions spawn, and ground whose top is y = 0 from x = -30 to 30; then the level's own objects.
		static void Level(Action more)
		{
			Play(() =>
			{
				// Achievements get an empty list.
				Obj<AchievementController>("AchievementController", null, Vector3.zero).achievements = new List<AchievementItem>();
				GameHud(Services());
				// With an event system in the scene, EventSystem.current is set, so Click also
				// clears the selection and Selectables pressed through it become selected.
				Obj<EventSystem>("EventSystem", null, Vector3.zero);
				GameObject wind = new GameObject("ElephantWindArea");
				Box(wind, new Vector3(6f, 2f, 2f), true);
				// Set's result is the component, so the wind area gets no wind sources and takes
				// its child Gust as its angled object.
				Set(Set(wind.AddComponent<WindArea>(), "windSources", new WindArea.WindAreaSource[0]), "angledObject", Obj("Gust", wind.transform, Vector3.zero).transform);
				GameObject seed = new GameObject("WatermelonSeed", typeof(Rigidbody), typeof(WatermelonSeed));
				// The seed prototype is a rigidbody with a small trigger sphere of radius 0.1.
				Collider<SphereCollider>(seed, true).radius = 0.1f;
				GameObject shell = new GameObject("TortoiseShell");
				Set(shell.AddComponent<TortoiseShell>(), "_shell", Obj<MeshRenderer>("ShellGraphic", shell.transform, Vector3.zero));
				// The shell carries its own EnterShell offer, 0.5 above it and within 1.5 for the
				// tortoise, and this is what lets the tortoise climb back in.
				Context(Obj("ShellContext", shell.transform, Vector3.up * 0.5f), ContextType.EnterShell, 1.5f, CharacterType.Tortoise);
				ObjectFactory objects = Objects("CurrentIndicator");
				// Each of the three objects is made into a prefab and registered as a factory
				// prototype.
				foreach (GameObject go in new[] { wind, seed, shell })
					objects.factoryPrototypes.Add(new ObjectFactory.ObjectFactoryPrototype(Engine.MakePrefab(go)));
				Ground(-30f, 30f);
				// Runs after the shared objects exist, still inside Play.
				more();
			}, 30);
		}

		/// The host's character on its feet at x, with longer jumps, a context object of its own and room for a seed.
		static T Character<T>(string name, CharacterType type, float x) where T : JBCharacter
		{
			// Starts half a unit above the ground's top at y = 0.
			T character = Scenes.Character<T>(name, type, new Vector3(x, 0.5f, 0f));
			Set(character, "_jumpArc", new JBCharacter.JumpArc { height = 2f, distance = 3f });
			Set(character, "_longJumpArc", new JBCharacter.JumpArc { height = 1.5f, distance = 6f });
			// The character's own context object sits one unit up and starts with no relations;
			// the monkey test adds ReleaseVine to it.
			character.contextObject = Obj<ContextObject>(name + "Context", character.transform, Vector3.up);
			character.contextObject.relations = new List<ContextObject.Relation>();
			// Seeds are the only pickup allowed.
			character.canPickup = new List<PickupItem> { PickupItem.WatermelonSeed };
			return character;
		}

		/// The button on show for the action; there is never more than one.
		static ContextButton Button(ContextType type)
		{
			var shown = new List<ContextButton>();
			foreach (ContextButton b in UnityEngine.Object.FindObjectsOfType<ContextButton>())
			{
				// Matches on the private contextItem's type, so a button counts whatever character
				// it belongs to.
				if (Get<ContextItem>(b, "contextItem").type == type) shown.Add(b);
			}
			// More than one button for the same action fails the test.
			Assert.True(shown.Count < 2, shown.Count + " buttons for " + type);
			// Null means the action is not offered, which is what the Assert.Null checks rely on.
			return shown.Count > 0 ? shown[0] : null;
		}

		/// Taps the context button of the action, which must be on show, and runs a frame.
		static void Press(ContextType type)
		{
			ContextButton button = Button(type);
			Assert.True(button != null, type + " is not offered");
			// Sends a pointer press and click to the button; the frame that follows lets the
			// action take effect.
			EventSystem.Click(button.gameObject);
			Engine.RunFrames(1);
		}

		[Fact]
		public void P6_ElephantInhalesExhalesAndSpitsAndChameleonTongues()
		{
			Elephant elephant = null;
			Chameleon chameleon = null;
			// Level runs the callback, so the locals are filled before the asserts below.
			Level(() =>
			{
				elephant = Character<Elephant>("Elephant", CharacterType.Elephant, 0f);
				Set(elephant, "_head", Obj("Head", elephant.transform, new Vector3(0f, 1.5f, 0f)).transform);
				Set(elephant, "_spitOrigin", Obj("Trunk", elephant.transform, new Vector3(0f, 1f, 0f)).transform);
				chameleon = Character<Chameleon>("Chameleon", CharacterType.Chameleon, -10f);
				Set(chameleon, "_tongueOrigin", Obj("Mouth", chameleon.transform, new Vector3(0f, 0.5f, 0f)).transform);
				LineRenderer tongue = Obj<LineRenderer>("Tongue", chameleon.transform, Vector3.zero);
				// The tongue line has two points.
				tongue.SetVertexCount(2);
				Set(chameleon, "_tongueLine", tongue);
				Set(chameleon, "_autoDisconnectTongue", true);

				// The seed lies to the right of the elephant, which starts at x = 0 and only picks
				// it up after walking.
				Pickup(PickupItem.WatermelonSeed, "Seed", 3f);
				// The bell is at (10, 4) with a reach of 10 for the elephant.
				Context(Obj("Bell", null, new Vector3(10f, 4f, 0f)), ContextType.SpitSeed, 10f, CharacterType.Elephant);
				GameObject hook = Obj("Branch", null, new Vector3(-6f, 1f, 0f));
				Collider<BoxCollider>(hook, false);
				// The branch is a solid box at x = -6; the chameleon at x = -10 is 4 away, inside
				// the reach of 5.
				Context(Obj("BranchContext", hook.transform, Vector3.zero), ContextType.Tongue, 5f, CharacterType.Chameleon);
			});
			// The first character created is the one controlled.
			Assert.Same(elephant, PlayerControl.Instance.character);
			Assert.NotNull(Button(ContextType.Inhale));
			Assert.Null(Button(ContextType.Exhale));

			Press(ContextType.Inhale);
			// Inhaling takes the character's input away, and the Inhale button goes with it.
			Assert.False(elephant.controller.inputEnabled);
			Assert.Null(Button(ContextType.Inhale));
			Engine.RunFrames(80);
			// After 80 frames input is back, yet Inhale is still not offered.
			Assert.True(elephant.controller.inputEnabled);
			Assert.Null(Button(ContextType.Inhale));
			Press(ContextType.Exhale);
			Engine.RunFrames(10);
			WindArea area = UnityEngine.Object.FindObjectOfType<WindArea>();
			Assert.NotNull(area);
			// Exhaling spawns a wind area within 0.01 of the trunk.
			Assert.True((area.transform.position - elephant.transform.Find("Trunk").position).magnitude < 0.01f);
			Engine.RunFrames(380);
			// After 380 more frames the wind area is gone and inhaling is offered again.
			Assert.Null(UnityEngine.Object.FindObjectOfType<WindArea>());
			Assert.NotNull(Button(ContextType.Inhale));

			// Walk over the seed, then spit it at the bell.
			Assert.Null(Button(ContextType.SpitSeed));
			// Walks right with D over the seed.
			Walk(KeyCode.D, 40, 30);
			Assert.True(elephant.HasPickup(PickupItem.WatermelonSeed));
			Press(ContextType.SpitSeed);
			Engine.RunFrames(12);
			WatermelonSeed spat = UnityEngine.Object.FindObjectOfType<WatermelonSeed>();
			Assert.NotNull(spat);
			Vector3 flight = spat.GetComponent<Rigidbody>().velocity;
			// The bell is up and to the right, so the spat seed flies with positive x and y
			// velocity.
			Assert.True(flight.x > 0f && flight.y > 0f);
			Assert.False(elephant.HasPickup(PickupItem.WatermelonSeed));

			// The chameleon latches onto the branch, pulls itself to it and lets go there.
			PlayerControl.Instance.SetToCharacter(chameleon);
			Engine.RunFrames(2);
			// The chameleon has no Inhale relation, so that button must be gone after the switch.
			Assert.Null(Button(ContextType.Inhale));
			Press(ContextType.Tongue);
			Engine.RunFrames(20);
			// 20 frames in, the tongue line is drawn.
			Assert.True(Get<LineRenderer>(chameleon, "_tongueLine").enabled);
			Engine.RunFrames(120);
			// The chameleon ends between -7.5 and -6.4, next to the branch at -6, and the tongue
			// line is hidden again.
			Assert.InRange(chameleon.transform.position.x, -7.5f, -6.4f);
			Assert.False(Get<LineRenderer>(chameleon, "_tongueLine").enabled);
			Assert.True(errors.Count == 0, string.Join("\n", new HashSet<string>(errors)));
		}

		[Fact]
		public void P6_OstrichSpitsAndCurlsGiraffePlanksTortoiseLeavesItsShell()
		{
			BabyOstrich ostrich = null;
			Giraffe giraffe = null;
			Tortoise tortoise = null;
			Watermelon melon = null;
			Level(() =>
			{
				ostrich = Character<BabyOstrich>("BabyOstrich", CharacterType.BabyOstrich, 0f);
				Transform body = ostrich.transform;
				GameObject open = Obj("OpenGraphic", body, Vector3.zero);
				GameObject rolling = Obj("Rolling", body, Vector3.zero);
				SphereCollider ball = Collider<SphereCollider>(rolling, false);
				ParticleSource chunks = Obj<ParticleSource>("Chunks", body, Vector3.zero), spray = Obj<ParticleSource>("Spray", body, Vector3.zero);
				chunks.system = chunks.gameObject.AddComponent<ParticleSystem>();
				spray.system = spray.gameObject.AddComponent<ParticleSystem>();
				Set(ostrich, "_closedContextButtonOrigin", Obj("ClosedContextOrigin", body, Vector3.up).transform);
				Set(ostrich, "_spitOrigin", Obj("Beak", body, new Vector3(0f, 1f, 0.3f)).transform);
				// The rolling ball collider is used when curled, the body's capsule when open.
				Set(ostrich, "_rollingColliders", new Collider[] { ball });
				Set(ostrich, "_openColliders", new Collider[] { body.GetComponent<CapsuleCollider>() });
				Set(ostrich, "_rollingCollider", ball);
				Set(ostrich, "_openRenderer", open.AddComponent<MeshRenderer>());
				Set(ostrich, "_openGraphic", open);
				Set(ostrich, "_curledRenderer", Obj("CurledGraphic", body, Vector3.zero));
				Set(ostrich, "_chunks", chunks);
				Set(ostrich, "_spray", spray);
				Set(ostrich, "_animationSounds", ostrich.gameObject.AddComponent<AnimationSounds>());
				Set(ostrich, "_rollingSounds", ostrich.gameObject.AddComponent<RollingSounds>());
				// The seed lies at the ostrich's start, so the ostrich holds it from the first
				// frame.
				Set(Pickup(PickupItem.WatermelonSeed, "Seed", 0f), "_returnable", false);
				// The near bell at (-4, 4) is about 5 units from the ostrich, inside the reach of
				// 6; the far bell at x = -25 is out of reach, so at most one SpitSeed button
				// exists.
				Context(Obj("Bell", null, new Vector3(-4f, 4f, 0f)), ContextType.SpitSeed, 6f, CharacterType.BabyOstrich);
				Context(Obj("FarBell", null, new Vector3(-25f, 4f, 0f)), ContextType.SpitSeed, 6f, CharacterType.BabyOstrich);
				GameObject fruit = Obj("Watermelon", null, new Vector3(5f, 0.5f, 0f));
				melon = fruit.AddComponent<Watermelon>();
				Set(melon, "_graphic", Obj("MelonGraphic", fruit.transform, Vector3.zero));
				Set(melon, "_colliders", new Collider[] { Collider<BoxCollider>(Obj("Rind", fruit.transform, Vector3.zero), false) });
				// The watermelon at x = 5 with a reach of 2 is out of reach at the start, which
				// the Assert.Null below checks.
				Set(melon, "_contextObject", Context(fruit, ContextType.EnterWatermelon, 2f, CharacterType.BabyOstrich));

				giraffe = Character<Giraffe>("Giraffe", CharacterType.Giraffe, -12f);
				body = giraffe.transform;
				Set(giraffe, "_plankingOrigin", Obj("Neck", body, new Vector3(0f, 2f, 0f)).transform);
				Set(giraffe, "_colliders", new List<Collider> { body.GetComponent<CapsuleCollider>() });
				Set(giraffe, "_plankCollider", Collider<BoxCollider>(Obj("Plank", body, Vector3.zero), false));
				Set(giraffe, "_curlCollider", Collider<SphereCollider>(Obj("Curl", body, Vector3.zero), false));
				Set(giraffe, "_plankRecoverOrigin", Obj("Recover", body, new Vector3(0f, 1f, 0f)).transform);
				Set(giraffe, "_plankCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
				GameObject gap = Obj("Gap", null, new Vector3(-10f, 0.5f, 0f));
				// The gap at x = -10 is 2 from the giraffe at -12, inside the reach of 3.
				Context(gap, ContextType.Plank, 3f, CharacterType.Giraffe);
				gap.AddComponent<PlankZone>();

				tortoise = Character<Tortoise>("Tortoise", CharacterType.Tortoise, 20f);
				Set(tortoise, "_shellRenderer", Obj<MeshRenderer>("Shell", tortoise.transform, Vector3.up * 0.3f));
			});
			Assert.Same(ostrich, PlayerControl.Instance.character);
			Assert.True(ostrich.HasPickup(PickupItem.WatermelonSeed));
			Assert.Null(Button(ContextType.EnterWatermelon));

			Press(ContextType.SpitSeed);
			Engine.RunFrames(20);
			// The bell is to the left, so the seed flies with negative x velocity.
			Assert.True(UnityEngine.Object.FindObjectOfType<WatermelonSeed>().GetComponent<Rigidbody>().velocity.x < 0f);
			Assert.False(ostrich.HasPickup(PickupItem.WatermelonSeed));
			Assert.Null(Button(ContextType.SpitSeed));

			// Walk up to the watermelon, curl up in it and come out again.
			Walk(KeyCode.D, 25, 30);
			Press(ContextType.EnterWatermelon);
			Assert.True(ostrich.IsCurled);
			// Curling moves the ostrich to within 0.3 of the melon and hides the melon's graphic.
			Assert.True((melon.transform.position - ostrich.transform.position).magnitude < 0.3f);
			Assert.False(melon.transform.Find("MelonGraphic").gameObject.activeSelf);
			Assert.Null(Button(ContextType.EnterWatermelon));
			Press(ContextType.ExitWatermelon);
			Assert.False(ostrich.IsCurled);
			Assert.True(melon.transform.Find("MelonGraphic").gameObject.activeSelf);

			// The giraffe lies down across the gap and gets up again.
			PlayerControl.Instance.SetToCharacter(giraffe);
			Engine.RunFrames(2);
			// Two frames after switching to the giraffe, the ostrich's ExitWatermelon button is
			// gone.
			Assert.Null(Button(ContextType.ExitWatermelon));
			Press(ContextType.Plank);
			Engine.RunFrames(240);
			// Lying across the gap tips the giraffe over: an up vector with |y| < 0.2 is more than
			// about 78 degrees from upright.
			Assert.True(Mathf.Abs(giraffe.transform.up.y) < 0.2f, "giraffe up " + giraffe.transform.up);
			Assert.False(giraffe.controller.enabled);
			Press(ContextType.Unplank);
			Engine.RunFrames(120);
			Assert.True(giraffe.controller.enabled && giraffe.controller.inputEnabled);
			// After getting up, the controller and input are back and Plank is offered again.
			Assert.NotNull(Button(ContextType.Plank));

			// The tortoise steps out of its shell and back in.
			PlayerControl.Instance.SetToCharacter(tortoise);
			Engine.RunFrames(2);
			Press(ContextType.ExitShell);
			Engine.RunFrames(10);
			TortoiseShell shell = UnityEngine.Object.FindObjectOfType<TortoiseShell>();
			Assert.NotNull(shell);
			// Leaving the shell spawns a TortoiseShell object and hides the shell drawn on the
			// tortoise.
			Assert.False(tortoise.transform.Find("Shell").GetComponent<MeshRenderer>().enabled);
			Assert.Null(Button(ContextType.ExitShell));
			Press(ContextType.EnterShell);
			Engine.RunFrames(2);
			// Entering takes the spawned shell away and shows the tortoise's own shell again.
			Assert.Null(UnityEngine.Object.FindObjectOfType<TortoiseShell>());
			Assert.True(tortoise.transform.Find("Shell").GetComponent<MeshRenderer>().enabled);
			Assert.NotNull(Button(ContextType.ExitShell));
			Assert.True(errors.Count == 0, string.Join("\n", new HashSet<string>(errors)));
		}

		static void Jump()
		{
			// Space is held for one frame only; the 40 frames that follow let the jump play out.
			Input.SetKey(KeyCode.Space, true);
			Engine.RunFrames(1);
			Input.SetKey(KeyCode.Space, false);
			Engine.RunFrames(40);
		}

		[Fact]
		public void P7_MonkeyGrabsAVineLetsGoSwingsClimbsAndLeapsOff()
		{
			Monkey monkey = null;
			SwingingVine vine = null;
			Level(() =>
			{
				monkey = Character<Monkey>("Monkey", CharacterType.Monkey, 2.5f);
				Transform hand = Obj("Hand", monkey.transform, new Vector3(0f, 0.5f, 0f)).transform;
				Set(monkey, "_swingOrigin", hand);
				// Both swing origins are the same hand.
				Set(monkey, "_swingOrigins", new[] { hand, hand });
				Set(monkey, "_climbCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
				// The monkey's own context object offers ReleaseVine within 1.
				monkey.contextObject.relations.Add(new ContextObject.Relation { type = ContextType.ReleaseVine, maxDistance = 1f, validCharacters = new List<CharacterType> { CharacterType.Monkey } });

				// The vine hangs from (2.5, 6), straight above the monkey at x = 2.5.
				GameObject go = Obj("Vine", null, new Vector3(2.5f, 6f, 0f));
				go.AddComponent<Rigidbody>().isKinematic = true;
				vine = go.AddComponent<SwingingVine>();
				Transform pivot = Obj("Pivot", go.transform, Vector3.zero).transform;
				// The pivot has a capsule collider of radius 0.3 for the monkey to touch.
				pivot.gameObject.AddComponent<CapsuleCollider>().radius = 0.3f;
				Set(vine, "_origin", pivot);
				Set(vine, "_length", 4f);
				Set(vine, "_maxAngle", 30f);
				Set(vine, "_speed", 1f);
				Set(vine, "_vineRenderer", go.AddComponent<SegmentRenderer>());
			});
			// The vine is drawn from its pivot down to its end.
			Vector3[] drawn = vine.GetComponent<MeshFilter>().sharedMesh.vertices;
			// The vine mesh has 6 vertices, and the last sits 4 below the pivot, the vine's
			// length.
			Assert.Equal(6, drawn.Length);
			Assert.Equal(-4f, drawn[5].y, 3);
			// While the monkey is not on the vine, ReleaseVine is not offered.
			Assert.Null(Button(ContextType.ReleaseVine));

			// Jump up into the vine and let go at once: the monkey drops back to the ground.
			Jump();
			// Grabbing parents the monkey to the vine's origin and makes its rigidbody kinematic.
			Assert.Same(vine.origin, monkey.transform.parent);
			Assert.True(monkey.GetComponent<Rigidbody>().isKinematic);
			Press(ContextType.ReleaseVine);
			// Letting go unparents it at once.
			Assert.Null(monkey.transform.parent);
			Engine.RunFrames(90);
			Assert.True(monkey.controller.Grounded && monkey.controller.enabled);
			// Once the monkey lands, the controller is on again and the rigidbody is no longer
			// kinematic.
			Assert.False(monkey.GetComponent<Rigidbody>().isKinematic);
			Assert.Null(Button(ContextType.ReleaseVine));

			// It lands a little to the right; leap back left into the vine, swing with it and climb up.
			Assert.InRange(monkey.transform.position.x, 3f, 6f);
			Input.SetKey(KeyCode.A, true);
			// A is held through the jump, so the monkey leaps left back to the vine.
			Jump();
			Input.SetKey(KeyCode.A, false);
			Assert.Same(vine.origin, monkey.transform.parent);
			Engine.RunFrames(30);
			// A z angle within [1, 359] means the vine has swung more than a degree from hanging
			// straight down, either way.
			Assert.InRange(vine.origin.eulerAngles.z, 1f, 359f);
			// The hand stays within 0.05 of the vine's end while swinging.
			Assert.True((vine.GetBobPosition() - monkey.transform.Find("Hand").position).magnitude < 0.05f);
			float below = (vine.GetBobPosition() - vine.transform.position).magnitude;
			Input.SetKey(KeyCode.W, true);
			Engine.RunFrames(20);
			Input.SetKey(KeyCode.W, false);
			// Holding W for 20 frames climbs: the end moves more than 0.5 closer to the vine's
			// top.
			Assert.True((vine.GetBobPosition() - vine.transform.position).magnitude < below - 0.5f);

			// Leap off to the right.
			Input.SetKey(KeyCode.D, true);
			// D and Space together for one frame leap off to the right.
			Input.SetKey(KeyCode.Space, true);
			Engine.RunFrames(1);
			Input.SetKey(KeyCode.Space, false);
			Input.SetKey(KeyCode.D, false);
			Engine.RunFrames(1);
			Assert.Null(monkey.transform.parent);
			// The leap leaves the vine with more than 3 units per second to the right.
			Assert.True(monkey.GetComponent<Rigidbody>().velocity.x > 3f);
			Engine.RunFrames(120);
			// The monkey lands right of x = 5.
			Assert.True(monkey.controller.Grounded && monkey.transform.position.x > 5f);
			Assert.True(errors.Count == 0, string.Join("\n", new HashSet<string>(errors)));
		}
	}
}
