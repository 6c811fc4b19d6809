// The enemies and the unit, character and enemy rules they rest on, played in level 1.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each case starts level 1 through Begin, builds its enemies, critters and walls by hand, then
/// drives frames with Host.Run, Host.Frame and TestGame.Until and checks the outcome through
/// positions, playing clips, spawned "(Clone)" children and the static CritterEscape counters.
/// </summary>
public class EnemyTests
{
	/// <summary>Notes the clip of every sound that starts (blank clips end within their frame).</summary>
	public class Ears : MonoBehaviour
	{
		/// <summary>
		/// Static so the cases can read it without holding the component; Begin empties it, because
		/// entries from an earlier case would otherwise stay in the count.
		/// </summary>
		public static readonly List<string> Heard = new List<string>();
		/// <summary>
		/// A source is recorded at most once, under the clip it has in the first LateUpdate where
		/// that clip is set, so a sound that keeps playing across frames still counts as one.
		/// </summary>
		readonly HashSet<AudioSource> seen = new HashSet<AudioSource>();

		void LateUpdate()
		{
			// The scan repeats every frame, so a source is caught as long as it still exists at
			// LateUpdate of the frame it was made in.
			foreach (AudioSource s in FindObjectsOfType<AudioSource>())
			{
				if (s.clip != null && seen.Add(s))
				{
					Heard.Add(s.clip.name);
				}
			}
		}
	}

	static CEPlayer Begin(bool withGuard = false)
	{
		CEPlayer p = TestGame.Play(1, withGuard);
		// The list is cleared after the level has started and before Ears exists, so only sounds
		// started after this point are counted.
		Ears.Heard.Clear();
		new GameObject("Ears").AddComponent<Ears>();
		return p;
	}

	/// <summary>
	/// Matching by prefix works because every clip is named after the AudioClip field it fills (see
	/// Enemy), so "sFootstep" counts each clip from a field whose name starts that way.
	/// </summary>
	static int Heard(string prefix) => Ears.Heard.Count(n => n.StartsWith(prefix));

	static void Put(Component c, float z) => c.transform.position = new Vector3(0, 0, z);

	/// <summary>
	/// Adds a child object carrying a MeshRenderer; it fills the renderer slots the TCB3, the
	/// WelkGuard and the WelkScientist read.
	/// </summary>
	static MeshRenderer Part(GameObject go) => new GameObject("Part") { transform = { parent = go.transform } }.AddComponent<MeshRenderer>();

	/// <summary>An enemy at (x, 0, z) turned by yaw, patrolling the given z on its x (none: it stands).</summary>
	static T Enemy<T>(float x, float z, float yaw, params float[] wayZ) where T : CEEnemy
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		go.transform.position = new Vector3(x, 0, z);
		go.transform.rotation = Quaternion.Euler(0, yaw, 0);
		// The default controller is two units tall, so a centre one unit up puts its bottom on y
		// 0.
		go.AddComponent<CharacterController>().center = Vector3.up;
		go.AddComponent<Animation>();
		T e = go.AddComponent<T>();
		// Each public AudioClip field gets an empty clip named after the field, so Ears records
		// names such as those Heard looks for.
		foreach (var f in typeof(T).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
		{
			f.SetValue(e, new AudioClip { name = f.Name });
		}
		e.pAlerted = Host.Prefab("Alerted");
		e.pConfused = Host.Prefab("Confused");
		e.pAttack = Host.Prefab("Attack");
		if (e is NPC_Guardamaton g) g.pDeath = Host.Prefab("Death");
		if (e is NPC_TCB3 t) { t.LaserBlastPrefab = Host.Prefab("LaserBlast", typeof(LaserBlast)); t.ScannerRenderer = Part(go); t.RadarDisabled = true; }
		if (e is NPC_WelkGuard w) w.Shadow = Part(go);
		// The remote starts hidden, which lets the scientist cases wait for it to turn on as the
		// sign that the player was spotted.
		if (e is NPC_WelkScientist s) { s.remote = Part(go).gameObject; s.remote.GetComponent<Renderer>().enabled = false; }
		// Waypoints keep the enemy's x. For example, Enemy(0, 14, 0, 8, 20) patrols between (0, 0,
		// 8) and (0, 0, 20); with no z values the array is empty.
		e.Waypoints = wayZ.Select(wz => new GameObject("Waypoint") { transform = { position = new Vector3(x, 0, wz) } }.transform).ToArray();
		go.SetActive(true);
		Host.Frame();
		return e;
	}

	/// <summary>A critter of the player's side standing at (0, 0, z).</summary>
	static NPC_EscapingCritter Critter(float z)
	{
		GameObject go = new GameObject("Critter");
		go.SetActive(false);
		go.transform.position = new Vector3(0, 0, z);
		go.AddComponent<CharacterController>().center = Vector3.up;
		NPC_EscapingCritter c = go.AddComponent<NPC_EscapingCritter>();
		c.CachedModel = new GameObject("Model") { transform = { parent = go.transform } };
		c.CachedModel.AddComponent<Animation>();
		// Both speeds are zero, so the critter holds its z and can serve as a fixed target for
		// sight and attack checks.
		c.RunSpeed = c.Speed = 0;
		go.SetActive(true);
		return c;
	}

	/// <summary>
	/// The collider sits on the game's collision layer, centred at y 1. With SetSize(wall, 4) it
	/// spans x -2 to 2, y 0 to 2 and z ±0.25 around its centre.
	/// </summary>
	static GameObject Wall(float z) => new GameObject("Wall") { layer = REGame.CollisionLayer, transform = { position = new Vector3(0, 1, z) } }.AddComponent<BoxCollider>().gameObject;

	static void SetSize(GameObject wall, float x) => wall.GetComponent<BoxCollider>().size = new Vector3(x, 2, 0.5f);

	static Animation Anim(Component c) => c.GetComponent<Animation>();

	[Fact]
	public void Guardamaton_PatrolsWithFootsteps_ThenChasesAndSplattersThePlayer()
	{
		CEPlayer p = Begin();
		Put(p, -20);
		// The player waits at z -20, out of reach, while the guard starts at z 14 facing +z.
		NPC_Guardamaton g = Enemy<NPC_Guardamaton>(0, 14, 0, 8, 20);
		TestGame.Until(() => g.CachedTransform.position.z < 9.1f);
		TestGame.Until(() => g.CachedTransform.position.z > 18.9f);
		// The three waits cover a full patrol: down to the z 8 waypoint, up to z 20, then back
		// past z 12.
		TestGame.Until(() => g.CachedTransform.position.z < 12);
		Assert.True(Heard("sFootstep") > 0);
		Assert.Null(g.Target);
		// On the way back the guard faces -z, so the player put at the origin lies ahead of it.
		Put(p, 0);
		TestGame.Until(() => TestGame.Log.Contains("Level Failed!"));
		Assert.Same(p, g.Target);
		Assert.Contains(g, p.Assailants);
		// One sighting is counted, although the chase goes on until the level fails.
		Assert.Equal(1, CritterEscape.TimesSeenByEnemies);
		Assert.NotNull(p.transform.Find("CritterSplat(Clone)"));
	}

	[Fact]
	public void Guardamaton_BlindBehindAWallAndToStealth_ConfusedByStealthMidChase()
	{
		CEPlayer p = Begin();
		// The four-wide wall at z 4 sits in the sight line of the guard at z 8, which faces -z
		// (yaw 180).
		GameObject wall = Wall(4);
		SetSize(wall, 4);
		NPC_Guardamaton g = Enemy<NPC_Guardamaton>(0, 8, 180);
		Host.Run(1);
		Assert.Null(g.Target);
		// DestroyImmediate removes the collider at once, so the next sight check already sees
		// through.
		Object.DestroyImmediate(wall);
		TestGame.Until(() => g.Target == p);
		p.ActivateGhost();
		TestGame.Until(() => g.Target == null);
		Assert.True(Anim(g).IsPlaying("confused"));
		Assert.NotNull(g.transform.Find("Confused(Clone)"));
		// Two more seconds with the ghost active check that the guard doesn't take the player back
		// as its target.
		Host.Run(2);
		Assert.Null(g.Target);
		Assert.False(p.HasDied);
	}

	[Fact]
	public void Guardamaton_StrikesACritter_SalutesTheDisguisedPlayer()
	{
		CEPlayer p = Begin();
		Put(p, -20);
		// The critter at z 4 is four units in front of the guard, and the player is far behind at
		// z -20.
		NPC_EscapingCritter c = Critter(4);
		NPC_Guardamaton g = Enemy<NPC_Guardamaton>(0, 8, 180);
		TestGame.Until(() => c.HasDied);
		Assert.True(Anim(c.CachedModel.transform).IsPlaying("death"));
		Put(p, 5);
		p.ActivateWelkUniform();
		// In the welk uniform, five units from the guard, the player should draw a salute within
		// six seconds rather than an attack.
		TestGame.Until(() => Anim(g).IsPlaying("salute"), 6);
		Host.Run(3);
		Assert.False(p.HasDied);
	}

	[Fact]
	public void Guardamaton_KilledByTheHulk_OozeAndZapCountedOnce()
	{
		CEPlayer p = Begin();
		NPC_Guardamaton hulked = Enemy<NPC_Guardamaton>(0, 3, 180), oozed = Enemy<NPC_Guardamaton>(-3, 15, 0), zapped = Enemy<NPC_Guardamaton>(3, 15, 0);
		// Each enemy is melted or sliced twice, so the counts below show that a repeated hit isn't
		// counted again.
		oozed.Melt(); oozed.Melt(); zapped.Slice(); zapped.Slice();
		p.ActivateCrystalPower();
		TestGame.Until(() => hulked.HasDied);
		Assert.True(Anim(hulked).IsPlaying("death"));
		Assert.NotNull(hulked.transform.Find("HulkHit(Clone)"));
		// Three defeats: the hulked one plus the two others.
		Assert.Equal(3, CritterEscape.EnemiesDefeated);
		Assert.Equal(1, CritterEscape.EnemiesOozed);
		Assert.Equal(1, CritterEscape.EnemiesZapped);
		Host.Run(2.1f);
		// A destroyed Unity object compares equal to null, so all three must be gone 2.1 s later.
		Assert.True(hulked == null && oozed == null && zapped == null);
	}

	[Fact]
	public void TCB3_RadarHiddenUntilFirstDestination_SpinsAndLasersThePlayerAhead()
	{
		CEPlayer p = Begin();
		// The TCB3 faces +z between z 10 and z 6, so it has to turn toward the player.
		NPC_TCB3 t = Enemy<NPC_TCB3>(0, 8, 0, 10, 6);
		Assert.False(t.ScannerRenderer.enabled);
		TestGame.Until(() => t.ScannerRenderer.enabled);
		Assert.False(p.HasDied);
		TestGame.Until(() => p.HasDied);
		// By the time the player dies, the TCB3 is within 30 degrees of facing -z, with its
		// scanner off again.
		Assert.True(Vector3.Angle(t.transform.forward, Vector3.back) < 30);
		Assert.False(t.ScannerRenderer.enabled);
		Assert.Same(p.transform, Object.FindObjectOfType<LaserBlast>().Target);
		// A laser kill leaves no splat, unlike the Guardamaton's.
		Assert.Null(p.transform.Find("CritterSplat(Clone)"));
		TestGame.Until(() => TestGame.Log.Contains("Level Failed!"));
	}

	[Fact]
	public void TCB3_NotThroughAWall_KillsACritter_FurtherDuringAnAlarm()
	{
		CEPlayer p = Begin();
		Put(p, -20);
		NPC_EscapingCritter c = Critter(4);
		GameObject wall = Wall(7);
		SetSize(wall, 4);
		// The critter at z 4 is behind the TCB3 at z 10, and the wall at z 7 lies between them.
		NPC_TCB3 t = Enemy<NPC_TCB3>(0, 10, 0);
		Host.Run(5);
		Assert.False(c.HasDied);
		Object.DestroyImmediate(wall);
		TestGame.Until(() => c.HasDied, 5);
		Assert.False(p.HasDied);
		// At z -8 this critter is 18 units away, so it survives three seconds and dies only after
		// the alarm starts.
		NPC_EscapingCritter far = Critter(-8);
		Host.Run(3);
		Assert.False(far.HasDied);
		CritterEscape.ActivateAlarm(10f);
		TestGame.Until(() => far.HasDied, 5);
	}

	[Fact]
	public void WelkGuard_ShippedGuardCatchesThePlayer()
	{
		// Passing true starts the level with its own guard, which is then found instead of built.
		CEPlayer p = Begin(true);
		NPC_WelkGuard g = Object.FindObjectOfType<NPC_WelkGuard>();
		TestGame.Until(() => TestGame.Log.Contains("Level Failed!"), 20);
		Assert.Same(p, g.Target);
		Assert.True(p.HasDied);
		Assert.True(Anim(g).IsPlaying("melee_attack1"));
		Assert.Null(p.transform.Find("CritterSplat(Clone)"));
		Assert.Equal(1, CritterEscape.TimesSeenByEnemies);
	}

	[Fact]
	public void WelkGuard_DeaggroAndFlavorClips()
	{
		CEPlayer p = Begin();
		// Seeded rolls; the guard's voice waits out its 3-7 s start cooldown with gameplay paused,
		// so that no flavor clip restarts the cooldown before the deaggro.
		Random.InitState(1);
		CritterEscape.GameplayActive = false;
		NPC_WelkGuard g = Enemy<NPC_WelkGuard>(0, 8, 180);
		Host.Run(7.5f);
		CritterEscape.GameplayActive = true;
		TestGame.Until(() => g.Target == p);
		// The infinite ghost is turned on mid-chase; the deaggro clip should play exactly once,
		// and the target should clear.
		p.ActivateInfiniGhost();
		TestGame.Until(() => Heard("sDeaggro") == 1);
		Assert.Null(g.Target);
		Assert.True(Anim(g).IsPlaying("confused"));
		// The flavor clip is random, so up to 200 seconds are allowed for it.
		TestGame.Until(() => Heard("sFlavor") == 1, 200);
	}

	[Fact]
	public void WelkGuard_GasStunCountedOnce_BurnAndMeltCounted_PlainDeathNot()
	{
		CEPlayer p = Begin();
		// Gaseous is active before the guard at z 4 appears; the other three stand 30 units away,
		// out of the gas.
		p.ActivateGaseous();
		Enemy<NPC_WelkGuard>(0, 4, 180);
		NPC_WelkGuard burned = Enemy<NPC_WelkGuard>(-3, 30, 0), melted = Enemy<NPC_WelkGuard>(0, 30, 0), died = Enemy<NPC_WelkGuard>(3, 30, 0);
		burned.Burn(); burned.Burn(); melted.Melt(); melted.Melt(); died.Die();
		Host.Run(6.5f);
		// The gassed clip may play more than once, but the guard adds only one to EnemiesGassed.
		Assert.True(Heard("sGassed") >= 2);
		Assert.Equal(1, CritterEscape.EnemiesGassed);
		Assert.False(p.HasDied);
		// Two defeats come from the burned and the melted guard; the plain Die adds nothing, yet
		// it still hides the shadow.
		Assert.Equal(2, CritterEscape.EnemiesDefeated);
		Assert.Equal(1, CritterEscape.EnemiesBurned);
		Assert.Equal(1, CritterEscape.EnemiesOozed);
		Assert.False(died.Shadow.enabled);
		Assert.True(burned == null && melted == null && died == null);
	}

	[Fact]
	public void WelkScientist_RaisesTheAlarm1_5sAfterSeeingThePlayer_ThenWalksOnWithFootsteps()
	{
		CEPlayer p = Begin();
		// The scientist at z 6 faces -z, patrolling between z 2 and z 6.
		NPC_WelkScientist s = Enemy<NPC_WelkScientist>(0, 6, 180, 2, 6);
		Renderer remote = s.remote.GetComponent<Renderer>();
		TestGame.Until(() => remote.enabled);
		float seen = Time.time;
		TestGame.Until(() => CritterEscape.AlarmDuration > 0);
		// The alarm should rise about 1.5 s after the remote shows, which is why the window is
		// 1.45 to 1.6 s.
		Assert.InRange(Time.time - seen, 1.45f, 1.6f);
		Assert.True(s.Alarmed);
		Assert.Equal(1, CritterEscape.TimesSeenByEnemies);
		Assert.Equal(1, Heard("sAlerted"));
		Assert.False(p.HasDied);
		// Cleared so the footstep count covers only the walk after the alarm.
		Ears.Heard.Clear();
		Host.Run(6f);
		Assert.True(Heard("sFootstep") > 0);
	}

	[Fact]
	public void WelkScientist_GassedOrMeltedBeforeTheAlarm_RaisesNone()
	{
		CEPlayer p = Begin();
		NPC_WelkScientist a = Enemy<NPC_WelkScientist>(0, 5, 180);
		TestGame.Until(() => a.remote.GetComponent<Renderer>().enabled);
		p.ActivateGaseous();
		// During the gas the remote is hidden again and the dazed clip plays; two gassed clips but
		// a single EnemiesGassed.
		Host.Run(4.6f);
		Assert.False(a.remote.GetComponent<Renderer>().enabled);
		Assert.True(Anim(a).IsPlaying("dazed"));
		Assert.Equal(2, Heard("sGassed"));
		Assert.Equal(1, CritterEscape.EnemiesGassed);
		// The first scientist is removed at once, so only the second can see the player.
		Object.DestroyImmediate(a.gameObject);
		NPC_WelkScientist b = Enemy<NPC_WelkScientist>(0, 8, 180);
		TestGame.Until(() => b.remote.GetComponent<Renderer>().enabled);
		// Melted twice before the alarm: AlarmDuration stays 0, and the ooze and defeat counters
		// each read 1.
		b.Melt();
		b.Melt();
		Host.Run(2);
		Assert.Equal(0f, CritterEscape.AlarmDuration);
		Assert.Equal(1, CritterEscape.EnemiesOozed);
		Assert.Equal(1, CritterEscape.EnemiesDefeated);
	}

	[Fact]
	public void WelkScientist_Costume8OnceConfused_Costume9SuspectsThenAlarms()
	{
		CEPlayer p = Begin();
		p.ActivateCostume(8);
		NPC_WelkScientist a = Enemy<NPC_WelkScientist>(0, 6, 180);
		Host.Run(4);
		// In costume 8 the scientist plays its emc2 clip once and raises no alarm over four
		// seconds.
		Assert.Equal(1, Heard("emc2"));
		Assert.Equal(0f, CritterEscape.AlarmDuration);
		Object.DestroyImmediate(a.gameObject);
		p.ActivateCostume(9);
		NPC_WelkScientist b = Enemy<NPC_WelkScientist>(0, 6, 180);
		TestGame.Until(() => Anim(b).IsPlaying("confused"));
		float suspected = Time.time;
		Assert.NotNull(b.transform.Find("Alerted(Clone)"));
		TestGame.Until(() => b.remote.GetComponent<Renderer>().enabled);
		// In costume 9 the suspicion (confused, Alerted child) comes at least 0.75 s before the
		// remote shows, and the alarm follows.
		Assert.True(Time.time - suspected >= 0.75f);
		TestGame.Until(() => CritterEscape.AlarmDuration > 0);
	}

	[Fact]
	public void REUnit_NearestLiveUnitInRange_SleepsFarAwayUnlessIgnoreSleepTimer()
	{
		CEPlayer p = Begin();
		// Measured from the guard at z 9, the dead critter is 1 unit away, near is 3 and far is 6.
		NPC_EscapingCritter dead = Critter(8), near = Critter(6), far = Critter(3);
		NPC_Guardamaton g = Enemy<NPC_Guardamaton>(0, 9, 180);
		dead.Die();
		// Range 10 skips the dead critter and returns near; range 2 holds only the dead one, so it
		// returns null.
		Assert.Same(near, g.GetNearestUnit("Team1", 10));
		Assert.Null(g.GetNearestUnit("Team1", 2));
		Assert.Null(g.GetNearestUnit("NoSuchTeam", 10));
		Object.DestroyImmediate(g.gameObject);
		// The critter is five units from the guard, yet it survives two seconds out there until
		// IgnoreSleepTimer is set.
		NPC_EscapingCritter lone = Critter(95);
		NPC_Guardamaton sleeper = Enemy<NPC_Guardamaton>(0, 100, 180);
		Host.Run(2);
		Assert.False(lone.HasDied);
		sleeper.IgnoreSleepTimer = true;
		TestGame.Until(() => lone.HasDied, 2);
	}

	[Fact]
	public void REUnit_WalksAroundAWallToItsWaypoint()
	{
		CEPlayer p = Begin();
		// The five-wide wall at z 15 blocks the straight line from z 10 to z 20, so passing z 18.5
		// means the guard walked around it.
		SetSize(Wall(15), 5);
		NPC_Guardamaton g = Enemy<NPC_Guardamaton>(0, 10, 0, 20);
		TestGame.Until(() => g.CachedTransform.position.z > 18.5f);
	}

	[Fact]
	public void CECharacter_StunAndActionDelayHoldMovement_ActionStateKeepsItsClip()
	{
		CEPlayer p = Begin();
		NPC_Guardamaton g = Enemy<NPC_Guardamaton>(0, 10, 0, 60);
		Host.Run(0.5f);
		Assert.True(Anim(g).IsPlaying("walk"));
		// Stun(1) holds the guard still: it hasn't moved after 0.9 s and has moved by 1.2 s.
		g.Stun(1);
		float z = g.CachedTransform.position.z;
		Host.Run(0.9f);
		Assert.Equal(z, g.CachedTransform.position.z);
		Host.Run(0.3f);
		Assert.True(g.CachedTransform.position.z > z);
		// ActionDelay holds movement the same way; once it ends, the walk clip replaces the
		// salute.
		g.ActionDelay(1);
		Anim(g).Play("salute");
		z = g.CachedTransform.position.z;
		Host.Run(0.9f);
		Assert.Equal(z, g.CachedTransform.position.z);
		Host.Run(0.3f);
		Assert.True(Anim(g).IsPlaying("walk"));
		// In the ACTION state the salute keeps playing after the 0.2 s delay has run out.
		g.CurrentAnimationState = CECharacter.AnimationStates.ACTION;
		Anim(g).Play("salute");
		g.ActionDelay(0.2f);
		Host.Run(1);
		Assert.True(Anim(g).IsPlaying("salute"));
	}

	[Fact]
	public void CEEnemy_FieldOfView_RangeTimesViewMod_Cone_Wall()
	{
		CEPlayer p = Begin();
		NPC_Guardamaton g = Enemy<NPC_Guardamaton>(0, 20, 0);
		Transform point = new GameObject("Point").transform;
		// Puts the point at (x, 0, 20 + z), i.e. x across and z ahead of the guard, which faces
		// +z.
		System.Func<float, float, bool> sees = (x, z) => { point.position = new Vector3(x, 0, 20 + z); return g.ObjectInFieldOfView(point); };
		Assert.True(sees(0, 9));
		Assert.False(sees(0, 11));
		// The cone's half-angle lies between about 31° (atan 3/5, seen) and 51° (atan 5/4, not
		// seen); the range lies between 9 and 11.
		Assert.True(sees(3, 5));
		Assert.False(sees(5, 4));
		Assert.False(sees(0, -5));
		CritterEscape.EnemyViewMod = 0.8f;
		Assert.False(sees(0, 9));
		// The view modifier goes back to 1 before the wall check, so only the wall matters.
		CritterEscape.EnemyViewMod = 1f;
		SetSize(Wall(24), 2);
		// The two-wide wall at z 24 blocks the straight line to (0, 29). The line to (3, 25)
		// crosses z 24 at x 2.4, beyond the wall's ±1, so that point is still seen.
		Assert.False(sees(0, 9));
		Assert.True(sees(3, 5));
	}
}
