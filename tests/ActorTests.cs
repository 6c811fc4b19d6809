// Switches, traps, actors and critters, in a level with the guard taken out.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class ActorTests
{
	/// <summary>An actor that records the source of each activation.</summary>
	class Recorder : REActor
	{
		/// <summary>
		/// Sources are added after the base activation has run, so their order matches the order of
		/// activations. Tests read Count to wait for an activation and Single to check its source.
		/// </summary>
		public readonly List<GameObject> Sources = new List<GameObject>();
		/// <summary>
		/// The base runs first, so the actor's own activation still takes place; only the recording
		/// is added.
		/// </summary>
		public override void OnActivate(GameObject source) { base.OnActivate(source); Sources.Add(source); }
	}

	/// <summary>A trap that records the colliders it handles and the times it is activated.</summary>
	class Trap : CETrap
	{
		public readonly List<Collider> Handled = new List<Collider>();
		public readonly List<float> Fired = new List<float>();
		/// <summary>
		/// Overrides trap handling without calling the base, so handling a collider only records it
		/// and changes nothing in the scene.
		/// </summary>
		public override void OnTriggerCharacter(Collider obj) { Handled.Add(obj); }
		/// <summary>
		/// Stores Time.time at each activation so a test can measure the gaps between firings.
		/// </summary>
		public override void OnActivate(GameObject source) { base.OnActivate(source); Fired.Add(Time.time); }
	}

	/// <summary>A trigger box with a T, wired while inactive as the scenes do.</summary>
	static T Zone<T>(Vector3 pos, Action<T> wire) where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		// The object stays inactive while parts are added, so the values set in wire are in place
		// before Unity wakes the components on SetActive(true).
		go.SetActive(false);
		go.transform.position = pos;
		BoxCollider box = go.AddComponent<BoxCollider>();
		// Centered on pos, the 4×2×2 box spans x±2, y±1 and z±1. For example, a zone at z=4 covers
		// z 3 to 5.
		box.size = new Vector3(4, 2, 2);
		box.isTrigger = true;
		T t = go.AddComponent<T>();
		wire(t);
		go.SetActive(true);
		return t;
	}

	/// <summary>A collider that is not the player.</summary>
	static Collider Crate(Vector3 pos)
	{
		GameObject go = new GameObject("Crate");
		go.transform.position = pos;
		// A solid (non-trigger) collider with Unity's default unit size. It is active at once, so
		// a trap or switch sees it as soon as it overlaps.
		return go.AddComponent<BoxCollider>();
	}

	/// <summary>A critter rig: controller, model with Animation, body renderer, prefab fields.</summary>
	static T Critter<T>(Vector3 pos) where T : CECharacter
	{
		GameObject go = new GameObject("Critter");
		// Built inactive for the same reason as Zone: the fields set below must exist before the
		// critter component wakes.
		go.SetActive(false);
		go.transform.position = pos;
		// A centre of y=1 lifts the capsule, which has Unity's default height of 2, so its bottom
		// sits at the object's origin on the ground.
		go.AddComponent<CharacterController>().center = new Vector3(0, 1, 0);
		T c = go.AddComponent<T>();
		GameObject model = new GameObject("Model");
		model.transform.parent = go.transform;
		model.AddComponent<Animation>();
		Renderer body = new GameObject("Body").AddComponent<MeshRenderer>();
		body.transform.parent = model.transform;
		// GetField with ?. skips any name T does not declare, so one rig serves both critter
		// types.
		void Set(string field, object value) => typeof(T).GetField(field)?.SetValue(c, value);
		Set("CachedModel", model);
		Set("CachedCritterRenderer", body);
		Set("MeltingCritterPrefab", Host.Prefab("MeltingCritter"));
		Set("SlicedCritterPrefab", Host.Prefab("SlicedCritter"));
		Set("pZap", Host.Prefab("Zap"));
		Set("ZapBone", model.transform);
		go.SetActive(true);
		return c;
	}

	/// <summary>
	/// Relies on the child named "Model" that Critter creates, so it works only on rigs built
	/// there.
	/// </summary>
	static Animation Anim(CECharacter c) { return c.transform.Find("Model").GetComponent<Animation>(); }

	/// <summary>
	/// Distance on the ground plane, ignoring height. For example, (3,5,4) against the origin gives
	/// 5, not about 7.07.
	/// </summary>
	static float Flat(Vector3 a, Vector3 b) { Vector3 d = a - b; d.y = 0; return d.magnitude; }

	static float Flat(Transform a, Transform b) { return Flat(a.position, b.position); }

	/// <summary>
	/// Index order matters to the tests: 0 Die, 1 Burn, 2 Melt, 3 Slice.
	/// </summary>
	static readonly Action<CECharacter>[] Deaths = { c => c.Die(), c => c.Burn(), c => c.Melt(), c => c.Slice() };

	[Fact]
	public void PlayerEnteringActiveSwitchActivatesItsActors()
	{
		CEPlayer player = TestGame.Play(1);
		Recorder door = Zone<Recorder>(new Vector3(0, 1, 20), d => { });
		// The null entry sits ahead of the door, and the test expects the switch to get past it
		// and still reach the door.
		Zone<CESwitch>(new Vector3(0, 1, 4), s => { s.IsActive = true; s.Actors = new REActor[] { null, door }; });
		Input.SetKey(KeyCode.W, true);
		TestGame.Until(() => door.Sources.Count > 0, 3);
		Assert.Same(player.gameObject, door.Sources.Single());
		// The switch box spans z 3 to 5. The range allows for the player's collider reaching the
		// box before its centre does.
		Assert.InRange(player.transform.position.z, 2f, 6f);
	}

	[Fact]
	public void InactiveSwitchAndOtherCollidersDoNothing()
	{
		CEPlayer player = TestGame.Play(1);
		Recorder door = Zone<Recorder>(new Vector3(0, 1, 20), d => { });
		// This switch is left inactive and lies on the player's path, so walking through it must
		// not touch the door.
		CESwitch off = Zone<CESwitch>(new Vector3(0, 1, 4), s => s.Actors = new REActor[] { door });
		Zone<CESwitch>(new Vector3(3, 1, -5), s => { s.IsActive = true; s.Actors = new REActor[] { door }; });
		// The crate overlaps an active switch away from the path, showing that a collider other
		// than the player triggers nothing.
		Crate(new Vector3(3, 1, -5));
		Input.SetKey(KeyCode.W, true);
		TestGame.Until(() => player.transform.position.z > 8, 3);
		Assert.Empty(door.Sources);
		// The same switch, once active, answers the player coming back.
		off.IsActive = true;
		Input.SetKey(KeyCode.W, false);
		Input.SetKey(KeyCode.S, true);
		// The player walks back through the switch that has just been made active.
		TestGame.Until(() => door.Sources.Count > 0, 3);
		Assert.Same(player.gameObject, door.Sources.Single());
	}

	[Fact]
	public void TrapHandlesCollidersStillInsideOnItsFirstActiveFrame()
	{
		CEPlayer player = TestGame.Play(1);
		Trap trap = Zone<Trap>(new Vector3(0, 1, 5), t => { });
		// At x=1.5 the crate is inside the trap box (x±2) from the start, while the trap is still
		// inactive.
		Collider passer = Crate(new Vector3(1.5f, 1, 5));
		Input.SetKey(KeyCode.W, true);
		TestGame.Until(() => player.transform.position.z > 4.5f, 3);
		Input.SetKey(KeyCode.W, false);
		// The crate is moved out before activation, so only the player is inside when the trap
		// turns active.
		passer.transform.position = new Vector3(0, 1, -20);
		Host.Run(0.3f);
		Assert.Empty(trap.Handled);
		trap.IsActive = true;
		// One frame after activation should handle the player exactly once. The next frame must
		// not handle the player again.
		Host.Frame();
		Assert.Same(player.GetComponent<CharacterController>(), trap.Handled.Single());
		Host.Frame();
		Assert.Single(trap.Handled);
		// While active, an entering collider is handled at once.
		passer.transform.position = new Vector3(1.5f, 1, 5);
		Host.Frame();
		Assert.Same(passer, trap.Handled.Last());
		Assert.Equal(2, trap.Handled.Count);
	}

	[Fact]
	public void TrapTimerActivatesEveryDelay()
	{
		// Reset rather than Play: no player exists, so only the timer can fire the trap.
		TestGame.Reset();
		Trap trap = Zone<Trap>(Vector3.zero, t => { });
		// One frame lets the new trap start before the clock is read.
		Host.Frame();
		float start = Time.time;
		trap.StartActivationTimer(0.5f);
		TestGame.Until(() => trap.Fired.Count == 3, 3);
		// Each gap may overrun by up to one frame at 30 frames per second, plus 0.001 for float
		// rounding. The expected range is therefore 0.5 to about 0.534 s.
		float frame = 1f / 30f + 0.001f;
		Assert.InRange(trap.Fired[0] - start, 0.5f, 0.5f + frame);
		Assert.InRange(trap.Fired[1] - trap.Fired[0], 0.5f, 0.5f + frame);
		Assert.InRange(trap.Fired[2] - trap.Fired[1], 0.5f, 0.5f + frame);
	}

	[Fact]
	public void ActorActivationPlaysItsClipWhenItHasOne()
	{
		TestGame.Reset();
		REActor actor = Zone<REActor>(Vector3.zero, a => { });
		Host.Frame();
		actor.Activate(null);
		// With no clip set, activating creates no AudioSource.
		Assert.Empty(Object.FindObjectsOfType<AudioSource>());
		actor.sActivate = ResourceManager.GetAudioClip("death");
		actor.Activate(null);
		AudioSource source = Object.FindObjectsOfType<AudioSource>().Single();
		Assert.Same(actor.sActivate, source.clip);
		Assert.True(source.isPlaying);
		Host.Frame();
		// The one-shot source is expected to be gone after a single frame.
		Assert.Empty(Object.FindObjectsOfType<AudioSource>());
	}

	[Fact]
	public void EscapingCritterRunsToTheFinishPointAndIsRemoved()
	{
		TestGame.Play(1);
		NPC_EscapingCritter critter = Critter<NPC_EscapingCritter>(new Vector3(3, 0, 20));
		TestGame.Until(() => Anim(critter).IsPlaying("run"), 1);
		Transform finish = GameObject.FindGameObjectWithTag("FinishPoint").transform;
		Vector3 last = critter.transform.position;
		// A destroyed Unity object compares equal to null. The position is therefore saved every
		// frame until that happens, and the last saved position is checked against the finish
		// point.
		TestGame.Until(() => { if (critter != null) last = critter.transform.position; return critter == null; }, 5);
		Assert.InRange(Flat(last, finish.position), 0f, 1.5f);
	}

	[Fact]
	public void EscapingCritterRunsScaredWhileItHasAssailants()
	{
		CEPlayer player = TestGame.Play(1);
		NPC_EscapingCritter critter = Critter<NPC_EscapingCritter>(new Vector3(3, 0, 0));
		Animation anim = Anim(critter);
		TestGame.Until(() => anim.IsPlaying("run"), 1);
		CECharacter foe = new GameObject("Foe").AddComponent<CECharacter>();
		critter.Assailants.Add(foe);
		TestGame.Until(() => anim.IsPlaying("scared_run"), 1);
		// Destroying the foe must be enough for the critter to drop it from Assailants and return
		// to the plain run.
		Object.Destroy(foe.gameObject);
		TestGame.Until(() => anim.IsPlaying("run"), 1);
		Assert.Empty(critter.Assailants);
		// Nobody counts as attacking a hidden player's critters.
		player.ActivateGhost();
		critter.Assailants.Add(new GameObject("Foe2").AddComponent<CECharacter>());
		Host.Run(0.5f);
		Assert.Empty(critter.Assailants);
		Assert.True(anim.IsPlaying("run"));
	}

	[Fact]
	public void EscapingCritterDiesOnceWhicheverWay()
	{
		TestGame.Play(1);
		for (int i = 0; i < Deaths.Length; i++)
		{
			NPC_EscapingCritter c = Critter<NPC_EscapingCritter>(new Vector3(3, 0, 2));
			Host.Run(0.3f);
			Animation anim = Anim(c);
			// Snapshot of the visible state: the clips playing, the renderer's visibility and
			// colour, the child count and the position. Comparing two snapshots shows whether a
			// later death changed anything.
			Func<string> look = () => string.Join("|", new[] { "death", "burned", "run" }.Where(anim.IsPlaying))
				+ c.CachedCritterRenderer.enabled + c.CachedCritterRenderer.material.color + c.transform.childCount + c.transform.position;
			Deaths[i](c);
			Assert.True(c.HasDied);
			// Child 0 is the Model, so a second child can only be the spawned prefab instance.
			Transform spawned = c.transform.childCount > 1 ? c.transform.GetChild(1) : null;
			if (i == 0) Assert.True(anim.IsPlaying("death"));
			if (i == 1) { Assert.True(anim.IsPlaying("burned")); Assert.Equal(0.2f, c.CachedCritterRenderer.material.color.r, 3); }
			if (i == 2) Assert.Equal("MeltingCritter(Clone)", spawned.name);
			if (i == 3) Assert.Equal("SlicedCritter(Clone)", spawned.name);
			// Only Melt and Slice (index 2 and above) hide the body renderer.
			Assert.Equal(i >= 2, !c.CachedCritterRenderer.enabled);
			string after = look();
			// Every death is applied again, and none of them may change the snapshot, even 1.5 s
			// later.
			foreach (Action<CECharacter> death in Deaths)
			{
				death(c);
			}
			Host.Run(1.5f);
			Assert.Equal(after, look());
			TestGame.Until(() => c == null, 1);
		}
	}

	[Fact]
	public void RescuedCrittersFollowThePlayerAndStopAtTheirLeeway()
	{
		CEPlayer player = TestGame.Play(1);
		int before = CritterEscape.RescuedCritters;
		NPC_RescuedCritter near = Critter<NPC_RescuedCritter>(new Vector3(-2, 0, -3));
		NPC_RescuedCritter far = Critter<NPC_RescuedCritter>(new Vector3(2, 0, -3));
		Host.Frame();
		// Each critter is expected to add one to the rescued count within one frame of waking.
		Assert.Equal(before + 2, CritterEscape.RescuedCritters);
		player.ActivateInfiniLightning();
		Input.SetKey(KeyCode.W, true);
		TestGame.Until(() => player.transform.position.z > 15, 3);
		Input.SetKey(KeyCode.W, false);
		Host.Run(2f);
		Assert.Equal(player.Speed + player.BonusSpeed, near.RunSpeed);
		Assert.Same(player.CachedCritterRenderers[0].sharedMaterial, near.CachedCritterRenderer.sharedMaterial);
		float dNear = Flat(near.transform, player.transform), dFar = Flat(far.transform, player.transform);
		// The bounds grow 1.2 units per rescued critter. For example, with before=0 the near
		// critter stops within 1.5 to 2.41 and the far one within dNear+0.5 to 3.61.
		Assert.InRange(dNear, 1.5f, (before + 2) * 1.2f + 0.01f);
		Assert.InRange(dFar, dNear + 0.5f, (before + 3) * 1.2f + 0.01f);
		// Standing at its leeway it shows the frightened idle, not the run.
		Assert.True(near.IsIdle && Anim(near).IsPlaying("scared_idle"));
	}

	[Fact]
	public void RescuedCrittersMoveToThePlayerAtTheFinishPad()
	{
		CEPlayer player = TestGame.Play(1);
		NPC_RescuedCritter kept = Critter<NPC_RescuedCritter>(new Vector3(2, 0, -3));
		Input.SetKey(KeyCode.W, true);
		TestGame.Until(() => TestGame.Log.Contains("Level Completed!"), 6);
		MoveToTarget mover = kept.GetComponent<MoveToTarget>();
		Assert.Same(player.transform, mover.Target);
		Host.Run(1f);
		// Once the level is complete, MoveToTarget pulls the critter to within 1 unit of the
		// player.
		Assert.True(Flat(kept.transform, player.transform) < 1f);
	}

	[Fact]
	public void EachRescuedCritterDeathCountsOneLostCritterExceptUnderMightyMuck()
	{
		CEPlayer player = TestGame.Play(1);
		for (int i = 0; i < Deaths.Length; i++)
		{
			NPC_RescuedCritter c = Critter<NPC_RescuedCritter>(new Vector3(3, 0, 2));
			Host.Frame();
			int lost = CritterEscape.LostCritters;
			Deaths[i](c);
			// Repeated deaths on the same critter must add no further loss beyond the first.
			foreach (Action<CECharacter> death in Deaths)
			{
				death(c);
			}
			Assert.Equal(lost + 1, CritterEscape.LostCritters);
			TestGame.Until(() => c == null, 2.5f);
		}
		player.ActivateMightyMuck();
		NPC_RescuedCritter safe = Critter<NPC_RescuedCritter>(new Vector3(3, 0, 2));
		Host.Frame();
		int count = CritterEscape.LostCritters;
		foreach (Action<CECharacter> death in Deaths)
		{
			death(safe);
		}
		Host.Run(2.5f);
		Assert.Equal(count, CritterEscape.LostCritters);
		Assert.False(safe.HasDied);
		// Under Mighty Muck no death counts or kills, and after 2.5 s the critter still exists.
		Assert.True(safe != null);
	}
}
