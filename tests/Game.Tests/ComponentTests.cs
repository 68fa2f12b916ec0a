/*
 * Drives game components through scripted scenes: each test builds objects inside Engine.Build,
 * feeds simulated touches, keys, mouse axes and buttons through Input, advances time with
 * Engine.RunFrames and then asserts on the components' state. The expected numbers assume frames
 * of one sixtieth of a second, and the camera test's numbers assume a 1024 by 768 screen. Static
 * state is cleared before it is used, because it would otherwise carry from one test into the
 * next: the profile store, the cursor lock, the material cache and the flare list. Shared helpers
 * build particle sources and ropes, play touch strokes, and compare vectors and colours within
 * tolerances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Scenes;
using static Game.Tests.TestScene;

namespace Game.Tests
{
	public class ComponentTests : TestWorld
	{
		/// <summary>
		/// Tolerance for float checks on speeds, magnitudes and colour channel sums, where exact
		/// equality would fail on rounding.
		/// </summary>
		const float Eps = 1e-3f;

		/// <summary>
		/// xUnit makes a new instance for each test, so this constructor runs before every test. It
		/// clears the static profile list and unlocks the cursor so one test's profile or locked
		/// cursor does not reach the next.
		/// </summary>
		public ComponentTests()
		{
			ProfileController<Profiles, Profile>.profiles = null;
			Cursor.lockState = CursorLockMode.None;
		}

		// --- S9 gestures and touch ---

		[Fact]
		public void S9_SwipeSlidesComicInstructionsAwayAndSwipeGestureReportsUp()
		{
			// Declared outside and assigned inside the Build callback so the assertions after it
			// can reach the built objects.
			UIPanel panel = null;
			BBGesture gesture = null;
			SwipeGesture swiper = null;
			Engine.Build(() =>
			{
				new GameObject("Profiles").AddComponent<Profiles>();
				// With an activeHeight of 720, the panel's expected final y further down is 50 -
				// 720.
				new GameObject("UI Root").AddComponent<UIRoot>().activeHeight = 720;
				panel = new GameObject("Instructions").AddComponent<UIPanel>();
				panel.transform.localPosition = new Vector3(0f, 50f, 0f);
				var cam = new GameObject("Camera", typeof(Camera));
				gesture = cam.AddComponent<BBGesture>();
				// An empty region list, so the gesture component starts with a non-null list and
				// no regions.
				gesture.regions = new List<BBGesture.BBGestureRegion>();
				swiper = cam.AddComponent<SwipeGesture>();
				var hide = new GameObject("Hide").AddComponent<HideWhenSwiped>();
				// Wires the hider to the panel and gesture by member name, which the test cannot
				// do through a public field.
				Set(hide, "_panel", panel);
				Set(hide, "_gesture", gesture);
			});
			// Selects the profile whose seenComicInstructions flag the last assertion reads.
			ProfileController<Profiles, Profile>.CurrentProfileIndex = 0;
			var swipes = new List<SwipeGestureType>();
			// Records each swipe callback in order, so the assertion checks both which events fire
			// and their sequence.
			swiper.AddCallback((SwipeGestureType t) => swipes.Add(t));

			// The panel must survive the touch-down alone; it is the 200 px upward move in one
			// frame that counts as the swipe.
			Input.SetTouch(0, new Vector2(500f, 300f), TouchPhase.Began);
			Engine.RunFrames(1);
			Assert.True(panel.gameObject.activeSelf);
			Input.SetTouch(0, new Vector2(510f, 500f), TouchPhase.Moved);
			Engine.RunFrames(1);
			Input.SetTouch(0, new Vector2(510f, 500f), TouchPhase.Ended);
			// Forty frames after the release give the slide time to finish before its end position
			// and active state are read.
			Engine.RunFrames(40);

			Assert.Equal(new[] { SwipeGestureType.TouchDown, SwipeGestureType.SwipeUp, SwipeGestureType.TouchUp }, swipes);
			Assert.False(panel.gameObject.activeSelf);
			// The panel ends one activeHeight below where it started: 50 - 720 = -670, compared to
			// two decimal places.
			Assert.Equal(50f - 720f, panel.transform.localPosition.y, 2);
			Assert.True(ProfileController<Profiles, Profile>.CurrentProfile.seenComicInstructions);
		}

		[Fact]
		public void S9_TapDragHoldAndSwipeArcsFollowTheGestureThresholds()
		{
			BBGesture gesture = null;
			Engine.Build(() =>
			{
				// LeftHalfOnly sits on the same object as the gesture and refuses touches on the
				// right half of the screen.
				gesture = new GameObject("Camera", typeof(Camera), typeof(LeftHalfOnly)).AddComponent<BBGesture>();
				gesture.regions = new List<BBGesture.BBGestureRegion>();
				var set = new BBGesture.BBGestureArcSet { name = "dirs" };
				// Weights 1, 1 and 2 share the full circle as 90, 90 and 180 degrees, so the arcs
				// span -45 to 45, 45 to 135 and 135 to 315 degrees clockwise from up.
				foreach (float w in new[] { 1f, 1f, 2f }) set.swipeArcs.Add(new BBGesture.BBGestureArc { weight = w });
				gesture.swipeArcSets.Add(set);
			});
			var events = new List<BBGestureType>();
			var arcs = new List<int>();
			gesture.AddCallback((type, touch) =>
			{
				// Hold, DragHold, DragUpdate and Move repeat every frame while a finger stays
				// down. Dropping them leaves one entry per discrete event, so the lists can be
				// compared exactly.
				if (type != BBGestureType.Hold && type != BBGestureType.DragHold && type != BBGestureType.DragUpdate && type != BBGestureType.Move) events.Add(type);
				// Records the arc index only for swipes, which is why arcs stays empty through the
				// tap and drag strokes.
				if (type == BBGestureType.Swipe) arcs.Add(touch.SwipeDirectionFromArc("dirs"));
			});
			// One frame runs before the first stroke, so the components have started before any
			// touch arrives.
			Engine.RunFrames(1);

			// 10 px in one frame: a tap.
			Stroke(0, new Vector2(100f, 100f), new Vector2(110f, 100f));
			// Stroke gives one frame at (100, 100) and one at (110, 100) before the release: 10 px
			// of movement, under the swipe and drag thresholds.
			Assert.Equal(new[] { BBGestureType.Down, BBGestureType.Tap, BBGestureType.Up }, events);
			// A touch the filter refuses is not followed at all.
			events.Clear();
			// x 800 lies in the right half of the screen, so the filter refuses the touch and no
			// event is raised.
			Stroke(0, new Vector2(800f, 100f), new Vector2(805f, 100f));
			Assert.Empty(events);
			// 150 px at 300 px/s over half a second: a drag, too slow and long for swipe or tap.
			events.Clear();
			// Thirty-one points 5 px apart make 30 moves of one frame each. That is 150 px in 0.5
			// s at 60 frames a second, or 300 px/s.
			Stroke(0, Enumerable.Range(0, 31).Select(i => new Vector2(100f + 5f * i, 100f)).ToArray());
			Assert.Equal(new[] { BBGestureType.Down, BBGestureType.DragStart, BBGestureType.DragEnd, BBGestureType.Up }, events);
			// Held still past maxDragTime: a drag without movement.
			events.Clear();
			// Eighty-five frames without moving: holding past the drag time alone starts a drag,
			// with no distance covered.
			Stroke(0, Enumerable.Repeat(new Vector2(300f, 300f), 85).ToArray());
			Assert.Equal(new[] { BBGestureType.Down, BBGestureType.DragStart, BBGestureType.DragEnd, BBGestureType.Up }, events);
			Assert.Empty(arcs);

			// Arcs of weight 1, 1, 2 centred on 0, 90 and 225 degrees (clockwise from up).
			Stroke(0, new Vector2(500f, 300f), new Vector2(300f, 300f));
			// 200 up and 30 left is about -8.5 degrees, inside arc 0.
			Stroke(0, new Vector2(500f, 300f), new Vector2(470f, 500f));
			// Right is 90 degrees, the centre of arc 1.
			Stroke(0, new Vector2(500f, 300f), new Vector2(700f, 300f));
			// Down and left at 45 degrees is 225 degrees, the centre of arc 2.
			Stroke(0, new Vector2(500f, 300f), new Vector2(400f, 200f));
			Assert.Equal(new[] { 2, 0, 1, 2 }, arcs);

			// Hit polygons may be concave: an L shape.
			var l = new List<Vector2> { new Vector2(0f, 0f), new Vector2(2f, 0f), new Vector2(2f, 1f), new Vector2(1f, 1f), new Vector2(1f, 2f), new Vector2(0f, 2f) };
			// The L is the unit squares spanning x 0 to 1 by y 0 to 2, and x 1 to 2 by y 0 to 1.
			// (0.5, 1.5) lies in the upright bar and (1.5, 0.5) in the foot.
			Assert.True(PolygonHitTest.PointInPolygon(l, new Vector2(0.5f, 1.5f)));
			Assert.True(PolygonHitTest.PointInPolygon(l, new Vector2(1.5f, 0.5f)));
			// (1.5, 1.5) lies in the notch of the L, inside its bounding box but outside the
			// shape, so a bounding-box test would get it wrong.
			Assert.False(PolygonHitTest.PointInPolygon(l, new Vector2(1.5f, 1.5f)));
			Assert.False(PolygonHitTest.PointInPolygon(l, new Vector2(-0.5f, 0.5f)));
		}

		class LeftHalfOnly : MonoBehaviour, IGestureFilter
		{
			/// <summary>
			/// Screen.width / 2 is integer division, so on an odd width the middle column falls on
			/// the right side and is refused.
			/// </summary>
			public bool Filter(Vector2 position) { return position.x < Screen.width / 2; }
		}

		// --- S12 particles ---

		static ParticleSource Source(string name, ParticleSourceShape shape, out ParticleSystem system)
		{
			// Built-in emission is turned off so only the ParticleSource adds particles. World
			// simulation space keeps particle positions in world coordinates, so they compare
			// directly with transform positions.
			system = new GameObject(name + " System").AddComponent<ParticleSystem>();
			system.enableEmission = false;
			system.simulationSpace = ParticleSystemSimulationSpace.World;
			var source = new GameObject(name).AddComponent<ParticleSource>();
			source.system = system;
			source.shape = shape;
			source.direction = 2;
			return source;
		}

		static ParticleSystem.Particle[] Particles(ParticleSystem system)
		{
			// Sized to the current count, so GetParticles fills the whole array with the live
			// particles.
			var particles = new ParticleSystem.Particle[system.particleCount];
			system.GetParticles(particles);
			return particles;
		}

		[Fact]
		public void S12_SourceEmitsSeededSphereParticlesAndBurstsWithoutShiftingGlobalRandom()
		{
			// A and B are built identically at the same spot. Matching particles from both show
			// that emission follows a seed of its own, not the global random stream.
			ParticleSource a = null, b = null;
			ParticleSystem sa = null, sb = null;
			Engine.Build(() =>
			{
				a = Source("A", ParticleSourceShape.Sphere, out sa);
				a.radius = 2f;
				a.emission = 30f;
				a.bursts.Add(new ParticleSourceBurst { time = 0.5f, particlesCount = 10 });
				a.transform.position = new Vector3(5f, 0f, 0f);
				b = Source("B", ParticleSourceShape.Sphere, out sb);
				b.radius = 2f;
				b.emission = 30f;
				b.bursts.Add(new ParticleSourceBurst { time = 0.5f, particlesCount = 10 });
				b.transform.position = new Vector3(5f, 0f, 0f);
			});
			// The global seed is fixed here and read back after 60 frames, so any draw on the
			// global generator would show up as a changed value.
			UnityEngine.Random.seed = 4242;
			Engine.RunFrames(60);

			Assert.Equal(4242, UnityEngine.Random.seed);
			// One second at 30 a second gives 30 particles, and the burst at 0.5 s adds 10, for
			// about 40. The range 38 to 41 allows for frame rounding.
			Assert.InRange(sa.particleCount, 38, 41);
			ParticleSystem.Particle[] pa = Particles(sa), pb = Particles(sb);
			Assert.Equal(pa.Select(p => p.position), pb.Select(p => p.position));
			Assert.Equal(pa.Select(p => p.velocity), pb.Select(p => p.velocity));
			// Every particle moves at speed 5, within Eps.
			Assert.All(pa, p => Assert.InRange(p.velocity.magnitude, 5f - Eps, 5f + Eps));
			// Particles fly from where they were emitted; the newest one is still inside the sphere.
			Assert.InRange((pa[pa.Length - 1].position - a.transform.position).magnitude, 0f, 2f + 5f / 60f);

			// Switched off and on again, the cycle restarts at zero: the burst comes half a second later.
			a.emissionEnabled = false;
			Engine.RunFrames(60);
			a.emission = 0f;
			a.emissionEnabled = true;
			int before = sa.particleCount;
			Engine.RunFrames(40);
			// Forty frames is about 0.67 s, past the restarted 0.5 s burst time, so exactly 10
			// particles were added.
			Assert.Equal(before + 10, sa.particleCount);
		}

		[Fact]
		public void S12_ShapesAndEmitTypesPlaceParticlesWhereTheirNamesSay()
		{
			var sources = new Dictionary<string, ParticleSource>();
			var systems = new Dictionary<string, ParticleSystem>();
			Engine.Build(() =>
			{
				// Gives every source the same base values: radius 1, cone angle 45, depth 2 and
				// box size 2 by 4 by 6. Each source's own setting is then applied on top.
				void Make(string name, ParticleSourceShape shape, Action<ParticleSource> setup)
				{
					ParticleSystem system;
					ParticleSource source = Source(name, shape, out system);
					// With the rate at zero, only the explicit Emit calls below add particles, so
					// every particle's position comes from its shape.
					source.emission = 0f;
					source.radius = 1f;
					source.angle = 45f;
					source.depth = 2f;
					source.size = new Vector3(2f, 4f, 6f);
					setup(source);
					sources[name] = source;
					systems[name] = system;
				}
				Make("Sphere", ParticleSourceShape.Sphere, s => { });
				Make("SphereShell", ParticleSourceShape.Sphere, s => s.emitFromShell = true);
				Make("Hemisphere", ParticleSourceShape.Hemisphere, s => s.emitFromShell = true);
				Make("Box", ParticleSourceShape.Box, s => { });
				Make("BoxShell", ParticleSourceShape.Box, s => s.emitFromShell = true);
				// A point source with an offset of (0, 1, 0): every particle must appear exactly
				// at that offset.
				Make("Point", ParticleSourceShape.Point, s => { s.direction = 0; s.offset = new Vector3(0f, 1f, 0f); });
				Make("Base", ParticleSourceShape.Cone, s => s.emitFrom = ParticleSourceEmitType.Base);
				Make("BaseShell", ParticleSourceShape.Cone, s => s.emitFrom = ParticleSourceEmitType.BaseShell);
				Make("Volume", ParticleSourceShape.Cone, s => s.emitFrom = ParticleSourceEmitType.Volume);
				Make("VolumeShell", ParticleSourceShape.Cone, s => s.emitFrom = ParticleSourceEmitType.VolumeShell);
				// Two particles per unit travelled and no start speed, so trail particles stay
				// exactly where they were emitted.
				Make("Trail", ParticleSourceShape.Point, s => { s.emissionByDistance = 2f; s.startSpeed = 0f; });
			});
			// One frame first, so every source has started, and the trail has its starting
			// position, before anything is emitted.
			Engine.RunFrames(1);
			foreach (ParticleSource source in sources.Values)
			{
				// Each shape gets 200 particles in one call. The trail is left out because it
				// emits only when it moves.
				if (source.name != "Trail") source.Emit(200f);
			}
			// at lists a source's particle positions; radial measures distance from the z axis,
			// for the cone checks.
			Func<string, Vector3[]> at = n => Particles(systems[n]).Select(p => p.position).ToArray();
			Func<Vector3, float> radial = v => new Vector2(v.x, v.y).magnitude;

			Assert.All(at("Sphere"), p => Assert.InRange(p.magnitude, 0f, 1f + Eps));
			Assert.All(at("SphereShell"), p => Assert.Equal(1f, p.magnitude, 3));
			Assert.All(at("Hemisphere"), p => { Assert.Equal(1f, p.magnitude, 3); Assert.True(p.z >= 0f); });
			// A box of size 2, 4, 6 reaches 1, 2 and 3 from the centre on each axis.
			Assert.All(at("Box"), p => Assert.True(Mathf.Abs(p.x) <= 1f && Mathf.Abs(p.y) <= 2f && Mathf.Abs(p.z) <= 3f));
			// A shell particle has at least one coordinate exactly on a face.
			Assert.All(at("BoxShell"), p => Assert.True(Mathf.Abs(p.x) == 1f || Mathf.Abs(p.y) == 2f || Mathf.Abs(p.z) == 3f));
			Assert.All(at("Point"), p => Assert.Equal(new Vector3(0f, 1f, 0f), p));
			// The cone widens from radius 1 at its base (z 0) to 1 + tan 45 * 2 = 3 at depth 2.
			Assert.All(at("Base"), p => { Assert.Equal(0f, p.z); Assert.InRange(radial(p), 0f, 1f + Eps); });
			Assert.All(at("BaseShell"), p => { Assert.Equal(0f, p.z); Assert.Equal(1f, radial(p), 3); });
			// With tan 45 = 1, the allowed radius at height z is 1 + z.
			Assert.All(at("Volume"), p => { Assert.InRange(p.z, 0f, 2f); Assert.InRange(radial(p), 0f, 1f + p.z + Eps); });
			Assert.All(at("VolumeShell"), p => { Assert.InRange(p.z, 0f, 2f); Assert.Equal(1f + p.z, radial(p), 3); });
			// At least one particle lies past z 1.5, so volume emission fills the cone's depth and
			// is not stuck at its base.
			Assert.Contains(at("Volume"), p => p.z > 1.5f);
			// Particles from the base rim all move toward +z, into the cone.
			Assert.All(Particles(systems["BaseShell"]), p => Assert.True(p.velocity.z > 0f));

			// Emission by distance fills the path from the last position to the new one.
			sources["Trail"].transform.position = new Vector3(1f, 0f, 0f);
			Engine.RunFrames(1);
			// At two particles per unit, moving one unit leaves particles 0.5 apart: x 1, 0.5 and
			// 0, in this order.
			Assert.Equal(new[] { 1f, 0.5f, 0f }, at("Trail").Select(p => p.x));

			// A move made while emission is off is not filled in when it comes back on.
			sources["Trail"].emissionEnabled = false;
			sources["Trail"].transform.position = new Vector3(5f, 0f, 0f);
			Engine.RunFrames(1);
			sources["Trail"].emissionEnabled = true;
			Engine.RunFrames(1);
			// The jump to x 5 happened while emission was off, so the count stays at the 3 from
			// the earlier move.
			Assert.Equal(3, systems["Trail"].particleCount);
		}

		// --- S13 verlet ---

		static VerletStaticRope Rope(Vector3 from, Vector3 to, out VerletLineRenderer line)
		{
			// The modifier list is empty, so no effector acts on the rope's points.
			var rope = new GameObject("Rope").AddComponent<VerletStaticRope>();
			rope.modifiers = new List<VerletStaticRope.VerletModifier>();
			rope.startPoint = new GameObject("Start").transform;
			rope.startPoint.position = from;
			rope.endPoint = new GameObject("End").transform;
			rope.endPoint.position = to;
			rope.attachedToEnd = true;
			rope.length = 12f;
			var lineGo = new GameObject("Line");
			// The line object is a child of the rope, which is how the tests expect the renderer
			// to be found and fed.
			lineGo.transform.parent = rope.transform;
			line = lineGo.AddComponent<VerletLineRenderer>();
			line.lineRenderer = lineGo.AddComponent<LineRenderer>();
			return rope;
		}

		[Fact]
		public void S13_RealtimeRopeHangsBetweenItsAnchorsAndCarriesItsAttachments()
		{
			VerletStaticRope rope = null;
			VerletLineRenderer line = null;
			Transform bead = null;
			Engine.Build(() =>
			{
				rope = Rope(Vector3.zero, new Vector3(10f, 0f, 0f), out line);
				rope.realtime = true;
				var attach = new GameObject("Bead").AddComponent<AttachToVerlet>();
				attach.rope = rope;
				attach.point = 5;
				attach.upPoint = 6;
				bead = attach.transform;
			});
			Engine.RunFrames(240);

			// Eleven points give ten joints, so 12 units of rope make joints of about 1.2 each.
			Assert.Equal(11, rope.points.Count);
			Assert.Equal(Vector3.zero, rope.points[0].pos);
			Assert.Equal(new Vector3(10f, 0f, 0f), rope.points[10].pos);
			// 12 units of rope over a 10 unit gap sag under gravity, each joint close to 1.2 long.
			Assert.True(rope.points[5].pos.y < -2f);
			Assert.All(rope.joints, j => Assert.InRange((j.GetP2(rope).pos - j.GetP1(rope).pos).magnitude, 1.1f, 1.3f));
			// The bead sits exactly on point 5 and its up axis points toward point 6. A dot
			// product over 0.99 times the length means an angle under about 8 degrees.
			Assert.Equal(rope.points[5].pos, bead.position);
			Assert.True(Vector3.Dot(bead.up, rope.points[6].pos - rope.points[5].pos) > 0.99f * (rope.points[6].pos - rope.points[5].pos).magnitude);
			Bounds drawn = line.lineRenderer.bounds;
			// The drawn line reaches down to within 0.3 of the sag at point 5 and past the right
			// anchor at x 10.
			Assert.True(drawn.min.y < rope.points[5].pos.y + Eps + 0.3f && drawn.max.x > 10f);

			// Point 10 follows the moved end anchor exactly within two frames, so the anchored end
			// is set, not simulated.
			rope.endPoint.position = new Vector3(10f, 5f, 0f);
			Engine.RunFrames(2);
			Assert.Equal(new Vector3(10f, 5f, 0f), rope.points[10].pos);
		}

		[Fact]
		public void S13_JointsPullByMassStructuresResetEffectedPointsAndBakedRopesStop()
		{
			// A pinned end (mass 0) stays; the free end takes the whole correction.
			var verlet = new GameObject("Structure").AddComponent<VerletStructure>();
			verlet.points = new List<VerletStructure.VerletPoint> { new VerletStructure.VerletPoint(Vector3.zero), new VerletStructure.VerletPoint(Vector3.right) };
			// The joint is made while the points are 1 apart, and that is the length it later
			// restores.
			var joint = new VerletStructure.VerletJoint(0, 1, verlet);
			verlet.points[1].pos = new Vector3(3f, 0f, 0f);
			verlet.points[0].mass = 0f;
			// Point 0 has mass 0, so point 1 takes the whole 2 units of stretch and goes from 3
			// back to 1.
			joint.Resolve(verlet);
			Assert.Equal(Vector3.zero, verlet.points[0].pos);
			Assert.Equal(Vector3.right, verlet.points[1].pos);
			verlet.points[0].mass = 1f;
			verlet.points[1].pos = new Vector3(3f, 0f, 0f);
			// With equal masses, the 2 excess units are split: point 0 moves from 0 to 1 and point
			// 1 from 3 to 2.
			joint.Resolve(verlet);
			Assert.Equal(new Vector3(1f, 0f, 0f), verlet.points[0].pos);
			Assert.Equal(new Vector3(2f, 0f, 0f), verlet.points[1].pos);
			// Clears the scene before the next build. This structure was made outside Engine.Build
			// and was stepped by direct calls only.
			Engine.Reset();

			VerletStructure structure = null;
			VerletStaticRope baked = null, destroyed = null;
			VerletLineRenderer bakedLine = null, destroyedLine = null, structureLine = null;
			RopeFollower follower = null;
			Engine.Build(() =>
			{
				var go = new GameObject("Structure");
				structureLine = new GameObject("StructureLine", typeof(LineRenderer)).AddComponent<VerletLineRenderer>();
				structureLine.lineRenderer = structureLine.GetComponent<LineRenderer>();
				structureLine.transform.parent = go.transform;
				go.transform.position = new Vector3(0f, 10f, 0f);
				structure = go.AddComponent<VerletStructure>();
				structure.realtime = true;
				// The initial points are in local space. The assertions find them shifted by the
				// object's y of 10, and point 0 has mass 0 so it stays pinned.
				structure.useInitialStructure = true;
				structure.initialPoints = new List<VerletStructure.VerletPoint>
				{
					new VerletStructure.VerletPoint(Vector3.zero) { mass = 0f },
					new VerletStructure.VerletPoint(new Vector3(1f, 0f, 0f)),
					new VerletStructure.VerletPoint(new Vector3(2f, 0f, 0f)),
				};
				// The joints carry only their indices, as the Joint helper builds them.
				structure.initialJoints = new List<VerletStructure.VerletJoint> { Joint(0, 1), Joint(1, 2) };
				// The reset effector applies only to point 2, through the modifier's index list.
				var reset = go.AddComponent<ResetVerletPoints>();
				structure.modifiers = new List<VerletStructure.VerletModifier>
				{
					new VerletStructure.VerletModifier { effector = reset, points = new List<int> { 2 } },
				};

				// Ropes settled ahead of time, as the editor bakes them, then baked at Start.
				baked = Rope(Vector3.zero, new Vector3(10f, 0f, 0f), out bakedLine);
				// A dependant on the baked rope's line child. It asks to be disabled rather than
				// removed after the bake.
				follower = bakedLine.gameObject.AddComponent<RopeFollower>();
				destroyed = Rope(Vector3.zero, new Vector3(10f, 0f, 0f), out destroyedLine);
				// This rope is baked and its object destroyed, while its line renderer is expected
				// to remain.
				destroyed.destroyOnBuild = true;
				// 120 steps of 0.02 s, 2.4 s in all, settle both ropes into their sag before the
				// scene starts.
				for (int i = 0; i < 120; i++)
				{
					baked.Integrate(0.02f);
					destroyed.Integrate(0.02f);
				}
			});
			// The sag at point 5 is captured before any frame runs; a baked rope must not move
			// from it afterwards.
			Vector3 sagged = baked.points[5].pos;
			Engine.RunFrames(60);

			// Point 2 is put back before every step, point 0 is pinned, point 1 hangs between them.
			Assert.Equal(new Vector3(0f, 10f, 0f), structure.points[0].pos);
			Assert.InRange((structure.points[2].pos - new Vector3(2f, 10f, 0f)).magnitude, 0f, 0.05f);
			Assert.True(structure.points[1].pos.y < 10f - 0.1f);
			// Joint length is held to 1 at one decimal place, while gravity pulls point 1 down
			// between its neighbours.
			Assert.Equal(1f, (structure.points[1].pos - structure.points[0].pos).magnitude, 1);
			// A line renderer under the structure tracks its points.
			Assert.InRange(structureLine.lineRenderer.bounds.min.y, 5f, 10f - 0.1f);

			// The baked rope stops simulating and the follower is switched off. The line stays
			// enabled and keeps drawing the baked shape.
			Assert.False(baked.enabled);
			Assert.False(follower.enabled);
			Assert.True(bakedLine.enabled);
			Assert.Equal(sagged, baked.points[5].pos);
			Assert.True(bakedLine.lineRenderer.bounds.min.y < sagged.y + 0.3f + Eps);
			// A destroyed Unity object compares equal to null through Unity's overloaded ==, even
			// though the C# reference remains.
			Assert.True(destroyed == null);
			// The destroyed rope's line survives and still shows the sag below y -2.
			Assert.True(destroyedLine != null && destroyedLine.lineRenderer.bounds.min.y < -2f);
		}

		// A rope dependant that asks to be switched off, not removed, once the rope is baked.
		class RopeFollower : MonoBehaviour, IVerletDependant
		{
			/// <summary>
			/// Does nothing when the rope steps; only its answers to the bake questions matter to
			/// the test.
			/// </summary>
			public void UpdateVerlet(VerletStaticRope rope) { }
			public bool RemoveAfterBake() { return false; }
			public bool DisableAfterBake() { return true; }
		}

		// A joint as the inspector stores it: only its indices are set.
		static VerletStructure.VerletJoint Joint(int a, int b)
		{
			// GetUninitializedObject skips every constructor, so all fields other than the two
			// indices keep their default values.
			var joint = (VerletStructure.VerletJoint)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(VerletStructure.VerletJoint));
			joint.index1 = a;
			joint.index2 = b;
			return joint;
		}

		// --- S15 cameras ---

		// The level's camera bounds alone, without the rest of a level.
		class BoundsOnlyLevel : LevelController
		{
			/// <summary>
			/// Registers itself as Instance so code reading LevelController.Instance finds these
			/// camera bounds. The other message methods are left empty.
			/// </summary>
			void Awake() { Instance = this; }
			void OnEnable() { }
			void Start() { }
			void OnDisable() { }
		}

		static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
		{
			// Compares by distance, not per component, and prints both vectors when the check
			// fails.
			Assert.True((expected - actual).magnitude <= tolerance, "expected " + expected + " but was " + actual);
		}

		[Fact]
		public void S15_CamerasFollowGroupsOrbitPinchWeighZoomAndFace()
		{
			CameraFollow follow = null;
			OrbitCamera orbit = null;
			WeightedFollowCamera weighted = null;
			Camera zoomCamera = null, sky = null;
			Transform a = null, b = null, far = null, face = null;
			Engine.Build(() =>
			{
				var level = new GameObject("Level").AddComponent<BoundsOnlyLevel>();
				// Bounds centred at the origin, size 30 by 40 by 10, so x runs from -15 to 15.
				level.cameraBounds = new Bounds(Vector3.zero, new Vector3(30f, 40f, 10f));
				a = new GameObject("A").transform;
				a.position = new Vector3(2f, 1f, 0f);
				b = new GameObject("B").transform;
				b.position = new Vector3(6f, 1f, 0f);
				far = new GameObject("Far").transform;
				far.position = new Vector3(20f, 3f, 0f);
				var rig = new GameObject("Rig").transform;
				var followGo = new GameObject("Follow", typeof(Camera));
				followGo.transform.parent = rig;
				follow = followGo.AddComponent<CameraFollow>();
				follow.constrainToLevelBounds = true;

				var orbitGo = new GameObject("Orbit", typeof(Camera));
				// The MainCamera tag makes this orbit camera the main one that the skybox and
				// facing components read.
				orbitGo.tag = "MainCamera";
				orbit = orbitGo.AddComponent<OrbitCamera>();
				sky = new GameObject("Sky", typeof(Camera)).GetComponent<Camera>();
				sky.gameObject.AddComponent<SkyboxCamera>().positionScale = 0.1f;
				weighted = new GameObject("Weighted").AddComponent<WeightedFollowCamera>();
				// Starts from an empty array, so TargetAdd builds the whole list.
				weighted.targets = new WeightedFollowCamera.CameraTarget[0];
				weighted.TargetAdd(a, 1f);
				weighted.TargetAdd(new GameObject("C").transform, 2f);
				weighted.targets[1].transform.position = new Vector3(9f, 0f, 0f);
				// Adds A a second time with weight 5; the later assertion expects this to be
				// ignored.
				weighted.TargetAdd(a, 5f);
				zoomCamera = new GameObject("Zoom", typeof(Camera)).GetComponent<Camera>();
				zoomCamera.gameObject.AddComponent<FovZoom>();
				face = new GameObject("Face").AddComponent<FaceMainCamera>().transform;
				face.position = new Vector3(3f, 0f, 5f);
			});
			follow.PushTarget(a, b);
			Input.SetMouse(new Vector3(512f, 384f, 0f));
			// Fire2 is held from here so the zoom camera's field of view can be read while zoomed.
			Input.SetButton("Fire2", true);
			Engine.RunFrames(60);

			// A group is centred at once and seen from at least minDistance behind the parent.
			Near(new Vector3(4f, 1f, -10f), follow.transform.position);
			// Pushing a far target: the view stops at the level's right edge (x 15, half width 7.70 at 10).
			follow.PushTarget(far);
			Engine.RunFrames(2);
			// A 60 degree field of view at distance 10 on a 1024 by 768 screen is 10 x tan 30 x
			// 1024 / 768, about 7.70 half-width. So the centre stops at 15 - 7.70, about 7.30.
			Near(new Vector3(15f - 10f * Mathf.Tan(30f * Mathf.Deg2Rad) * 1024f / 768f, 3f, -10f), follow.transform.position);
			follow.PopTarget();
			Engine.RunFrames(2);
			// Popping the far target restores the group view from before the push.
			Near(new Vector3(4f, 1f, -10f), follow.transform.position);
			// A lone group too wide for the bounds stays, seen from as far as the bounds allow.
			var wide = new GameObject("Wide").transform;
			wide.position = new Vector3(120f, 1f, 0f);
			follow.ClearTargets();
			follow.PushTarget(a, wide);
			Engine.RunFrames(60);
			// A at x 2 and Wide at x 120 cannot fit inside the bounds. The camera pulls back only
			// to maxBoundsDistance, checked to one decimal place.
			Assert.Equal(-follow.maxBoundsDistance, follow.transform.position.z, 1);

			// Orbit: 20 behind the orbit point at 60 degrees down, looking at it.
			Vector3 start = orbit.transform.position;
			// Twenty along a 60 degree pitch puts the camera at y 20 sin 60, about 17.32, and z
			// -20 cos 60 = -10.
			Near(new Vector3(0f, 20f * Mathf.Sin(60f * Mathf.Deg2Rad), -10f), start);
			Near(Vector3.zero - start, orbit.transform.forward * 20f);
			// Spreading two fingers from 200 to 300 apart zooms in by 5.
			Input.SetTouch(0, new Vector2(400f, 400f), TouchPhase.Began);
			Input.SetTouch(1, new Vector2(600f, 400f), TouchPhase.Began);
			Engine.RunFrames(1);
			Assert.Equal(20f, orbit.orbitDistance, 3);
			Input.SetTouch(1, new Vector2(700f, 400f), TouchPhase.Moved);
			Engine.RunFrames(1);
			// Spreading the fingers 100 px, from 200 to 300 apart, cut the distance from 20 to 15.
			Assert.Equal(15f, orbit.orbitDistance, 3);
			Input.SetTouch(0, new Vector2(400f, 400f), TouchPhase.Ended);
			Input.SetTouch(1, new Vector2(700f, 400f), TouchPhase.Ended);
			// Keys pan the orbit point at panSpeed 50 along the bearing.
			Input.SetKey(KeyCode.D, true);
			Engine.RunFrames(30);
			Input.SetKey(KeyCode.D, false);
			Engine.RunFrames(1);
			Near(new Vector3(25f, 0f, 0f), orbit.orbitPosition);
			// After the pan, the camera is still 15 back along its forward axis, so it moved with
			// the orbit point.
			Near(orbit.orbitPosition - orbit.transform.forward * 15f, orbit.transform.position);
			// The skybox camera copies a tenth of the main camera's movement since Start (from the origin), and its turn.
			Near(orbit.transform.position * 0.1f, sky.transform.localPosition);
			Assert.Equal(orbit.transform.rotation, sky.transform.rotation);

			// A (x 2, y 1) weighs 1 and C (x 9) weighs 2: (2 + 18) / 3; adding A again is ignored.
			Assert.Equal(2, weighted.targets.Length);
			// x = (2 x 1 + 9 x 2) / 3 = 20/3 and y = (1 x 1 + 0 x 2) / 3 = 1/3. The camera sits 10
			// back from there, pitched 40 degrees.
			Near(new Vector3(20f / 3f, 1f / 3f, 0f) + Quaternion.Euler(40f, 0f, 0f) * Vector3.back * 10f, weighted.transform.position);

			Assert.Equal(20f, zoomCamera.fieldOfView);
			Input.SetButton("Fire2", false);
			Engine.RunFrames(60);
			// Sixty frames after Fire2 is released, the field of view is back to 60 from the
			// zoomed 20.
			Assert.Equal(60f, zoomCamera.fieldOfView);
			// The facing object's forward points from itself toward the main camera.
			Near((orbit.transform.position - face.position).normalized, face.forward);
		}

		class FogProbe : MonoBehaviour
		{
			public bool fog;
			/// <summary>
			/// Reads the global fog setting from inside this camera's render, when the camera's own
			/// setting should be in force.
			/// </summary>
			void OnPreRender() { fog = RenderSettings.fog; }
		}

		[Fact]
		public void S15_CameraFogAndObliqueProjectionApplyAroundTheirCamerasRender()
		{
			FogProbe probe = null;
			Camera cam = null;
			Engine.Build(() =>
			{
				cam = new GameObject("Cam", typeof(Camera)).GetComponent<Camera>();
				cam.gameObject.AddComponent<CameraFog>().fog = true;
				probe = cam.gameObject.AddComponent<FogProbe>();
				ObliqueProjection oblique = cam.gameObject.AddComponent<ObliqueProjection>();
				oblique.custom = true;
			});
			// Global fog is off beforehand, so the probe seeing it on can only come from
			// CameraFog.
			RenderSettings.fog = false;
			Engine.RunFrames(2);
			// The camera's own fog holds while it renders and the global setting comes back after.
			Assert.True(probe.fog);
			Assert.False(RenderSettings.fog);
			// The off-centre frustum: 2 near / (right - left).
			Assert.Equal(2f * cam.nearClipPlane / 0.4f, cam.projectionMatrix[0, 0], 3);
		}

		[Fact]
		public void S15_CursorCameraTurnsWithTheLockedMouseFromAnUpwardPitch()
		{
			CursorCamera look = null;
			Engine.Build(() =>
			{
				look = new GameObject("Look", typeof(Camera)).AddComponent<CursorCamera>();
				// A pitch of -30 means the camera starts looking 30 degrees up.
				look.transform.rotation = Quaternion.Euler(-30f, 0f, 0f);
			});
			Engine.RunFrames(1);
			Cursor.lockState = CursorLockMode.Locked;
			Input.SetAxis("Mouse X", 1f);
			Input.SetAxis("Mouse Y", 5f);
			Engine.RunFrames(1);
			// Mouse Y lasts one frame and Mouse X all 120 frames, so the two turns can be checked
			// apart.
			Input.SetAxis("Mouse Y", 0f);
			Engine.RunFrames(119);
			// Unlocks the cursor so it is back in its default state before the next test.
			Cursor.lockState = CursorLockMode.None;

			// 120 frames of Mouse X at sensitivity 4 turn it 480 degrees, wrapped to 120; one frame of
			// Mouse Y raises the pitch of 30 degrees up by 20 more.
			Near(Quaternion.Euler(-50f, 120f, 0f) * Vector3.forward, look.cursorDirection);
		}

		// --- S16 colour and material ---

		static Mesh Triangle(Color color)
		{
			// Three vertices share one colour, so any per-vertex change made by a component shows
			// against it.
			return new Mesh
			{
				name = "Tri",
				vertices = new[] { Vector3.zero, Vector3.right, Vector3.up },
				colors = new[] { color, color, color },
				triangles = new[] { 0, 1, 2 },
			};
		}

		static void NearColor(Color expected, Color actual)
		{
			// Sums the absolute difference of all four channels, so the combined error must stay
			// under Eps.
			Assert.True(Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b) + Mathf.Abs(expected.a - actual.a) < Eps, "expected " + expected + " but was " + actual);
		}

		// A value a renderer's property block holds, as the shader would get it.
		static object BlockValue(Renderer renderer, string property)
		{
			var block = new MaterialPropertyBlock();
			// Copies the renderer's block, then reads the private m_Values dictionary keyed by
			// property ID. A missing property throws KeyNotFoundException.
			renderer.GetPropertyBlock(block);
			var values = Get<Dictionary<int, object>>(block, "m_Values");
			return values[Shader.PropertyToID(property)];
		}

		[Fact]
		public void S16_ColoursShapesFogMaterialsAndFlaresReachTheMeshesAndSinks()
		{
			// Empties the static material cache and the static flare list, which would otherwise
			// keep entries from earlier tests.
			SetStatic(typeof(MaterialFactory), "_globalMaterials", null);
			bbFlare.flares.Clear();
			var grey = new Color(0.5f, 0.5f, 0.5f, 1f);
			// One mesh shared by the morph, flex and fog objects. The check that its colour is
			// unchanged shows the components change copies of it.
			Mesh shared = Triangle(grey);
			// The Red material is used by the factory, the queued renderer and the flare blob; the
			// blob's child object is named after it.
			var red = new Material(Shader.Find("Flare")) { name = "Red" };
			ColorMorph morph = null;
			Flex flex = null;
			FogOfWar fog = null;
			MeshRenderer queued = null, tiled = null;
			bbFlareLayer layer = null;
			bbFlare flare = null;
			Engine.Build(() =>
			{
				var morphData = ScriptableObject.CreateInstance<ColorMorphData>();
				morphData.targets = new List<ColorMorphData.ColorMorphTarget> { new ColorMorphData.ColorMorphTarget("red") };
				// (0.5, 0, 0, 0) is added to vertex 0, whose grey 0.5 becomes (1, 0.5, 0.5, 1) at
				// full weight.
				morphData.targets[0].data.Add(new ColorMorphData.ColorData(new Color(0.5f, 0f, 0f, 0f), 0));
				var shadeData = ScriptableObject.CreateInstance<ColorMorphData>();
				shadeData.targets = new List<ColorMorphData.ColorMorphTarget> { new ColorMorphData.ColorMorphTarget("dark") };
				// Black is multiplied into vertex 1. At weight 0.5 its grey of 0.5 becomes 0.25.
				shadeData.targets[0].data.Add(new ColorMorphData.ColorData(Color.black, 1));
				var morphGo = new GameObject("Morph", typeof(MeshRenderer));
				morphGo.AddComponent<MeshFilter>().sharedMesh = shared;
				morph = morphGo.AddComponent<ColorMorph>();
				morph.layers = new List<ColorMorph.ColorMorphLayer>
				{
					new ColorMorph.ColorMorphLayer { name = "Paint", colorMorphData = morphData, blendMode = ColorMorphBlendMode.Add },
					new ColorMorph.ColorMorphLayer { name = "Shade", colorMorphData = shadeData, blendMode = ColorMorphBlendMode.Multiply },
				};

				var flexData = ScriptableObject.CreateInstance<FlexData>();
				// The delta (0, 2, 0) applies to vertex 2, which starts at (0, 1, 0). At 0.5 it
				// moves to (0, 1 + 0.5 x 2, 0) = (0, 2, 0).
				flexData.shapes = new[] { new FlexData.FlexShape("bulge") { max = 1f, deltas = new[] { new FlexData.FlexDelta(0f, 2f, 0f, 2) } } };
				var flexGo = new GameObject("Flex", typeof(MeshRenderer));
				flexGo.AddComponent<MeshFilter>().sharedMesh = shared;
				flex = flexGo.AddComponent<Flex>();
				flex.flexData = flexData;

				var panel = new GameObject("Panel").AddComponent<CanvasGroup>();
				// The fog object is a child of this group, and the test expects its alpha of 0.25
				// in the fog renderer's _Alpha.
				panel.alpha = 0.25f;
				var fogGo = new GameObject("Fog", typeof(MeshFilter), typeof(MeshRenderer));
				fogGo.transform.parent = panel.transform;
				fog = fogGo.AddComponent<FogOfWar>();
				Set(fog, "_sharedMesh", shared);
				// Three fields, one per vertex of the shared triangle, read back by vertex colour
				// alpha.
				Set(fog, "fogFields", new List<FogOfWar.FogField> { new FogOfWar.FogField(0, 0), new FogOfWar.FogField(1, 1), new FogOfWar.FogField(2, 2) });

				new GameObject("Materials").AddComponent<MaterialFactory>().materials = new List<Material> { red };
				var widget = new GameObject("Widget").AddComponent<UIWidget>();
				var modifier = new GameObject("Modifier").AddComponent<RenderQueueModifier>();
				// The modifier targets the widget; the renderer under it is expected at render
				// queue 3001.
				modifier.m_target = widget;
				var child = new GameObject("Child", typeof(MeshFilter));
				child.transform.parent = modifier.transform;
				queued = child.AddComponent<MeshRenderer>();
				queued.sharedMaterial = red;
				var tileGo = new GameObject("Tile", typeof(MeshFilter));
				// A tile at x 4 and y 6 comes out as a Mapping of (2, 3, 1, 1) in its property
				// block.
				tileGo.transform.position = new Vector3(4f, 6f, 0f);
				tiled = tileGo.AddComponent<MeshRenderer>();
				tileGo.AddComponent<TileMapping>();

				layer = new GameObject("Camera", typeof(Camera)).AddComponent<bbFlareLayer>();
				flare = new GameObject("Flare").AddComponent<bbFlare>();
				// The flare is 10 straight ahead of the camera at the origin, so its blob lands at
				// the screen centre.
				flare.transform.position = new Vector3(0f, 0f, 10f);
				flare.color = Color.red;
				flare.blobs = new List<bbFlare.FlareBlob> { new bbFlare.FlareBlob { materials = new[] { red } } };
			});
			Engine.RunFrames(1);

			// Colour morphs: Add puts the target colour on, Multiply darkens toward it; the shared mesh stays.
			morph.SetMorph("Paint", "red", 1f);
			morph.SetMorph("Shade", "dark", 0.5f);
			Color[] colors = morph.GetComponent<MeshFilter>().sharedMesh.colors;
			NearColor(new Color(1f, 0.5f, 0.5f, 1f), colors[0]);
			NearColor(new Color(0.25f, 0.25f, 0.25f, 1f), colors[1]);
			// Vertex 2 has no entry in either layer, so it stays grey.
			NearColor(grey, colors[2]);
			NearColor(grey, shared.colors[0]);
			// A blend shape moves its vertex by delta times value.
			flex.values[0].currentValue = 0.5f;
			Engine.RunFrames(1);
			Assert.Equal(new Vector3(0f, 2f, 0f), flex.GetComponent<MeshFilter>().sharedMesh.vertices[2]);
			// Fog level 1.25: field 0 cleared, field 1 three quarters fogged, field 2 fogged; the panel's alpha goes to the shader.
			fog.VisibleLevel = 1.25f;
			// Level 1.25: field 0 fully cleared, field 1 cleared by the extra 0.25 and so 0.75
			// fogged, field 2 still fully fogged.
			Assert.Equal(new[] { 0f, 0.75f, 1f }, fog.GetComponent<MeshFilter>().sharedMesh.colors.Select(c => c.a));
			Assert.Equal(0.25f, BlockValue(fog.GetComponent<Renderer>(), "_Alpha"));

			Assert.Same(red, MaterialFactory.Fetch("Red"));
			Assert.Equal(3001, queued.material.renderQueue);
			Assert.Equal(new Vector4(2f, 3f, 1f, 1f), BlockValue(tiled, "Mapping"));

			// The flare's blob is a unit quad at the screen centre, tinted by the flare.
			Mesh quad = layer.transform.Find("Flare - Red").GetComponent<MeshFilter>().sharedMesh;
			Assert.Equal(new[] { new Vector3(-0.5f, -0.5f, 1f), new Vector3(0.5f, -0.5f, 1f), new Vector3(0.5f, 0.5f, 1f), new Vector3(-0.5f, 0.5f, 1f) }, quad.vertices);
			Assert.All(quad.colors, c => NearColor(Color.red, c));
			// Something solid between them fades it out within fadeTime.
			flare.blockLayer = -1;
			new GameObject("Wall").AddComponent<BoxCollider>().transform.position = new Vector3(0f, 0f, 5f);
			Engine.RunFrames(10);
			// After ten frames the blob has faded and its quad has no vertices left.
			Assert.Empty(layer.transform.Find("Flare - Red").GetComponent<MeshFilter>().sharedMesh.vertices);
		}

		// --- S17 utilities ---

		// Mutators as a library caller writes them: each changes the target's x and can take it back.
		class AddX : IMutator
		{
			public float amount;
			/// <summary>
			/// Reports false for a zero amount. The fourth mutator added has amount 0, and x stays
			/// at 7 after it is added.
			/// </summary>
			public bool Precache(GameObject go) { return amount != 0f; }
			public void ApplyChanges(GameObject go) { go.transform.position += new Vector3(amount, 0f, 0f); }
			public void RevertChanges(GameObject go) { go.transform.position -= new Vector3(amount, 0f, 0f); }
		}

		class ScaleX : IMutator
		{
			public bool Precache(GameObject go) { return true; }
			/// <summary>
			/// Doubles x and zeroes y and z; dividing x by 2 takes the doubling back.
			/// </summary>
			public void ApplyChanges(GameObject go) { go.transform.position = new Vector3(go.transform.position.x * 2f, 0f, 0f); }
			public void RevertChanges(GameObject go) { go.transform.position = new Vector3(go.transform.position.x / 2f, 0f, 0f); }
		}

		class Owner : MonoBehaviour { }

		/// <summary>
		/// Mixes ints with a wait, a string and null. The last int yielded is 2, which the routine
		/// test expects as its result.
		/// </summary>
		static IEnumerator Yields()
		{
			yield return 1;
			yield return new WaitForSeconds(0.1f);
			yield return 2;
			yield return "not an int";
			yield return null;
		}

		[Fact]
		public void S17_MutatorsStackGraphSetsSeededRandomAndRoutineResults()
		{
			Mutators mutators = null;
			Owner owner = null;
			Engine.Build(() =>
			{
				mutators = new GameObject("Target").AddComponent<Mutators>();
				mutators.transform.position = new Vector3(1f, 0f, 0f);
				owner = new GameObject("Owner").AddComponent<Owner>();
			});
			GameObject target = mutators.gameObject;
			Func<float> x = () => target.transform.position.x;
			AddX a = new AddX { amount = 1f }, c = new AddX { amount = 3f };
			var b = new ScaleX();
			mutators.Add(a, target);
			mutators.Add(b, target);
			mutators.Add(c, target);
			mutators.Add(new AddX(), target);
			// 1 + 1 = 2, doubled to 4, plus 3 = 7.
			Assert.Equal(7f, x());
			// Taking out the middle one leaves what the others would have made alone: 1 + 1 + 3.
			mutators.Remove(b, target);
			// Without the doubling: 1 + 1 + 3 = 5.
			Assert.Equal(5f, x());
			mutators.Add(b, target);
			// The re-added doubling now comes last, so 5 x 2 = 10.
			Assert.Equal(10f, x());
			mutators.RemoveAll<AddX>(target);
			// Removing both adds leaves the starting 1 doubled: 2.
			Assert.Equal(2f, x());
			Assert.Equal(new IMutator[] { b }, mutators.GetAll());
			Assert.Same(b, mutators.GetMutator<ScaleX>());
			Assert.False(mutators.HasMutator<AddX>());

			// Edges 1-2, 3-2 and 1-3 join nodes 1 to 3, and 4-5 joins 4 and 5, so the sets are
			// {1,2,3}, {4,5} and {6}.
			var graph = new PelviVio.GraphTree<int>(Enumerable.Range(1, 6));
			graph.AddEdge(1, 2);
			graph.AddEdge(3, 2);
			graph.AddEdge(4, 5);
			graph.AddEdge(1, 3);
			// Writes each set as its sorted digits and the sets in sorted order, so the check does
			// not depend on the graph's order.
			Func<string> sets = () => string.Join(" ", graph.GetConnectedSets().Select(set => string.Concat(set.Select(n => n.Data).OrderBy(d => d))).OrderBy(t => t));
			Assert.Equal("123 45 6", sets());
			graph.RemoveNode(3);
			graph.RemoveEdge(1, 2);
			// With node 3 and edge 1-2 gone, 1 and 2 are apart and each stands alone.
			Assert.Equal("1 2 45 6", sets());

			// The global seed is set here and checked at the end, to show RetroRandom draws never
			// touch it.
			UnityEngine.Random.seed = 99;
			var first = new PelviVio.RetroRandom(1234);
			var second = new PelviVio.RetroRandom(1234);
			float[] drawn = { first.Value, first.Range(0f, 10f), first.Range(0, 100) };
			// Two generators with the same seed give the same sequence, including the int from
			// Range(0, 100).
			Assert.Equal(drawn, new[] { second.Value, second.Range(0f, 10f), second.Range(0, 100) });
			Assert.NotEqual(drawn[0], first.Value);
			var restored = new PelviVio.RetroRandom(0);
			// The JSON state carries the sequence's position, so the restored copy gives the same
			// next draw as the original.
			restored.FromJsonObject(first.ToJsonObject());
			Assert.Equal(first.Range(0, 1000), restored.Range(0, 1000));
			var list = new List<string> { "a", "b", "c", "d" };
			Assert.Equal(PelviVio.ListExtensions.Random(list, new PelviVio.RetroRandom(7)), PelviVio.ListExtensions.Random(list, new PelviVio.RetroRandom(7)));
			Assert.Equal(99, UnityEngine.Random.seed);

			// A routine hands on the last int it yielded to the one that continues from it.
			int handedOn = 0;
			// The routine is run on the owner and keeps the last int it yielded as Result.
			RetroRoutine<int> routine = RetroRoutine<int>.StartResult(owner, Yields());
			routine.ContinueWith<int>(r => Continue(r, v => handedOn = v));
			Engine.RunFrames(3);
			// After three frames the 0.1 s wait is still going, about 6 frames at 60 a second, so
			// no result has been handed on.
			Assert.Equal(0, handedOn);
			Engine.RunFrames(10);
			Assert.Equal(2, routine.Result);
			// The string and the null yielded after the 2 do not replace it as the result.
			Assert.Equal(2, handedOn);
		}

		// The height of a shot fired along direction at speed, where it has gone distance horizontally.
		static float ArcHeight(Vector3 direction, float distance, float speed, float gravity)
		{
			// Horizontal speed is the speed times the length of the direction's x, z part.
			float horizontal = new Vector2(direction.x, direction.z).magnitude * speed;
			float time = distance / horizontal;
			// Height is vertical speed times time, minus half of gravity times time squared, at
			// the moment the shot covers the given horizontal distance.
			return direction.y * speed * time - 0.5f * gravity * time * time;
		}

		[Fact]
		public void S17_BothFiringVectorsArcThroughTheTarget()
		{
			// The target is 5 away horizontally, since 3 and 4 give 5, and 1 up.
			Vector3 target = new Vector3(3f, 1f, 4f);
			Vector3 low, high, lowOnly, highOnly;
			Assert.Equal(bbTrajectoryResult.Hit, bbPhysicsUtility.ProjectileFiringVectors(out low, out high, target, 10f, 10f));
			Assert.Equal(bbTrajectoryResult.Hit, bbPhysicsUtility.ProjectileFiringVectorLow(out lowOnly, target, 10f, 10f));
			Assert.Equal(bbTrajectoryResult.Hit, bbPhysicsUtility.ProjectileFiringVectorHigh(out highOnly, target, 10f, 10f));
			Assert.True(high.y > low.y + 0.5f);
			foreach (Vector3 arc in new[] { low, high, lowOnly, highOnly })
			{
				// Each firing vector, low or high, from either call, passes 1 up at 5 across,
				// within three decimals.
				Assert.Equal(1f, ArcHeight(arc, 5f, 10f, 10f), 3);
			}
			// At speed 10 and gravity 10, the longest flat range is 10 x 10 / 10 = 10, so a target
			// 20 away cannot be reached.
			Assert.Equal(bbTrajectoryResult.TooFar, bbPhysicsUtility.ProjectileFiringVectors(out low, out high, new Vector3(20f, 1f, 0f), 10f, 10f));
		}

		static IEnumerator Continue(RetroRoutine<int> routine, Action<int> done)
		{
			// Waits one frame after the earlier routine ends, then reports that routine's Result.
			yield return null;
			done(routine.Result);
		}

		// --- S18 debug ---

		[Fact]
		public void S18_ConsoleListsTheLogAndTogglesOnBackquoteFpsOnF5WatchShowsValues()
		{
			Console console = null;
			ZalmeLio.FPSCounter fps = null;
			Engine.Build(() =>
			{
				var go = new GameObject("Debug");
				console = go.AddComponent<Console>();
				// Keeps only the last three log entries.
				console.maxLogs = 3;
				fps = go.AddComponent<ZalmeLio.FPSCounter>();
				go.AddComponent<MessageTicker>();
				new GameObject("Watch", typeof(GUIText)).AddComponent<OnscreenValue>();
			});
			Engine.RunFrames(1);

			// The ticker fades a message in as frames draw it.
			MessageTicker.Write("ticker");
			// Reads the alpha of the ticker's first message from its private messageList.
			Func<float> fade = () => Get<Color>(Get<System.Collections.IList>(UnityEngine.Object.FindObjectOfType<MessageTicker>(), "messageList")[0], "color").a;
			Engine.RunFrames(15);
			// Fifteen frames bring the fade to about halfway; 45 frames in all bring it to full.
			Assert.Equal(0.5f, fade(), 1);
			Engine.RunFrames(30);
			Assert.Equal(1f, fade());

			Debug.Log("one");
			Debug.LogWarning("two");
			// This message is filtered out. Of the four kept, the first drops under maxLogs 3,
			// leaving two, three and four.
			Debug.Log("Skipping Profile Frame.");
			Debug.LogError("three");
			Debug.Log("four");
			Assert.Equal(new[] { "two", "three", "four" }, console.logs.Select(l => l.logString));
			Assert.Equal(new[] { LogType.Warning, LogType.Error, LogType.Log }, console.logs.Select(l => l.type));

			Input.SetKey(KeyCode.BackQuote, true);
			Engine.RunFrames(1);
			Assert.True(console.showConsoleButton);
			Input.SetKey(KeyCode.BackQuote, false);
			Engine.RunFrames(1);
			// The button stays shown after the key is released, so the key press toggles it rather
			// than holding it.
			Assert.True(console.showConsoleButton);
			for (int i = 0; i < 5; i++) Input.SetTouch(i, new Vector2(100f * i, 100f), TouchPhase.Began);
			Engine.RunFrames(2);
			// Five touches at once hide the console button again.
			Assert.False(console.showConsoleButton);
			for (int i = 0; i < 5; i++) Input.SetTouch(i, new Vector2(100f * i, 100f), TouchPhase.Ended);
			Engine.RunFrames(1);

			Assert.False(fps.showFps);
			Input.SetKey(KeyCode.F5, true);
			Engine.RunFrames(1);
			Input.SetKey(KeyCode.F5, false);
			Engine.RunFrames(1);
			// A press and release of F5 turns the counter's display on.
			Assert.True(fps.showFps);

			Watch.Value("Speed", 3);
			Watch.Value("Name", null);
			// The later value for Speed replaces the earlier one, in Speed's original place before
			// Name.
			Watch.Value("Speed", 4.5f);
			// A null value is written as the word null.
			Assert.Contains("Speed: 4.5\nName: null\n", OnscreenValue.Text);
			Assert.DoesNotContain("Speed: 3", OnscreenValue.Text);
		}

		// One finger down at the first point, through the rest, and up at the last, a frame each.
		static void Stroke(int finger, params Vector2[] path)
		{
			// The finger goes down at the first point for one frame, gets one frame at each later
			// point, and lifts at the last point. That is path length plus two frames in all, so a
			// single point is enough.
			Input.SetTouch(finger, path[0], TouchPhase.Began);
			Engine.RunFrames(1);
			for (int i = 1; i < path.Length; i++)
			{
				Input.SetTouch(finger, path[i], TouchPhase.Moved);
				Engine.RunFrames(1);
			}
			Input.SetTouch(finger, path[path.Length - 1], TouchPhase.Ended);
			// Two frames after the lift let the release events run before the caller reads them.
			Engine.RunFrames(2);
		}
	}
}
