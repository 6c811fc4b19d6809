// The camera and the player's critter in a level (movement, powerups, deaths, costumes,
// triforce and grab), driven through frames and input as the host does.
using System;
using UnityEngine;
using Xunit;

public class PlayerTests
{
	/// <summary>
	/// Looked up on each use, so it always refers to the camera of the level loaded most recently.
	/// </summary>
	static CameraController Cam => Camera.main.GetComponent<CameraController>();

	/// <summary>
	/// Checks the Animation on the "Critter" child by clip name.
	/// </summary>
	static bool Clip(CEPlayer p, string clip) => p.transform.Find("Critter").GetComponent<Animation>().IsPlaying(clip);

	/// <summary>
	/// The axis is set for one frame of the given length and then cleared, so each call is one
	/// scroll step. A longer frame lets the smoothed camera zoom settle further.
	/// </summary>
	static void Scroll(float v, float frame = 1f / 30f)
	{
		Input.SetAxis("Mouse ScrollWheel", v);
		Host.Frame(frame);
		Input.SetAxis("Mouse ScrollWheel", 0);
	}

	/// <summary>Spreads two fingers from 300 to 400 px apart; returns the change of zoom.</summary>
	static float Pinch()
	{
		// Each finger moved 50 px outward in this frame, from 500 and 800 to 450 and 850, so the
		// spread grows from 300 to 400 px.
		float before = Player.CameraZoom;
		Input.SetTouches(new Touch { position = new Vector2(450, 300), deltaPosition = new Vector2(-50, 0) },
			new Touch { position = new Vector2(850, 300), deltaPosition = new Vector2(50, 0) });
		Host.Frame();
		Input.SetTouches();
		return Player.CameraZoom - before;
	}

	/// <summary>
	/// A scroll of 5 clamps the zoom to its minimum of 2. A scroll of -1.5 then raises it by 1.5,
	/// to 3.5.
	/// </summary>
	static float ZoomTo35()
	{
		Scroll(5f);
		Scroll(-1.5f);
		return Player.CameraZoom;
	}

	/// <summary>
	/// With no keys given, this simply runs time and reports any drift.
	/// </summary>
	static Vector3 Hold(CEPlayer p, float seconds, params KeyCode[] keys)
	{
		Vector3 from = p.transform.position;
		foreach (KeyCode k in keys) Input.SetKey(k, true);
		Host.Run(seconds);
		foreach (KeyCode k in keys) Input.SetKey(k, false);
		Host.Frame();
		return p.transform.position - from;
	}

	static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.1f)
	{
		Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");
	}

	[Fact]
	public void CameraFollowsThePlayerAndClampsScrollAndPinchZoom()
	{
		// W for a second, then three seconds of settling. The camera must then sit at the player
		// plus CameraOffset scaled by the zoom.
		CEPlayer p = TestGame.Play(1);
		Hold(p, 1f, KeyCode.W);
		Host.Run(3f);
		Assert.True(p.transform.position.z > 5f);
		Near(p.transform.position + Player.CameraOffset * Player.CameraZoom, Cam.transform.position, 0.2f);

		// Level 1 clamps the zoom between 2 and 5. A scroll of 2 from 5 lands on 3, and the 0.2 s
		// frame lets Cam.zoom reach it.
		Scroll(5f);
		Assert.Equal(2f, Player.CameraZoom);
		Scroll(-1.5f);
		Assert.Equal((89f, -1f), (Player.CameraTilt.x, Player.CameraOffset.z));
		Scroll(-5f);
		Assert.Equal(5f, Player.CameraZoom);
		Scroll(2f, 0.2f);
		Assert.Equal(3f, Cam.zoom, 3);
		Assert.Equal(-0.21f, Pinch(), 3);
	}

	[Fact]
	public void CameraInChapter6ZoomsFurtherAndColoursFollowTheLevel()
	{
		// Level 133 has a far clip of 10000 and a zoom range of 0.8 to 3.2, against 1000 in level
		// 0.
		TestGame.Play(133);
		Assert.Equal(10000f, Camera.main.farClipPlane);
		Scroll(5f);
		Assert.Equal(0.8f, Player.CameraZoom);
		Assert.Equal(32f, Player.CameraTilt.x, 3);
		Scroll(-5f);
		Assert.Equal(3.2f, Player.CameraZoom);
		Assert.Equal(-0.35f, Pinch(), 3);

		TestGame.Play(0);
		Assert.Equal(0.498f, Camera.main.backgroundColor.r, 3);
		Assert.Equal(1000f, Camera.main.farClipPlane);
		TestGame.Play(1);
		Assert.Equal(0.165f, Camera.main.backgroundColor.r, 3);
		TestGame.Play(38);
		Assert.Equal(0.122f, Camera.main.backgroundColor.r, 3);
	}

	[Fact]
	public void CameraJumpsToANewTargetOnlyWhenAsked()
	{
		TestGame.Play(1);
		Host.Run(2f);
		Transform t = new GameObject("Target").transform;
		t.position = new Vector3(3, 0, 12);
		Vector3 was = Cam.transform.position;
		// Without the flag the camera stays put this frame. With true it snaps straight to the
		// target's offset position and to the CameraTilt direction.
		Cam.SetTarget(t);
		Assert.Equal(was, Cam.transform.position);
		Cam.SetTarget(t, true);
		Near(t.position + Player.CameraOffset * Player.CameraZoom, Cam.transform.position, 0.01f);
		Near(Quaternion.Euler(Player.CameraTilt) * Vector3.forward, Cam.transform.forward, 0.01f);
	}

	[Fact]
	public void CameraCritterZoomIgnoresScrollAndRestoresAfterItsTime()
	{
		TestGame.Play(1);
		// During the critter zoom the zoom is held at 2 and scrolling is ignored. After its
		// second, the earlier 3.5 returns and scrolling works again.
		float zoom = ZoomTo35();
		Cam.AnimateZoomToCritter(1f);
		Host.Frame();
		Assert.Equal(2f, Player.CameraZoom);
		Scroll(-1f);
		Assert.Equal(2f, Player.CameraZoom);
		Host.Run(1f);
		Assert.Equal(zoom, Player.CameraZoom);
		Scroll(-0.5f);
		Assert.Equal(zoom + 0.5f, Player.CameraZoom);
	}

	[Fact]
	public void DragMovesThePlayerPastTheDeadZoneAndStartsTheClock()
	{
		CEPlayer p = TestGame.Play(1);
		float distance = Player.Data.TotalDistanceTraveled;
		Host.Run(0.5f);
		// Until the player moves, the level start time keeps pace with Time.time.
		Assert.Equal(Time.time, CritterEscape.TimeLevelStarted);
		Input.SetMousePosition(new Vector3(640, 360, 0));
		Input.SetMouseButton(0, true);
		Host.Frame();
		// A 10 px, 10 px move stays inside the drag dead zone, so the player must not move.
		Input.SetMousePosition(new Vector3(650, 370, 0));
		Host.Run(0.5f);
		Near(Vector3.zero, p.transform.position, 0.001f);
		// Read before the drag leaves the dead zone. The asserts below need it unchanged after the
		// player has moved.
		float started = CritterEscape.TimeLevelStarted;
		// A drag of 100 px straight up the screen must move the player forward along z only. The
		// distance stat must grow by that same z.
		Input.SetMousePosition(new Vector3(640, 460, 0));
		Host.Run(0.5f);
		Input.SetMouseButton(0, false);
		Host.Run(0.5f);
		Vector3 moved = p.transform.position;
		Assert.True(moved.z > 4f && Mathf.Abs(moved.x) < 0.1f, moved.ToString());
		Assert.Equal(moved.z, Player.Data.TotalDistanceTraveled - distance, 1);
		Assert.Equal(started, CritterEscape.TimeLevelStarted);
		Assert.True(Time.time > started + 0.9f);
	}

	[Fact]
	public void KeysMoveThePlayerWithWAndAWinning()
	{
		CEPlayer p = TestGame.Play(1);
		// W beats S and A beats D when both are held, and the arrow keys move like WASD.
		Assert.True(Hold(p, 0.3f, KeyCode.W, KeyCode.S).z > 2f);
		Assert.True(Hold(p, 0.3f, KeyCode.DownArrow).z < -2f);
		Assert.True(Hold(p, 0.3f, KeyCode.A, KeyCode.D).x < -2f);
		Assert.True(Hold(p, 0.3f, KeyCode.RightArrow).x > 2f);
		// A diagonal splits the speed, so each axis only has to pass 1.5.
		Vector3 d = Hold(p, 0.3f, KeyCode.UpArrow, KeyCode.LeftArrow);
		Assert.True(d.z > 1.5f && d.x < -1.5f, d.ToString());
		Near(Vector3.zero, Hold(p, 0.3f), 0.001f);
	}

	[Fact]
	public void LineDrawPlayerWalksThePathDrawnWithTheMouse()
	{
		TestGame.Boot();
		// TestGame.Play doesn't choose a control scheme, so the level is loaded here by hand and
		// the guards are removed the same way.
		Player.ControlScheme = CritterEscape.ControlSchemes.LineDraw;
		Player.CurrentChapter = 1;
		CritterEscape.LoadLevel(1);
		TestGame.Until(() => CritterEscape.GameplayActive && Player.Object != null);
		foreach (CEEnemy e in UnityEngine.Object.FindObjectsOfType<CEEnemy>()) UnityEngine.Object.DestroyImmediate(e.gameObject);
		CEPlayer p = Player.Object;
		float distance = Player.Data.TotalDistanceTraveled;
		Host.Run(3f);
		Input.SetMousePosition(new Vector3(640, 360, 0));
		Input.SetMouseButton(0, true);
		// Press, then move 10 px per frame up to y = 500. The path's last point must lie more than
		// 4 units ahead while the player hasn't moved yet.
		for (int y = 370; y <= 500; y += 10)
		{
			Host.Frame();
			Input.SetMousePosition(new Vector3(640, y, 0));
		}
		Host.Frame();
		Vector3 end = CritterEscape.ActiveLineDrawer.Path[CritterEscape.ActiveLineDrawer.Path.Count - 1];
		Assert.True(end.z > 4f, end.ToString());
		Near(Vector3.zero, p.transform.position, 0.001f);
		float started = CritterEscape.TimeLevelStarted;
		Input.SetMouseButton(0, false);
		Host.Run(3f);
		Near(end, p.transform.position, 1.1f);
		// Releasing starts the walk. The start time must have moved past the earlier value but
		// stay at least two seconds back, and walking a drawn line leaves the distance stat
		// unchanged.
		Assert.True(CritterEscape.TimeLevelStarted > started && CritterEscape.TimeLevelStarted < Time.time - 2f);
		Assert.Equal(distance, Player.Data.TotalDistanceTraveled);
	}

	/// <summary>
	/// Finds the "Body" renderer under the named form, so enabled shows which form is visible.
	/// </summary>
	static Renderer Body(CEPlayer p, string form = "Critter") => p.transform.Find(form + "/Body").GetComponent<Renderer>();

	[Fact]
	public void CrystalPowerTurnsTheCritterIntoTheHulkForItsTime()
	{
		// Hulk mode lasts between 6.8 and 7.1 seconds and swaps the Hulk body in for the
		// critter's. The minor crystal lasts between 1.8 and 2.3 seconds.
		CEPlayer p = TestGame.Play(1);
		p.ActivateCrystalPower();
		Host.Frame();
		Assert.True(p.HulkMode && Body(p, "Hulk").enabled && !Body(p).enabled);
		Host.Run(6.8f);
		Assert.True(p.HulkMode);
		Host.Run(0.3f);
		Assert.True(!p.HulkMode && !Body(p, "Hulk").enabled && Body(p).enabled);
		p.ActivateMinorCrystalPower();
		Host.Run(1.8f);
		Assert.True(p.HulkMode);
		Host.Run(0.5f);
		Assert.False(p.HulkMode);
	}

	[Fact]
	public void TimedPowerupsSetTheirModeAndEndOnTime()
	{
		CEPlayer p = TestGame.Play(1);
		p.ActivateGaseous();
		p.ActivateLightning();
		p.ActivateWelkUniform();
		Host.Frame();
		// Lightning sets the bonus speed and the trail. Welk uniform sets disguise, the hat and
		// the attack range. Gaseous sets the body tint.
		Assert.True(p.GaseousMode && p.DisguiseMode && p.WelkHat.enabled);
		Assert.Equal(13f, p.BonusSpeed);
		Assert.Equal(48f, p.AttackRange);
		Assert.Equal(0.455f, Body(p).material.GetColor("_Color").r, 3);
		Assert.NotNull(p.transform.Find("Trailbone").GetComponent<TrailRenderer>());
		Host.Run(4f);
		// Taking gaseous again at about 4 s keeps it on after the other two have ended, and it
		// then ends within four more seconds.
		p.ActivateGaseous();
		Host.Run(3.6f);
		Assert.True(p.GaseousMode);
		Assert.True(!p.DisguiseMode && !p.WelkHat.enabled);
		Assert.Equal(0f, p.BonusSpeed);
		Assert.Equal(24f, p.AttackRange);
		Assert.Null(p.transform.Find("Trailbone").GetComponent<TrailRenderer>());
		Host.Run(4f);
		Assert.False(p.GaseousMode);
		Assert.Equal(Color.white, Body(p).material.GetColor("_Color"));

		// Ghost clears a running alarm at once. Its footprints are gone by 5.6 s, while stealth
		// lasts until about 7.1 s.
		CritterEscape.AlarmDuration = 5;
		p.ActivateGhost();
		Host.Frame();
		Assert.True(p.StealthMode);
		Assert.Equal(0f, CritterEscape.AlarmDuration);
		Assert.Equal(0.15f, Body(p).material.GetColor("_MyColor").a, 3);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<StealthFootprints>());
		Host.Run(5.6f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<StealthFootprints>());
		Assert.True(p.StealthMode);
		Host.Run(1.5f);
		Assert.False(p.StealthMode);
	}

	[Fact]
	public void InfiniPowerupsLastAndMightyMuckOverridesTheTimedOnes()
	{
		CEPlayer p = TestGame.Play(1);
		p.ActivateInfiniGaseous();
		p.ActivateInfiniLightning();
		p.ActivateInfiniWelkUniform();
		p.ActivateInfiniGhost();
		p.ActivateInfiniHulk();
		// Timed versions taken after the infini ones must not end them. All four modes still hold
		// at 10 s.
		p.ActivateWelkUniform();
		p.ActivateGhost();
		p.ActivateCrystalPower();
		Host.Run(10f);
		Assert.True(p.GaseousMode && p.DisguiseMode && p.StealthMode && p.HulkMode);
		Assert.Equal(13f, p.BonusSpeed);

		p = TestGame.Play(1);
		// Mighty muck overrides the crystal's hulk form, sets its own speed of 17 and plays its
		// own theme loop.
		p.ActivateMightyMuck();
		p.ActivateLightning();
		p.ActivateCrystalPower();
		Host.Run(10f);
		Assert.True(p.MightyMuckActive && !p.HulkMode && Body(p, "MightyMuck").enabled && !Body(p).enabled);
		Assert.Equal(17f, p.BonusSpeed);
		Assert.Equal("mightymuck_loop", CritterEscape.ActiveTheme.clip.name);
	}

	[Fact]
	public void InfiniPowerupsTakenMidTimedOnesKeepTheirLook()
	{
		CEPlayer p = TestGame.Play(1);
		// The infini version is taken late in the timed one. When the timed effect would have run
		// out, the hat and the disguise must stay.
		p.ActivateWelkUniform();
		Host.Run(6f);
		p.ActivateInfiniWelkUniform();
		Host.Run(2f);
		Assert.True(p.DisguiseMode && p.WelkHat.enabled);

		p.ActivateGhost();
		Host.Frame();
		p.ActivateGaseous();
		Host.Run(5.2f);
		Assert.Equal(0.455f, Body(p).material.GetColor("_Color").r, 3);

		Host.Run(3f);
		p.ActivateGaseous();
		Renderer gas = p.transform.Find("Gaseous(Clone)").GetComponent<Renderer>();
		Host.Run(5.5f);
		// Waits for the second gaseous to hide its renderer. The infini gaseous that follows must
		// show that same renderer again.
		TestGame.Until(() => !gas.enabled);
		p.ActivateInfiniGaseous();
		Host.Run(2f);
		Assert.True(p.GaseousMode && gas.enabled);

		p.ActivateCrystalPower();
		Host.Run(6f);
		// Taken late in the crystal's time, the infini hulk keeps the Hulk body at unit scale.
		p.ActivateInfiniHulk();
		Host.Run(2f);
		Assert.True(p.HulkMode && Body(p, "Hulk").enabled);
		Assert.Equal(Vector3.one, p.transform.Find("Hulk").localScale);
	}

	[Fact]
	public void EveryDeathStopsGameplayAndFailsTheLevelOnce()
	{
		CEPlayer p = TestGame.Play(1);
		// Hulk is on before each death, so every death must also end hulk mode.
		p.ActivateCrystalPower();
		Host.Frame();
		foreach (string death in new[] { "death", "burned", "sink", "zapped", "splat" })
		{
			Action kill = death == "death" ? p.SetCaught : death == "burned" ? p.SetBurned : death == "sink" ? p.SetMelted : death == "zapped" ? p.SetSliced : p.SetSplattered;
			// The log is cleared before each death, so the Single assert below counts exactly one
			// failure for it.
			TestGame.Log.Clear();
			kill();
			// A second kill right after the first must change nothing: the first death's clip
			// stays and no second failure is logged.
			p.SetCaught();
			Assert.True(!CritterEscape.GameplayActive && p.HasDied && !p.HulkMode);
			Assert.True(death == "splat" ? !Body(p).enabled && p.transform.Find("CritterSplat(Clone)") != null : Clip(p, death), death);
			Assert.Equal(Vector3.zero, Hold(p, 0.3f, KeyCode.W));
			TestGame.Until(() => TestGame.Log.Contains("Level Failed!"), 2f);
			CEPlayer old = p;
			// The level restarts with a new player object, and the loop goes on with that one.
			TestGame.Until(() => CritterEscape.GameplayActive && Player.Object != old);
			Assert.Single(TestGame.Log.FindAll(l => l == "Level Failed!"));
			p = Player.Object;
		}
	}

	[Fact]
	public void CostumesSwapTheHatAndUndoThePreviousEffect()
	{
		CEPlayer p = TestGame.Play(1);
		GameObject hat = p.Helmet;
		// The old helmet is destroyed and compares equal to null. A new one named "Helmet" hangs
		// under "Critter".
		p.ActivateCostume(5);
		Host.Frame();
		Assert.True(hat == null && p.Helmet != null && p.Helmet.name == "Helmet");
		Assert.Same(p.transform.Find("Critter"), p.Helmet.transform.parent);
		Assert.Equal("active_5_critter", p.PrimaryCritterRenderer.sharedMaterial.name);
		// Costume 9 lowers EnemyViewMod to 0.8. Costume 12 restores it, returns to the base
		// material and adds 4 speed. Costume 7 removes that speed and plays its own theme.
		p.ActivateCostume(9);
		Assert.Equal(0.8f, CritterEscape.EnemyViewMod);
		Assert.Equal("active_9", p.PrimaryCritterRenderer.sharedMaterial.name);
		float speed = p.Speed;
		p.ActivateCostume(12);
		Assert.Equal(1f, CritterEscape.EnemyViewMod);
		Assert.Same(p.BaseCritterMaterial, p.PrimaryCritterRenderer.sharedMaterial);
		Assert.Equal(speed + 4f, p.Speed);
		p.ActivateCostume(7);
		Assert.Equal(speed, p.Speed);
		Assert.Equal("costume_theme_7", CritterEscape.ActiveTheme.clip.name);
		// Costume 0 returns to the lab theme.
		p.ActivateCostume(0);
		Assert.Equal("lab_theme", CritterEscape.ActiveTheme.clip.name);
		Assert.Equal(0, Player.ActiveCostume);
	}

	[Fact]
	public void TriforceHoldsThePlayerAndZoomsTheCamera()
	{
		CEPlayer p = TestGame.Play(1);
		Transform t = new GameObject("Triforce").transform;
		// The triforce is parented to TriforceBone. The player can't move, the clip keeps playing,
		// and the zoom is held at 2 against scrolling.
		p.DoTriforceAnim(t);
		Assert.True(Clip(p, "triforce"));
		Assert.Same(p.TriforceBone, t.parent);
		Assert.Equal(Vector3.zero, Hold(p, 0.3f, KeyCode.W));
		Assert.True(Clip(p, "triforce"));
		Scroll(-1f);
		Assert.Equal(2f, Player.CameraZoom);

		p = TestGame.Play(1);
		// The bonus triforce plays the same clip but leaves the zoom free to scroll.
		p.DoBonusTriforceAnim(new GameObject("Triforce").transform);
		Assert.True(Clip(p, "triforce"));
		float zoom = Player.CameraZoom;
		Scroll(-1f);
		Assert.Equal(zoom + 1f, Player.CameraZoom);
	}

	[Fact]
	public void TemporaryTriforceEndsAfterThreeSeconds()
	{
		CEPlayer p = TestGame.Play(1);
		float zoom = ZoomTo35();
		Transform t = new GameObject("Triforce").transform;
		// The temporary triforce holds zoom 2 and the player for three seconds. It then destroys
		// the triforce object, restores zoom 3.5 and gives back movement and the normal clips.
		p.DoTriforceAnimTemp(t);
		Host.Frame();
		Assert.Equal(2f, Player.CameraZoom);
		Assert.Equal(Vector3.zero, Hold(p, 2.5f, KeyCode.W));
		Host.Run(0.5f);
		Assert.True(t == null);
		Assert.Equal(zoom, Player.CameraZoom);
		Assert.True(Hold(p, 0.3f, KeyCode.W).z > 2f);
		Assert.False(Clip(p, "triforce"));
	}

	[Fact]
	public void GrabPlaysInChapter6AndHulkAttackHitsTheTarget()
	{
		CEPlayer p = TestGame.Play(1);
		Input.SetKey(KeyCode.W, true);
		// In level 1 a grab request while running leaves the run clip playing.
		p.SetWantsToGrab();
		Host.Run(0.2f);
		Assert.True(Clip(p, "run"));

		p = TestGame.Play(133);
		Input.SetKey(KeyCode.W, true);
		Host.Run(0.2f);
		p.SetWantsToGrab();
		Host.Run(0.2f);
		Assert.True(Clip(p, "grab_1") || Clip(p, "grab_2") || Clip(p, "grab_3"));
		// A request made during a grab is dropped, so WantsToGrab is false straight away. After
		// 0.6 s the frolick clip plays.
		p.SetWantsToGrab();
		Assert.False(p.WantsToGrab);
		Host.Run(0.6f);
		Assert.True(Clip(p, "frolick"));
		Input.SetKey(KeyCode.W, false);

		GameObject target = new GameObject("Target");
		target.transform.position = new Vector3(2, 0, 5);
		target.AddComponent<BoxCollider>().size = new Vector3(1, 3, 1);
		// The hit effect becomes a child of the target, and the assert needs it at the target's x
		// and z at height 3.
		p.HulkAttack(target.transform);
		Transform hit = target.transform.Find("HulkHit(Clone)");
		Near(new Vector3(2, 3, 5), hit.position, 0.001f);
	}
}
