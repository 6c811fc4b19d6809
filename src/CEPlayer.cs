/*
 * Drives the player critter: its setup, control input, movement, animation, power-ups, costumes
 * and the death sequences that end a level. OnInitialized caches the three models (critter, hulk,
 * mighty muck), their renderers and two shaders, then starts footsteps and applies the saved
 * costume. Each frame, OnEnterFrame reads DPad or keyboard input, and each AI tick, OnAITick
 * follows the drawn line path; both steer through SetDestination, SpeedMod and SetAnimation, and
 * AdvanceTowardPoint turns that into CharacterController motion. Timed powers run as coroutines
 * started and stopped by name, which lets a re-trigger restart them. They share the mode flags,
 * BaseColor, GhostTime and BonusSpeed, and the "Infini" variants set the same flags with no
 * coroutine to clear them. Death sequences set HasDied first, which blocks every later death call.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class CEPlayer : CECharacter
{
	private bool ControlsDisabled;
	[HideInInspector]
	public bool HulkMode;
	[HideInInspector]
	public bool StealthMode;
	[HideInInspector]
	public bool DisguiseMode;
	[HideInInspector]
	public bool GaseousMode;
	public float BoostSpeed;
	/// <summary>
	/// Reach used for attacks: 24 by default, 48 during a dash and 55 under mighty muck; the timed
	/// dash puts it back to 24 when it ends.
	/// </summary>
	public float AttackRange = 24;

	/// <summary>
	/// Added to Speed for movement, run-animation speed and footstep timing: 13 during a dash, 17
	/// under mighty muck, 0 otherwise.
	/// </summary>
	[HideInInspector]
	public float BonusSpeed;

	private Color DefaultColor;
	/// <summary>
	/// Colour the critter returns to when a flash or ghost effect ends; white normally and
	/// GaseousColor while gaseous.
	/// </summary>
	private Color BaseColor;
	private Color GaseousColor;
	private Color GhostColor;
	/// <summary>
	/// Seconds the hulk and ghost timers last in total, counting their 1.5 s closing phases; set to
	/// 5 at start, 7 by the crystal power and 2 by the minor crystal power.
	/// </summary>
	private float GhostTime;
	private float GhostTimeCurrent;
	private GameObject CachedCritterModel;
	private GameObject CachedHulkModel;
	private GameObject CachedMightyMuckModel;
	/// <summary>
	/// Every critter renderer except the object named "Helmet", which is kept in HelmetRenderers so
	/// hats can be shown and hidden on their own.
	/// </summary>
	public Renderer[] CachedCritterRenderers;
	private Renderer[] CachedHulkRenderers;
	private Renderer[] CachedMightyMuckRenderers;
	private GameObject GaseousParticle;
	private GameObject StealthPrints;
	/// <summary>
	/// Trail added to the "Trailbone" child when a dash or mighty muck starts; the timed dash
	/// destroys it after 7.5 s.
	/// </summary>
	private TrailRenderer DashTrail;
	public Transform TriforceBone;
	public GameObject pHulkHit;
	public GameObject pGaseous;
	public GameObject pZap;
	public Transform ZapBone;

	public AudioClip sFootstep1, sFootstep2, sFootstep3, sFootstep4, sFootstep5;
	public AudioClip sHulkStep1, sHulkStep2;
	public AudioClip sDeath;
	public AudioClip sBurned;
	public AudioClip sSliced;
	public AudioClip sSmashed;
	public AudioClip sSink;

	private bool isHulkStep1;
	private bool WasBurned;
	private bool WasMelted;
	private bool WasSliced;
	/// <summary>
	/// Set by the infinite powers and never cleared here; they keep the timed versions from
	/// starting or from ending the effect.
	/// </summary>
	private bool InfiniLightningActive, InfiniWelkUniformActive, InfiniGhostActive;
	private bool InfiniHulkActive;
	public bool MightyMuckActive;

	public GameObject MeltingCritterPrefab;
	public GameObject SlicedCritterPrefab;
	public GameObject CritterSplatPrefab;

	public Renderer WelkHat;
	public GameObject Helmet;
	public Renderer[] HelmetRenderers;

	[HideInInspector]
	public bool WantsToGrab;
	private bool IsGrabbing;
	private bool IsFrozen;
	/// <summary>
	/// True until the first ActivateCostume call, so that call has no previous costume to undo.
	/// </summary>
	private bool FirstHatLoad = true;

	/// <summary>
	/// Stays false until the player first moves; until then OnEnterFrame keeps resetting the level
	/// start time.
	/// </summary>
	private bool hasMoved;
	private float DistanceTraveled;

	private Shader UnlitShader, UnlitAlphaShader;

	/// <summary>
	/// True while a dash is active, so a new dash or mighty muck knows to stop the running
	/// Lightning coroutine.
	/// </summary>
	private bool Speeding;
	/// <summary>
	/// Counts consecutive AI ticks spent idle with pathing on; OnAITick resets it on any tick that
	/// fails either test.
	/// </summary>
	private int IdleCounter;

	public Renderer PrimaryCritterRenderer;
	public Material BaseCritterMaterial;
	public int CurrentLinePathIndex;
	/// <summary>
	/// Set once the line-draw path has one point left and the critter has been sent to it.
	/// </summary>
	public bool OnLastNode;
	/// <summary>
	/// True between a mouse press and its release in DPad mode; dPadPosition holds the screen point
	/// where the press began and serves as the stick centre.
	/// </summary>
	private bool dPadActive;
	private Vector3 dPadPosition;

	public enum AnimationStates
	{
		IDLE,
		RUN,
		WALK,
		ATTACK,
		DEATH
	}

	/// <summary>
	/// Sets up the player once. Everything later depends on the cached models and renderers made
	/// here, so the costume is applied only at the very end, after Helmet and its renderers are
	/// known.
	/// </summary>
	public override void OnInitialized()
	{
		base.OnInitialized();

		ObeysAnimationStates = false;

		// Registers this object as the player that other code reaches through Player.Object.
		Player.Object = this;

		// SetMaterialColor switches renderers between these two shaders depending on the colour's
		// alpha.
		UnlitShader = Shader.Find("Selrolin/UnlitColoredTexture");
		UnlitAlphaShader = Shader.Find("Selrolin/Simple_UnlitColoredTexture_Trans");

		DistanceTraveled = 0;

		SetFaction("Team1");

		ActivateAI(0.03f);

		// Each of these children must exist; Find returns null for a missing child and reading
		// .gameObject then throws.
		CachedCritterModel = CachedTransform.Find("Critter").gameObject;
		CachedHulkModel = CachedTransform.Find("Hulk").gameObject;
		CachedMightyMuckModel = CachedTransform.Find("MightyMuck").gameObject;

		List<Renderer> baseCritterRenderers = new List<Renderer>();
		// The true argument includes inactive children, so renderers on disabled parts are cached
		// too.
		foreach (Renderer tmpRend in CachedCritterModel.GetComponentsInChildren<Renderer>(true))
		{
			if (tmpRend.gameObject.name != "Helmet")
			{
				baseCritterRenderers.Add(tmpRend);
			}
		}

		CachedCritterRenderers = baseCritterRenderers.ToArray();

		CachedHulkRenderers = CachedHulkModel.GetComponentsInChildren<Renderer>(true);
		CachedMightyMuckRenderers = CachedMightyMuckModel.GetComponentsInChildren<Renderer>(true);

		if (Helmet != null)
		{
			HelmetRenderers = Helmet.GetComponentsInChildren<Renderer>(true);
		}

		// Only the plain critter is visible at start; hulk and muck renderers are switched on by
		// their powers.
		DisableRenderers(CachedHulkRenderers);
		DisableRenderers(CachedMightyMuckRenderers);

		SetAnimation(AnimationStates.IDLE);

		IgnoreSleepTimer = true;

		// Hides the Welk hat and shows the helmet, the default look.
		HatOff();

		DefaultColor = Color.white;
		BaseColor = Color.white;
		GaseousColor = new Color(0.455f, 0.673f, 0.098f, 1f);

		// Its alpha is below 1, so SetMaterialColor draws it with the transparent shader.
		GhostColor = new Color(5, 5, 5, 0.15f);
		GhostTime = 5;

		// In line-draw mode the camera is not pointed at the critter here.
		if (Player.ControlScheme != CritterEscape.ControlSchemes.LineDraw)
		{
			Camera.main.GetComponent<CameraController>().SetTarget(CachedTransform, false);
		}

		// In the HILL chapter the helmet stays hidden.
		if (Player.CurrentChapter == (int)ChapterIdentifiers.HILL)
		{
			if (Helmet != null)
			{
				DisableRenderers(HelmetRenderers);
			}
		}

		// Started by name once here; the loop stops on death or when mighty muck starts, and
		// nothing in this class restarts it.
		StartCoroutine("FootstepsRoutine");

		ActivateCostume(Player.ActiveCostume);
	}

	public override void OnWaypointReached()
	{
		base.OnWaypointReached();
	}

	public override void OnDestinationReached()
	{
		base.OnDestinationReached();
	}

	/// <summary>
	/// Runs on each AI tick: drops assailants, keeps the alarm off in stealth, detects being stuck,
	/// and in line-draw mode walks the critter along the drawn path.
	/// </summary>
	public override void OnAITick()
	{
		base.OnAITick();

		// While hidden or disguised the critter has no assailants, which also stops the scared
		// idle and run animations.
		if (StealthMode || DisguiseMode)
		{
			Assailants.Clear();
		}
		else
		{
			// Destroyed characters compare equal to null in Unity. They are collected first and
			// removed afterwards, because removing items while enumerating the same collection
			// breaks the enumeration.
			List<CECharacter> deletionList = new List<CECharacter>();
			foreach (CECharacter tmpChar in Assailants)
			{
				if (tmpChar == null)
				{
					deletionList.Add(tmpChar);
				}
			}

			foreach (CECharacter tmpChar in deletionList)
			{
				Assailants.Remove(tmpChar);
			}
		}

		if (StealthMode)
		{
			CritterEscape.AlarmDuration = 0;
		}

		if (IsIdle && PathingEnabled)
		{
			// After more than five idle ticks in a row with pathing on, the critter is treated as
			// arrived so the path logic moves on.
			IdleCounter++;

			if (IdleCounter > 5)
			{
				AtDestination = true;
			}
		}
		else
		{
			IdleCounter = 0;
		}

		// Line-draw control only runs while gameplay is active and the critter is not encumbered.
		if (CritterEscape.GameplayActive && !Encumbered() && Player.ControlScheme == CritterEscape.ControlSchemes.LineDraw)
		{
			bool doIdle = true;

			// While the player is still drawing, doIdle stays true and the critter waits in place.
			if (!CritterEscape.ActiveLineDrawer.isDrawing)
			{
				if (AtDestination)
				{
					// Example: with one point left and OnLastNode false, the critter is sent to
					// Path[0] and OnLastNode is set, so this branch runs only once.
					if (CritterEscape.ActiveLineDrawer.Path.Count == 1 && !OnLastNode)
					{
						OnLastNode = true;
						SetDestination(CritterEscape.ActiveLineDrawer.Path[0]);
					}
					else
					{
						// Each pass aims at the next point and drops the point just reached; it
						// stops once AtDestination turns false or only one point remains.
						while (AtDestination && CritterEscape.ActiveLineDrawer.Path.Count > 1)
						{
							SetDestination(CritterEscape.ActiveLineDrawer.Path[1]);
							CritterEscape.ActiveLineDrawer.Path.RemoveAt(0);
						}
					}
				}

				// Lets the drawer refresh what it shows of the path after points were consumed.
				CritterEscape.ActiveLineDrawer.UpdateCritterPath();

				// Still travelling: full speed with the run animation, and counts as having moved
				// for the level timer.
				if (!AtDestination)
				{
					doIdle = false;
					SpeedMod = 1f;
					hasMoved = true;
					SetAnimation(AnimationStates.RUN);
				}
				else if (OnLastNode)
				{
					if (CritterEscape.ActiveLineDrawer.Path.Count > 0)
					{
						CritterEscape.ActiveLineDrawer.Path.RemoveAt(0);
					}

					CritterEscape.ActiveLineDrawer.CamTarget.GetComponent<Renderer>().enabled = false;
				}
			}

			// Reached for drawing, for arrival, or for a finished path: speed drops to 0 and the
			// destination is pinned to the current position.
			if (doIdle)
			{
				SpeedMod = 0;
				SetDestination(CachedTransform.position);
				SetAnimation(AnimationStates.IDLE);
			}
		}
	}

	public override void OnStatModified(string theStat, float byAmount)
	{
		base.OnStatModified(theStat, byAmount);
	}

	/// <summary>
	/// The footprint object is a separate scene object, so it is destroyed along with the player.
	/// </summary>
	public override void OnDestroyed()
	{
		base.OnDestroyed();

		if (StealthPrints != null)
		{
			Destroy(StealthPrints);
		}
	}

	/// <summary>
	/// Any generic death from the base class plays the capture sequence.
	/// </summary>
	public override void Die()
	{
		SetCaught();
	}

	public void SetCaught()
	{
		if (!HasDied)
		{
			StartCoroutine(CaptureSequence());
		}
	}

	/// <summary>
	/// Same as the parameterless version, but first turns to face whoever made the catch.
	/// </summary>
	public void SetCaught(Transform caughtBy)
	{
		if (!HasDied)
		{
			FacePoint(caughtBy.position);
			StartCoroutine(CaptureSequence());
		}
	}

	/// <summary>
	/// Shared death pattern: stop gameplay, mark dead, end the hulk, freeze, animate, play a sound,
	/// then report failure after a delay. HasDied is set before the first yield, so a second death
	/// call in the same frame already sees it.
	/// </summary>
	private IEnumerator CaptureSequence()
	{
		CritterEscape.GameplayActive = false;
		HasDied = true;

		// WaitForSeconds runs on scaled time, so timeScale is restored to 1 to make the delay
		// below actually pass.
		Time.timeScale = 1;

		HulkStop();

		Speed = 0;

		SetAnimation(AnimationStates.DEATH);

		CritterEscape.PlaySound(sDeath, 1f);

		yield return new WaitForSeconds(1);

		CritterEscape.LevelFailed();
	}

	public void SetBurned()
	{
		if (!HasDied)
		{
			StartCoroutine(BurnSequence());
		}
	}

	/// <summary>
	/// Burn death: WasBurned makes SetAnimation play "burned", and the critter is darkened before
	/// the animation starts; failure is reported after 1.5 s.
	/// </summary>
	private IEnumerator BurnSequence()
	{
		CritterEscape.GameplayActive = false;

		HulkStop();

		HasDied = true;

		Time.timeScale = 1;

		Speed = 0;

		WasBurned = true;

		// Opaque dark grey; alpha 1 selects the opaque shader.
		SetMaterialColor(new Color(0.2f, 0.2f, 0.2f, 1f));

		SetAnimation(AnimationStates.DEATH);

		CritterEscape.PlaySound(sBurned, 1f);

		yield return new WaitForSeconds(1.5f);

		CritterEscape.LevelFailed();
	}

	public void SetMelted()
	{
		if (!HasDied)
		{
			StartCoroutine(MeltSequence());
		}
	}

	/// <summary>
	/// Melt death: WasMelted makes SetAnimation choose "sink", with no colour change.
	/// </summary>
	private IEnumerator MeltSequence()
	{
		CritterEscape.GameplayActive = false;

		HulkStop();

		HasDied = true;

		Time.timeScale = 1;

		Speed = 0;

		WasMelted = true;

		SetAnimation(AnimationStates.DEATH);

		CritterEscape.PlaySound(sSink, 1f);

		yield return new WaitForSeconds(1.5f);

		CritterEscape.LevelFailed();
	}

	public void SetSliced()
	{
		if (!HasDied)
		{
			StartCoroutine(SliceSequence());
		}
	}

	/// <summary>
	/// Slice death: the zap effect is parented to ZapBone so it follows the animated bone,
	/// WasSliced selects the "zapped" clip, and the body is darkened.
	/// </summary>
	private IEnumerator SliceSequence()
	{
		CritterEscape.GameplayActive = false;

		HulkStop();

		HasDied = true;

		Time.timeScale = 1;

		Speed = 0;

		WasSliced = true;

		GameObject zap = GameObject.Instantiate(pZap) as GameObject;
		zap.transform.position = ZapBone.position;
		zap.transform.rotation = ZapBone.rotation;
		zap.transform.parent = ZapBone;

		SetMaterialColor(new Color(0.2f, 0.2f, 0.2f, 1f));

		SetAnimation(AnimationStates.DEATH);

		CritterEscape.PlaySound(sSliced, 1f);

		yield return new WaitForSeconds(1.5f);

		CritterEscape.LevelFailed();
	}

	public void SetSplattered()
	{
		if (!HasDied)
		{
			StartCoroutine(SplatterSequence());
		}
	}

	/// <summary>
	/// Splat death: hides critter, helmet and hulk renderers and leaves a splat prefab parented 0.3
	/// units above the player, with no death animation.
	/// </summary>
	private IEnumerator SplatterSequence()
	{
		CritterEscape.GameplayActive = false;

		HulkStop();

		HasDied = true;

		Time.timeScale = 1;

		Speed = 0;

		DisableRenderers(CachedCritterRenderers);
		DisableRenderers(HelmetRenderers);
		DisableRenderers(CachedHulkRenderers);

		GameObject splat = Instantiate(CritterSplatPrefab) as GameObject;

		splat.transform.position = CachedTransform.position + new Vector3(0f, 0.3f, 0f);
		splat.transform.parent = CachedTransform;

		CritterEscape.PlaySound(sSmashed, 1f);

		yield return new WaitForSeconds(1.5f);

		CritterEscape.LevelFailed();
	}

	/// <summary>
	/// Stopping the running coroutine first means a new pickup restarts the full 7.5 s instead of
	/// stacking a second run.
	/// </summary>
	public void ActivateGaseous()
	{
		if (GaseousMode)
		{
			StopCoroutine("Gaseous");
		}

		StartCoroutine("Gaseous");
	}

	/// <summary>
	/// Permanent gaseous state: the same setup as Gaseous but without the timed end, so GaseousMode
	/// stays true.
	/// </summary>
	public void ActivateInfiniGaseous()
	{
		if (GaseousMode)
		{
			StopCoroutine("Gaseous");
			StopCoroutine("GaseousTimer");
		}

		AddPoofEffect();

		if (GaseousParticle == null)
		{
			GaseousParticle = Instantiate(pGaseous) as GameObject;
			GaseousParticle.transform.position = CachedTransform.position;
			GaseousParticle.transform.parent = CachedTransform;
		}
		GaseousParticle.GetComponent<Renderer>().enabled = true;

		BaseColor = GaseousColor;

		// In stealth, the ghost colour has priority; BaseColor is still updated, so later flashes
		// return to gaseous green.
		if (!StealthMode)
		{
			SetMaterialColor(BaseColor);
		}
		GaseousMode = true;
	}

	/// <summary>
	/// Timed gaseous state lasting 7.5 s: 5.5 s steady, then a 2 s end phase in which GaseousTimer
	/// flashes, then back to the default colour and the particle is destroyed.
	/// </summary>
	private IEnumerator Gaseous()
	{
		AddPoofEffect();

		if (GaseousParticle == null)
		{
			GaseousParticle = Instantiate(pGaseous) as GameObject;
			GaseousParticle.transform.position = CachedTransform.position + new Vector3(0, 4, 0);
			GaseousParticle.transform.parent = CachedTransform;
		}

		// Cuts off flashing left over from an earlier pickup, so it cannot toggle the particle
		// while this run is steady.
		StopCoroutine("GaseousTimer");

		GaseousParticle.GetComponent<Renderer>().enabled = true;

		GaseousMode = true;

		BaseColor = GaseousColor;
		if (!StealthMode)
		{
			SetMaterialColor(BaseColor);
		}

		yield return new WaitForSeconds(5.5f);

		// The flashing takes 1.4 s (eleven 0.1 s and six 0.05 s waits), so it finishes inside the
		// 2 s wait that follows.
		ActivateGaseousTimer();

		yield return new WaitForSeconds(2.0f);

		BaseColor = DefaultColor;

		if (!StealthMode)
		{
			SetMaterialColor(BaseColor);
		}

		GaseousMode = false;

		// Destroying the particle makes the next Gaseous call create a new one.
		Destroy(GaseousParticle);
	}

	private void ActivateGaseousTimer()
	{
		StartCoroutine("GaseousTimer");
	}

	/// <summary>
	/// Blinks the gas particle and the critter colour between BaseColor and DefaultColor, ending
	/// with both off. It reads GaseousParticle each step, so it must run only while that object
	/// exists. Colours are skipped in stealth.
	/// </summary>
	private IEnumerator GaseousTimer()
	{
		GaseousParticle.GetComponent<Renderer>().enabled = true;
		if (!StealthMode)
		{
			SetMaterialColor(BaseColor);
		}
		yield return new WaitForSeconds(0.1f);
		GaseousParticle.GetComponent<Renderer>().enabled = false;
		if (!StealthMode)
		{
			SetMaterialColor(DefaultColor);
		}
		yield return new WaitForSeconds(0.1f);
		GaseousParticle.GetComponent<Renderer>().enabled = true;
		if (!StealthMode)
		{
			SetMaterialColor(BaseColor);
		}
		yield return new WaitForSeconds(0.1f);
		GaseousParticle.GetComponent<Renderer>().enabled = false;
		if (!StealthMode)
		{
			SetMaterialColor(DefaultColor);
		}
		yield return new WaitForSeconds(0.1f);

		GaseousParticle.GetComponent<Renderer>().enabled = true;
		if (!StealthMode)
		{
			SetMaterialColor(BaseColor);
		}

		yield return new WaitForSeconds(0.1f);

		GaseousParticle.GetComponent<Renderer>().enabled = false;
		if (!StealthMode)
		{
			SetMaterialColor(DefaultColor);
		}

		yield return new WaitForSeconds(0.1f);

		GaseousParticle.GetComponent<Renderer>().enabled = true;
		if (!StealthMode)
		{
			SetMaterialColor(BaseColor);
		}

		yield return new WaitForSeconds(0.1f);

		GaseousParticle.GetComponent<Renderer>().enabled = false;
		if (!StealthMode)
		{
			SetMaterialColor(DefaultColor);
		}

		yield return new WaitForSeconds(0.1f);

		GaseousParticle.GetComponent<Renderer>().enabled = true;
		if (!StealthMode)
		{
			SetMaterialColor(BaseColor);
		}

		yield return new WaitForSeconds(0.1f);

		GaseousParticle.GetComponent<Renderer>().enabled = false;
		if (!StealthMode)
		{
			SetMaterialColor(DefaultColor);
		}

		yield return new WaitForSeconds(0.1f);

		GaseousParticle.GetComponent<Renderer>().enabled = true;
		if (!StealthMode)
		{
			SetMaterialColor(BaseColor);
		}

		yield return new WaitForSeconds(0.1f);

		GaseousParticle.GetComponent<Renderer>().enabled = false;
		if (!StealthMode)
		{
			SetMaterialColor(DefaultColor);
		}

		yield return new WaitForSeconds(0.05f);

		GaseousParticle.GetComponent<Renderer>().enabled = true;
		if (!StealthMode)
		{
			SetMaterialColor(BaseColor);
		}

		yield return new WaitForSeconds(0.05f);

		GaseousParticle.GetComponent<Renderer>().enabled = false;
		if (!StealthMode)
		{
			SetMaterialColor(DefaultColor);
		}

		yield return new WaitForSeconds(0.05f);

		GaseousParticle.GetComponent<Renderer>().enabled = true;
		if (!StealthMode)
		{
			SetMaterialColor(BaseColor);
		}

		yield return new WaitForSeconds(0.05f);

		GaseousParticle.GetComponent<Renderer>().enabled = false;
		if (!StealthMode)
		{
			SetMaterialColor(DefaultColor);
		}

		yield return new WaitForSeconds(0.05f);

		GaseousParticle.GetComponent<Renderer>().enabled = true;
		if (!StealthMode)
		{
			SetMaterialColor(BaseColor);
		}

		yield return new WaitForSeconds(0.05f);

		GaseousParticle.GetComponent<Renderer>().enabled = false;
		if (!StealthMode)
		{
			SetMaterialColor(DefaultColor);
		}
	}

	/// <summary>
	/// Timed dash. Ignored while an infinite dash or mighty muck is active, since those already set
	/// a higher speed that the timed end would reset.
	/// </summary>
	public void ActivateLightning()
	{
		if (!InfiniLightningActive && !MightyMuckActive)
		{
			if (Speeding)
			{
				StopCoroutine("Lightning");
			}

			StartCoroutine("Lightning");
		}
	}

	/// <summary>
	/// Permanent dash: same trail, speed and range as Lightning, with no coroutine to take them
	/// back.
	/// </summary>
	public void ActivateInfiniLightning()
	{
		if (Speeding)
		{
			StopCoroutine("Lightning");
		}

		InfiniLightningActive = true;

		AddPoofEffect();

		if (DashTrail == null)
		{
			DashTrail = CachedTransform.Find("Trailbone").gameObject.AddComponent<TrailRenderer>();
			DashTrail.startWidth = 4;
			DashTrail.endWidth = 0;
			DashTrail.time = 1;
			DashTrail.material = ResourceManager.GetMaterial("DashMat");
		}

		Speeding = true;
		BonusSpeed = 13f;
		AttackRange = 48f;
	}

	/// <summary>
	/// The dash lasts 7.5 s. The speed and range changes are skipped under mighty muck, so that
	/// mode's 17 and 55 are not overwritten.
	/// </summary>
	private IEnumerator Lightning()
	{
		Speeding = true;

		AddPoofEffect();

		if (DashTrail == null)
		{
			DashTrail = CachedTransform.Find("Trailbone").gameObject.AddComponent<TrailRenderer>();
			DashTrail.startWidth = 4;
			DashTrail.endWidth = 0;
			DashTrail.time = 1;
			DashTrail.material = ResourceManager.GetMaterial("DashMat");
		}

		if (!MightyMuckActive)
		{
			BonusSpeed = 13f;
			AttackRange = 48f;
		}

		yield return new WaitForSeconds(7.5f);

		DashTrail.startWidth--;

		Destroy(DashTrail);

		Speeding = false;

		if (!MightyMuckActive)
		{
			BonusSpeed = 0;
			AttackRange = 24f;
		}
	}

	/// <summary>
	/// Timed disguise; ignored if a permanent disguise or mighty muck is active.
	/// </summary>
	public void ActivateWelkUniform()
	{
		if (!InfiniWelkUniformActive && !MightyMuckActive)
		{
			if (DisguiseMode)
			{
				StopCoroutine("WelkUniform");
			}

			StartCoroutine("WelkUniform");
		}
	}

	/// <summary>
	/// Permanent disguise: DisguiseMode stays true and the hat is put on directly instead of
	/// through the flashing timer.
	/// </summary>
	public void ActivateInfiniWelkUniform()
	{
		if (DisguiseMode)
		{
			StopCoroutine("WelkUniform");
			StopCoroutine("DisguiseTimer");
		}

		InfiniWelkUniformActive = true;

		AddPoofEffect();

		DisguiseMode = true;

		HatOn();

		CritterEscape.AlarmDuration = 0f;
	}

	/// <summary>
	/// DisguiseMode lasts 7.5 s and keeps the alarm reset at its start; the hat flashing runs
	/// beside it in DisguiseTimer.
	/// </summary>
	private IEnumerator WelkUniform()
	{
		AddPoofEffect();

		DisguiseMode = true;

		ActivateDisguiseTimer();

		CritterEscape.AlarmDuration = 0f;

		yield return new WaitForSeconds(7.5f);

		DisguiseMode = false;

		HatOff();
	}

	/// <summary>
	/// The Welk hat swaps in for the helmet only on the plain critter model; in hulk or muck form
	/// nothing changes.
	/// </summary>
	private void HatOn()
	{
		if (!HulkMode && !MightyMuckActive)
		{
			WelkHat.enabled = true;
			if (Helmet != null)
			{
				DisableRenderers(HelmetRenderers);
			}
		}
	}

	/// <summary>
	/// The Welk hat always goes off, but the helmet comes back only on the plain critter model.
	/// </summary>
	private void HatOff()
	{
		WelkHat.enabled = false;

		if (!HulkMode && !MightyMuckActive)
		{
			if (Helmet != null)
			{
				EnableRenderers(HelmetRenderers);
			}
		}
	}

	/// <summary>
	/// Restarts the flashing if one is already running.
	/// </summary>
	private void ActivateDisguiseTimer()
	{
		if (DisguiseMode)
		{
			StopCoroutine("DisguiseTimer");
		}

		StartCoroutine("DisguiseTimer");
	}

	/// <summary>
	/// Shows the hat for 5.5 s (GhostTime is 5, 7 or 2 here, all above 1.5), then flashes it for
	/// 1.5 s and ends with it off: 7 s in all, inside WelkUniform's 7.5 s.
	/// </summary>
	private IEnumerator DisguiseTimer()
	{
		HatOn();
		if (GhostTime > 1.5f)
		{
			yield return new WaitForSeconds(5.5f);
		}
		yield return new WaitForSeconds(0.1f);
		HatOff();
		yield return new WaitForSeconds(0.1f);
		HatOn();
		yield return new WaitForSeconds(0.1f);
		HatOff();
		yield return new WaitForSeconds(0.1f);
		HatOn();
		yield return new WaitForSeconds(0.1f);
		HatOff();
		yield return new WaitForSeconds(0.1f);
		HatOn();
		yield return new WaitForSeconds(0.1f);
		HatOff();
		yield return new WaitForSeconds(0.1f);
		HatOn();
		yield return new WaitForSeconds(0.1f);
		HatOff();
		yield return new WaitForSeconds(0.1f);
		HatOn();
		yield return new WaitForSeconds(0.1f);
		HatOff();

		yield return new WaitForSeconds(0.05f);
		HatOn();
		yield return new WaitForSeconds(0.05f);
		HatOff();

		yield return new WaitForSeconds(0.05f);
		HatOn();
		yield return new WaitForSeconds(0.05f);
		HatOff();

		yield return new WaitForSeconds(0.05f);
		HatOn();
		yield return new WaitForSeconds(0.05f);
		HatOff();

		yield return new WaitForSeconds(0.05f);
		HatOn();
		yield return new WaitForSeconds(0.05f);
		HatOff();
	}

	/// <summary>
	/// Timed ghost; both the timed run and its colour timer are restarted so the full duration
	/// begins again.
	/// </summary>
	public void ActivateGhost()
	{
		if (!InfiniGhostActive)
		{
			if (StealthMode)
			{
				StopCoroutine("Ghost");
				StopCoroutine("GhostTimer");
			}

			StartCoroutine("Ghost");
		}
	}

	/// <summary>
	/// Permanent ghost: ghost colour and stealth stay on. Footprints are added only when the screen
	/// is at least 960 pixels wide.
	/// </summary>
	public void ActivateInfiniGhost()
	{
		if (StealthMode)
		{
			StopCoroutine("Ghost");
			StopCoroutine("GhostTimer");
		}

		InfiniGhostActive = true;

		AddPoofEffect();

		SetMaterialColor(GhostColor);

		if (Screen.width >= 960 && StealthPrints == null)
		{
			StealthPrints = Instantiate(ResourceManager.GetPrefab("StealthFootprints")) as GameObject;
			StealthPrints.GetComponent<StealthFootprints>().Owner = gameObject;
		}

		StealthMode = true;

		CritterEscape.AlarmDuration = 0f;
	}

	/// <summary>
	/// Stealth lasts 7 s: footprints are removed at 5.5 s and StealthMode clears 1.5 s later. The
	/// colour runs separately in GhostTimer.
	/// </summary>
	private IEnumerator Ghost()
	{
		AddPoofEffect();

		ActivateGhostTimer();

		if (StealthPrints == null)
		{
			StealthPrints = Instantiate(ResourceManager.GetPrefab("StealthFootprints")) as GameObject;
			StealthPrints.GetComponent<StealthFootprints>().Owner = gameObject;
		}

		StealthMode = true;

		CritterEscape.AlarmDuration = 0f;

		yield return new WaitForSeconds(5.5f);

		if (StealthPrints != null)
		{
			Destroy(StealthPrints);
		}

		yield return new WaitForSeconds(1.5f);

		StealthMode = false;
	}

	private void ActivateGhostTimer()
	{
		if (StealthMode)
		{
			StopCoroutine("GhostTimer");
		}

		StartCoroutine("GhostTimer");
	}

	/// <summary>
	/// Holds the ghost colour for GhostTime minus 1.5 s, then flashes for 1.5 s and ends on
	/// BaseColor. Example: with GhostTime 5 the colour returns after 5 s; after a crystal power
	/// sets 7 it takes 7 s.
	/// </summary>
	private IEnumerator GhostTimer()
	{
		SetMaterialColor(GhostColor);

		if (GhostTime > 1.5f)
		{
			yield return new WaitForSeconds(GhostTime - 1.5f);
		}

		yield return new WaitForSeconds(0.1f);
		SetMaterialColor(BaseColor);
		yield return new WaitForSeconds(0.1f);
		SetMaterialColor(GhostColor);
		yield return new WaitForSeconds(0.1f);
		SetMaterialColor(BaseColor);
		yield return new WaitForSeconds(0.1f);
		SetMaterialColor(GhostColor);
		yield return new WaitForSeconds(0.1f);
		SetMaterialColor(BaseColor);
		yield return new WaitForSeconds(0.1f);
		SetMaterialColor(GhostColor);
		yield return new WaitForSeconds(0.1f);
		SetMaterialColor(BaseColor);
		yield return new WaitForSeconds(0.1f);
		SetMaterialColor(GhostColor);
		yield return new WaitForSeconds(0.1f);
		SetMaterialColor(BaseColor);
		yield return new WaitForSeconds(0.1f);
		SetMaterialColor(GhostColor);
		yield return new WaitForSeconds(0.1f);
		SetMaterialColor(BaseColor);

		yield return new WaitForSeconds(0.05f);
		SetMaterialColor(GhostColor);
		yield return new WaitForSeconds(0.05f);
		SetMaterialColor(BaseColor);

		yield return new WaitForSeconds(0.05f);
		SetMaterialColor(GhostColor);
		yield return new WaitForSeconds(0.05f);
		SetMaterialColor(BaseColor);

		yield return new WaitForSeconds(0.05f);
		SetMaterialColor(GhostColor);
		yield return new WaitForSeconds(0.05f);
		SetMaterialColor(BaseColor);

		yield return new WaitForSeconds(0.05f);
		SetMaterialColor(GhostColor);
		yield return new WaitForSeconds(0.05f);
		SetMaterialColor(BaseColor);
	}

	/// <summary>
	/// Full hulk form: blocked after death, during an infinite hulk or mighty muck. A running hulk
	/// timer or shrink is cancelled and restarted, so the form lasts 7 s from this call.
	/// </summary>
	public void ActivateCrystalPower()
	{
		if (!HasDied && !InfiniHulkActive && !MightyMuckActive)
		{
			if (HulkMode)
			{
				StopCoroutine("HulkTimer");
				StopCoroutine("HulkRevertRoutine");
			}

			AddPoofEffect();

			GhostTime = 7f;

			HulkMode = true;

			StartCoroutine("HulkTimer");
		}
	}

	/// <summary>
	/// Short hulk form of 2 s, without the poof. Unlike the full version it is not blocked by
	/// mighty muck, though HulkOn then leaves the models unchanged.
	/// </summary>
	public void ActivateMinorCrystalPower()
	{
		if (!HasDied && !InfiniHulkActive)
		{
			if (HulkMode)
			{
				StopCoroutine("HulkTimer");
				StopCoroutine("HulkRevertRoutine");
			}

			GhostTime = 2f;

			HulkMode = true;

			StartCoroutine("HulkTimer");
		}
	}

	/// <summary>
	/// Permanent hulk: no timer is started, so only HulkStop ends it.
	/// </summary>
	public void ActivateInfiniHulk()
	{
		if (HulkMode)
		{
			StopCoroutine("HulkTimer");
			StopCoroutine("HulkRevertRoutine");
		}

		InfiniHulkActive = true;

		AddPoofEffect();

		HulkMode = true;

		HulkOn();
		HulkScale(1f);
	}

	public void ActivateMightyMuck()
	{
		if (HulkMode)
		{
			StopCoroutine("HulkTimer");
			StopCoroutine("HulkRevertRoutine");

			HulkOff();
		}

		// A running dash would drop the shared trail when it ends.
		if (Speeding)
		{
			StopCoroutine("Lightning");
		}

		// These flags stop the timed hulk and dash from starting, and keep HulkOn, HatOn and
		// SetAnimation on the muck model.
		MightyMuckActive = true;
		InfiniHulkActive = true;
		InfiniLightningActive = true;

		DisableRenderers(CachedCritterRenderers);
		DisableRenderers(HelmetRenderers);
		DisableRenderers(CachedHulkRenderers);
		EnableRenderers(CachedMightyMuckRenderers);

		// Set Theme song
		if (CritterEscape.ActiveTheme != null)
		{
			// The previous clip is kept in LastActiveThemeClip before the muck loop replaces it.
			CritterEscape.LastActiveThemeClip = CritterEscape.ActiveTheme.clip;
			CritterEscape.ActiveTheme.clip = ResourceManager.GetAudioClip("mightymuck_loop");
			// The muck loop still plays when music is off, only at volume 0.
			if (Player.MusicEnabled)
			{
				CritterEscape.ActiveTheme.volume = 1f;
			}
			else
			{
				CritterEscape.ActiveTheme.volume = 0f;
			}
			CritterEscape.ActiveTheme.Play();
		}

		AddPoofEffect();

		if (DashTrail == null)
		{
			DashTrail = CachedTransform.Find("Trailbone").gameObject.AddComponent<TrailRenderer>();
			DashTrail.startWidth = 4;
			DashTrail.endWidth = 0;
			DashTrail.time = 1;
			DashTrail.material = ResourceManager.GetMaterial("DashMat");
		}

		// The highest speed and reach in this class, set directly with no timer to restore them.
		BonusSpeed = 17f;
		AttackRange = 55f;
	}

	/// <summary>
	/// Swaps the visible model from critter to hulk; does nothing after death or under mighty muck.
	/// </summary>
	private void HulkOn()
	{
		if (!HasDied && !MightyMuckActive)
		{
			DisableRenderers(CachedCritterRenderers);
			DisableRenderers(HelmetRenderers);
			EnableRenderers(CachedHulkRenderers);
		}
	}

	/// <summary>
	/// Helmet renderers come back with the critter, then the hat state is applied again, because
	/// the Welk hat hides the helmet.
	/// </summary>
	private void HulkOff()
	{
		DisableRenderers(CachedHulkRenderers);

		if (!MightyMuckActive)
		{
			EnableRenderers(CachedCritterRenderers);
			EnableRenderers(HelmetRenderers);

			if (DisguiseMode)
			{
				HatOn();
			}
			else
			{
				HatOff();
			}
		}
	}

	/// <summary>
	/// Hulk lasts GhostTime in total: GhostTime minus 1.5 s at full size, then the 1.5 s revert.
	/// Example: 7 gives 5.5 + 1.5 s.
	/// </summary>
	private IEnumerator HulkTimer()
	{
		HulkOn();
		HulkScale(1f);
		if (GhostTime > 1.5f)
		{
			yield return new WaitForSeconds(GhostTime - 1.5f);
		}
		HulkRevert();
	}

	/// <summary>
	/// Stops both hulk coroutines before starting the revert, so only one shrink sequence runs at a
	/// time.
	/// </summary>
	public void HulkRevert()
	{
		StopCoroutine("HulkTimer");
		StopCoroutine("HulkRevertRoutine");
		StartCoroutine("HulkRevertRoutine");
	}

	/// <summary>
	/// Ends hulk form at once with no shrink. The death and triforce paths call it before they
	/// animate the critter model.
	/// </summary>
	public void HulkStop()
	{
		StopCoroutine("HulkTimer");
		StopCoroutine("HulkRevertRoutine");

		HulkOff();

		HulkMode = false;
	}

	/// <summary>
	/// Shrinks to 0.7 scale over 0.8 s, then flashes for 0.7 s, 1.5 s in all. The scale is set back
	/// to 1 the next time HulkTimer runs or the infinite hulk starts.
	/// </summary>
	private IEnumerator HulkRevertRoutine()
	{
		yield return new WaitForSeconds(0.1f);
		HulkScale(0.98f);
		yield return new WaitForSeconds(0.1f);
		HulkScale(0.95f);
		yield return new WaitForSeconds(0.1f);
		HulkScale(0.92f);
		yield return new WaitForSeconds(0.1f);
		HulkScale(0.9f);
		yield return new WaitForSeconds(0.1f);
		HulkScale(0.85f);
		yield return new WaitForSeconds(0.1f);
		HulkScale(0.8f);
		yield return new WaitForSeconds(0.1f);
		HulkScale(0.75f);
		yield return new WaitForSeconds(0.1f);
		HulkScale(0.7f);

		yield return new WaitForSeconds(0.1f);

		HulkOff();
		yield return new WaitForSeconds(0.1f);
		HulkOn();
		yield return new WaitForSeconds(0.1f);

		HulkOff();

		yield return new WaitForSeconds(0.05f);

		HulkOn();

		yield return new WaitForSeconds(0.05f);

		HulkOff();

		yield return new WaitForSeconds(0.05f);

		HulkOn();

		yield return new WaitForSeconds(0.05f);

		HulkOff();

		yield return new WaitForSeconds(0.05f);

		HulkOn();

		yield return new WaitForSeconds(0.05f);

		HulkOff();

		yield return new WaitForSeconds(0.05f);

		HulkOn();

		yield return new WaitForSeconds(0.05f);

		HulkOff();

		HulkMode = false;

		if (DisguiseMode)
		{
			HatOn();
		}
		else
		{
			HatOff();
		}
	}

	/// <summary>
	/// Only the hulk model is scaled; the critter's own transform is unchanged.
	/// </summary>
	private void HulkScale(float scale)
	{
		CachedHulkModel.transform.localScale = new Vector3(scale, scale, scale);
	}

	/// <summary>
	/// Tints critter, helmet and hulk renderers. Any alpha other than 1 selects the transparent
	/// shader and "_MyColor"; alpha 1 selects the opaque shader and "_Color". Example: GhostColor
	/// (alpha 0.15) goes transparent, white goes opaque. Unity's .material gives each renderer its
	/// own material instance.
	/// </summary>
	public void SetMaterialColor(Color theColor)
	{
		foreach (Renderer tmpRend in CachedCritterRenderers)
		{
			if (tmpRend != null)
			{
				if (theColor.a != 1f)
				{
					tmpRend.material.shader = UnlitAlphaShader;
					tmpRend.material.SetColor("_MyColor", theColor);
				}
				else
				{
					tmpRend.material.shader = UnlitShader;
					tmpRend.material.SetColor("_Color", theColor);
				}
			}
		}

		foreach (Renderer tmpRend in HelmetRenderers)
		{
			if (tmpRend != null)
			{
				// Helmets whose material uses some other shader are left untouched, so those
				// costumes keep their own look.
				if (tmpRend.material.shader == UnlitAlphaShader || tmpRend.material.shader == UnlitShader)
				{
					if (theColor.a != 1f)
					{
						tmpRend.material.shader = UnlitAlphaShader;
						tmpRend.material.SetColor("_MyColor", theColor);
					}
					else
					{
						tmpRend.material.shader = UnlitShader;
						tmpRend.material.SetColor("_Color", theColor);
					}
				}
			}
		}

		foreach (Renderer tmpRend in CachedHulkRenderers)
		{
			if (tmpRend != null)
			{
				if (theColor.a != 1f)
				{
					tmpRend.material.shader = UnlitAlphaShader;
					tmpRend.material.SetColor("_MyColor", theColor);
				}
				else
				{
					tmpRend.material.shader = UnlitShader;
					tmpRend.material.SetColor("_Color", theColor);
				}
			}
		}
	}

	/// <summary>
	/// Spawns the hit effect above the target by the height of its collider bounds and parents it
	/// to the target so it follows.
	/// </summary>
	public void HulkAttack(Transform target)
	{
		GameObject g = Instantiate(pHulkHit, target.position + (Vector3.up * target.GetComponent<Collider>().bounds.size.y), Quaternion.identity) as GameObject;
		g.transform.parent = target.transform;
	}

	/// <summary>
	/// Roots the critter for the 0.3 s attack clip, then returns to idle.
	/// </summary>
	private IEnumerator DoHulkAttack()
	{
		Stunned = true;
		SetDestination(CachedTransform.position);
		SetAnimation(AnimationStates.ATTACK);
		yield return new WaitForSeconds(0.3f);
		SetAnimation(AnimationStates.IDLE);
		Stunned = false;
	}

	/// <summary>
	/// Does nothing while frozen for a triforce. Otherwise it drives the muck model, the hulk model
	/// and the plain critter model, each one that applies, so the hidden critter animation keeps
	/// running under the other forms.
	/// </summary>
	public void SetAnimation(AnimationStates anim)
	{
		if (!IsFrozen)
		{
			if (MightyMuckActive)
			{
				switch (anim)
				{
					case AnimationStates.IDLE:
						CachedMightyMuckModel.GetComponent<Animation>().CrossFade("idle", 0.15f);
						break;
					case AnimationStates.RUN:
						// Clip speed follows total speed relative to RunSpeed, so the run cycle
						// keeps pace with movement.
						CachedMightyMuckModel.GetComponent<Animation>()["run"].speed = (Speed + BonusSpeed) / RunSpeed;
						CachedMightyMuckModel.GetComponent<Animation>().Play("run");
						break;
				}
			}

			if (HulkMode)
			{
				switch (anim)
				{
					case AnimationStates.IDLE:
						CachedHulkModel.GetComponent<Animation>().CrossFade("combat_idle", 0.15f);
						break;
					case AnimationStates.RUN:
						CachedHulkModel.GetComponent<Animation>()["run"].speed = (Speed + BonusSpeed) / RunSpeed;
						CachedHulkModel.GetComponent<Animation>().Play("run");
						break;
				}
			}

			// While a grab clip is playing, the critter model gets no new clips, so the grab
			// finishes.
			if (!IsGrabbing)
			{
				switch (anim)
				{
					case AnimationStates.DEATH:
						if (WasMelted)
						{
							CachedCritterModel.GetComponent<Animation>().Play("sink");
						}
						else if (WasBurned)
						{
							CachedCritterModel.GetComponent<Animation>().Play("burned");
						}
						else if (WasSliced)
						{
							CachedCritterModel.GetComponent<Animation>().Play("zapped");
						}
						else
						{
							CachedCritterModel.GetComponent<Animation>().Play("death");
						}
						break;
					case AnimationStates.IDLE:
						// Shows the scared clips only when someone is chasing and the critter is
						// neither disguised nor gaseous.
						if (!DisguiseMode && !GaseousMode && Assailants.Count > 0)
						{
							CachedCritterModel.GetComponent<Animation>().Play("scared_idle");
						}
						else
						{
							CachedCritterModel.GetComponent<Animation>().CrossFade("idle", 0.15f);
						}
						break;
					case AnimationStates.RUN:
						// Example: with Speed + BonusSpeed equal to RunSpeed and SpeedMod 0.4,
						// animSpd is 0.4, so the walk clip plays at speed 1.2, because 0.5 or
						// below selects walking.
						float animSpd = ((Speed + BonusSpeed) * SpeedMod) / RunSpeed;
						CachedCritterModel.GetComponent<Animation>()["walk"].speed = animSpd + 0.8f;
						CachedCritterModel.GetComponent<Animation>()["run"].speed = animSpd;
						CachedCritterModel.GetComponent<Animation>()["scared_run"].speed = animSpd;

						if (!DisguiseMode && !GaseousMode && Assailants.Count > 0)
						{
							CachedCritterModel.GetComponent<Animation>().Play("scared_run");
						}
						else if (Player.CurrentChapter == (int)ChapterIdentifiers.HILL)
						{
							CachedCritterModel.GetComponent<Animation>()["frolick"].speed = animSpd * 1.3f;

							if (WantsToGrab)
							{
								WantsToGrab = false;
								// Random.Range with int arguments excludes the upper bound, so
								// this picks grab_1, grab_2 or grab_3.
								CachedCritterModel.GetComponent<Animation>().CrossFade("grab_" + UnityEngine.Random.Range(1, 4), 0.1f);
								StartCoroutine("GrabTimer");
							}
							else if (animSpd > 0.5f)
							{
								CachedCritterModel.GetComponent<Animation>().CrossFade("frolick", 0.1f);
							}
							else
							{
								CachedCritterModel.GetComponent<Animation>().CrossFade("walk", 0.1f);
							}
						}
						else if (animSpd > 0.5f)
						{
							CachedCritterModel.GetComponent<Animation>().CrossFade("run", 0.15f);
						}
						else
						{
							CachedCritterModel.GetComponent<Animation>().CrossFade("walk", 0.15f);
						}
						break;
				}
			}
		}
	}

	public void SetWantsToGrab()
	{
		// Just make sure you can't spam the hell out of this
		if (!IsGrabbing)
		{
			WantsToGrab = true;
		}
	}

	/// <summary>
	/// Blocks new grabs and critter-model clip changes for 0.6 s.
	/// </summary>
	private IEnumerator GrabTimer()
	{
		IsGrabbing = true;

		yield return new WaitForSeconds(0.6f);

		IsGrabbing = false;
	}

	/// <summary>
	/// Freezes the critter for the triforce pickup: ends hulk, shows the plain critter if in muck
	/// form, attaches the item t to TriforceBone, faces the camera, zooms, and clears any drawn
	/// path. IsFrozen is not cleared here, so SetAnimation stays inactive afterwards.
	/// </summary>
	public void DoTriforceAnim(Transform t)
	{
		IsFrozen = true;

		HulkStop();

		if (MightyMuckActive)
		{
			DisableRenderers(CachedMightyMuckRenderers);
			DisableRenderers(CachedHulkRenderers);
			EnableRenderers(CachedCritterRenderers);
			EnableRenderers(HelmetRenderers);
			WelkHat.enabled = false;
		}

		Speed = 0;
		CachedCritterModel.GetComponent<Animation>().Play("triforce");
		t.parent = TriforceBone;
		// Fixed local pose that places the item in the critter's hand during the "triforce" clip.
		t.localPosition = new Vector3(-0.88f, -0.97f, -0.16f);
		t.localEulerAngles = new Vector3(50.2f, 6.76f, 56.4f);

		FacePoint(Camera.main.transform.position);

		if (CritterEscape.CameraController != null)
		{
			CritterEscape.CameraController.AnimateTriforceZoom();
		}

		if (Player.ControlScheme == CritterEscape.ControlSchemes.LineDraw)
		{
			CritterEscape.ActiveLineDrawer.Path.Clear();

			CritterEscape.ActiveLineDrawer.CamTarget.GetComponent<Renderer>().enabled = false;
			CritterEscape.ActiveLineDrawer.UpdateCritterPath();
		}
	}

	/// <summary>
	/// Same freeze and pose as DoTriforceAnim, without the camera zoom.
	/// </summary>
	public void DoBonusTriforceAnim(Transform t)
	{
		IsFrozen = true;

		HulkStop();

		if (MightyMuckActive)
		{
			DisableRenderers(CachedMightyMuckRenderers);
			DisableRenderers(CachedHulkRenderers);
			EnableRenderers(CachedCritterRenderers);
			EnableRenderers(HelmetRenderers);
			WelkHat.enabled = false;
		}

		Speed = 0;
		CachedCritterModel.GetComponent<Animation>().Play("triforce");
		t.parent = TriforceBone;
		t.localPosition = new Vector3(-0.88f, -0.97f, -0.16f);
		t.localEulerAngles = new Vector3(50.2f, 6.76f, 56.4f);

		FacePoint(Camera.main.transform.position);

		if (Player.ControlScheme == CritterEscape.ControlSchemes.LineDraw)
		{
			CritterEscape.ActiveLineDrawer.Path.Clear();

			CritterEscape.ActiveLineDrawer.CamTarget.GetComponent<Renderer>().enabled = false;
			CritterEscape.ActiveLineDrawer.UpdateCritterPath();
		}
	}

	public void DoTriforceAnimTemp(Transform t)
	{
		StartCoroutine("ActivateDoTriforceAnimTemp", t);
	}

	/// <summary>
	/// A triforce pose that wears off. After 3 s it destroys the item, unfreezes, restores the
	/// saved speed, and then puts back mighty muck or the infinite hulk.
	/// </summary>
	private IEnumerator ActivateDoTriforceAnimTemp(Transform t)
	{
		// Saved before Speed is zeroed, so the speed restored later includes any costume bonus.
		float currentSpeed = Speed;
		IsFrozen = true;
		Speed = 0;

		HulkStop();

		if (MightyMuckActive)
		{
			DisableRenderers(CachedMightyMuckRenderers);
			DisableRenderers(CachedHulkRenderers);
			EnableRenderers(CachedCritterRenderers);
			EnableRenderers(HelmetRenderers);
			WelkHat.enabled = false;
		}

		CachedCritterModel.GetComponent<Animation>().Play("triforce");
		t.parent = TriforceBone;
		t.localPosition = new Vector3(-0.88f, -0.97f, -0.16f);
		t.localEulerAngles = new Vector3(50.2f, 6.76f, 56.4f);

		FacePoint(Camera.main.transform.position);

		if (CritterEscape.CameraController != null)
		{
			CritterEscape.CameraController.AnimateZoomToCritter(3f);
		}

		if (Player.ControlScheme == CritterEscape.ControlSchemes.LineDraw)
		{
			CritterEscape.ActiveLineDrawer.Path.Clear();

			CritterEscape.ActiveLineDrawer.CamTarget.GetComponent<Renderer>().enabled = false;
			CritterEscape.ActiveLineDrawer.UpdateCritterPath();
		}

		yield return new WaitForSeconds(3f);

		Destroy(t.gameObject);

		IsFrozen = false;
		Speed = currentSpeed;

		if (MightyMuckActive)
		{
			DisableRenderers(CachedCritterRenderers);
			DisableRenderers(HelmetRenderers);
			DisableRenderers(CachedHulkRenderers);
			EnableRenderers(CachedMightyMuckRenderers);
		}
		else if (InfiniHulkActive)
		{
			// HulkStop above cleared HulkMode, so the permanent hulk is applied again; a timed
			// hulk is not resumed.
			ActivateInfiniHulk();
		}
	}

	/// <summary>
	/// The poof is placed 2 units from the player toward the camera so it shows in front of the
	/// model.
	/// </summary>
	private void AddPoofEffect()
	{
		GameObject poof = Instantiate(ResourceManager.GetPrefab("Poof")) as GameObject;
		Vector3 toCamera = (Camera.main.transform.position - CachedTransform.position).normalized;
		poof.transform.position = CachedTransform.position + toCamera * 2f;
		poof.transform.parent = CachedTransform;
	}

	/// <summary>
	/// Places the poof at the player's own position, not pushed toward the camera.
	/// </summary>
	private void AddTransformEffect()
	{
		GameObject poof = Instantiate(ResourceManager.GetPrefab("Poof")) as GameObject;
		poof.transform.position = CachedTransform.position;
		poof.transform.parent = CachedTransform;
	}

	/// <summary>
	/// Plays footsteps while moving and keeps running until death or mighty muck.
	/// </summary>
	private IEnumerator FootstepsRoutine()
	{
		while (!HasDied && !MightyMuckActive)
		{
			// Example: Speed + BonusSpeed 10 at SpeedMod 0.05 gives 0.5, under the 0.7 threshold,
			// so the loop just waits one frame.
			if ((Speed + BonusSpeed) * SpeedMod > 0.7f)
			{
				// Faster movement gives shorter gaps: at total speed equal to RunSpeed this is 1,
				// and at twice RunSpeed it is 0.5.
				float stepInterval = RunSpeed / (Speed + BonusSpeed);

				// Silent while idle, in stealth, outside active gameplay, or wearing costume 9.
				if (!IsIdle && !StealthMode && CritterEscape.GameplayActive && Player.ActiveCostume != 9)
				{
					if (HulkMode)
					{
						isHulkStep1 = !isHulkStep1;

						if (isHulkStep1)
						{
							CritterEscape.PlaySound(sHulkStep1, 1f);
						}
						else
						{
							CritterEscape.PlaySound(sHulkStep2, 1f);
						}

						// Hulk steps alternate two clips and wait an extra 0.2 × interval, so at
						// interval 1 they come every 0.5 s against 0.3 s for normal steps.
						yield return new WaitForSeconds(0.2f * stepInterval);
					}
					else
					{
						CritterEscape.PlaySound(GetRandomFootStep(), CachedTransform.position, 0.45f);
					}
				}

				yield return new WaitForSeconds(0.3f * stepInterval);
			}
			else
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Random.Range(1, 6) returns 1 to 5; the default case covers 5.
	/// </summary>
	private AudioClip GetRandomFootStep()
	{
		switch (UnityEngine.Random.Range(1, 6))
		{
			case 1:
				return sFootstep1;
			case 2:
				return sFootstep2;
			case 3:
				return sFootstep3;
			case 4:
				return sFootstep4;
			default:
				return sFootstep5;
		}
	}

	/// <summary>
	/// Per frame: tilts the critter to the slope in HILL, holds the level timer until first
	/// movement, and handles DPad and keyboard steering.
	/// </summary>
	public override void OnEnterFrame()
	{
		base.OnEnterFrame();

		if (Player.CurrentChapter == (int)ChapterIdentifiers.HILL)
		{

			// Bit mask that limits the floor raycast to the collision and static-object layers.
			int theMask = 1 << REGame.CollisionLayer;
			theMask |= 1 << REGame.StaticObjectsLayer;

			RaycastHit floorCast;
			if (Physics.Raycast(CachedTransform.position, -CachedTransform.up, out floorCast, 10f, theMask))
			{
				Quaternion fromRotation = Quaternion.FromToRotation(Vector3.up, floorCast.normal);
				// Aligns the critter's up axis with the floor normal while keeping its current
				// heading (yaw).
				CachedTransform.rotation = fromRotation * Quaternion.AngleAxis(CachedTransform.rotation.eulerAngles.y, Vector3.up);
			}
		}

		// Until the first move, the level start is reset every frame, so time spent standing still
		// is not counted.
		if (!hasMoved)
		{
			CritterEscape.TimeLevelStarted = Time.time;
			CritterEscape.TimeLevelPaused = 0;
		}

		if (CritterEscape.GameplayActive && Player.ControlScheme == CritterEscape.ControlSchemes.DPad)
		{
			if (!Encumbered())
			{
				if (Input.GetMouseButtonDown(0) && !dPadActive)
				{
					dPadActive = true;
					dPadPosition = Input.mousePosition;
				}

				if (Input.GetMouseButtonUp(0) && dPadActive)
				{
					dPadActive = false;
				}

				if (dPadActive)
				{
					hasMoved = true;
					PathingEnabled = false;
					// Screen-space drag from the press point, turned into ground-plane XZ with
					// screen Y as world Z.
					Vector3 direction = (Input.mousePosition - (dPadPosition));
					direction.z = direction.y;
					direction.y = 0;
					// Speed scales with drag length squared. Example: a 60-pixel drag gives 3600 ×
					// 0.00013333 ≈ 0.48; about 87 pixels reaches full speed 1.
					SpeedMod = Mathf.Clamp01(direction.sqrMagnitude * 0.00013333f);

					// Dead zone: SpeedMod 0.05 is about 19 pixels of drag, and anything up to that
					// keeps the critter still.
					if (SpeedMod <= 0.05f)
					{
						SpeedMod = 0;
						SetDestination(CachedTransform.position);
						SetAnimation(AnimationStates.IDLE);
					}
					else
					{
						SetDestination(CachedTransform.position + direction);
						SetAnimation(AnimationStates.RUN);
					}
				}
				else if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.RightArrow))
				{
					// Keys give full speed. W/S and A/D use else-if, so W wins over S and A over
					// D, while letter and arrow keys add up (W plus Up gives z = 2).
					SpeedMod = 1f;
					hasMoved = true;
					PathingEnabled = false;
					Vector3 moveDir = new Vector3();

					if (Input.GetKey(KeyCode.W))
					{
						moveDir.z += 1;
					}
					else if (Input.GetKey(KeyCode.S))
					{
						moveDir.z -= 1;
					}

					if (Input.GetKey(KeyCode.A))
					{
						moveDir.x -= 1;
					}
					else if (Input.GetKey(KeyCode.D))
					{
						moveDir.x += 1;
					}

					if (Input.GetKey(KeyCode.UpArrow))
					{
						moveDir.z += 1;
					}
					else if (Input.GetKey(KeyCode.DownArrow))
					{
						moveDir.z -= 1;
					}

					if (Input.GetKey(KeyCode.LeftArrow))
					{
						moveDir.x -= 1;
					}
					else if (Input.GetKey(KeyCode.RightArrow))
					{
						moveDir.x += 1;
					}

					// The target is placed 100 units away so the critter keeps moving while a key
					// is held.
					SetDestination(CachedTransform.position + moveDir * 100f);
					SetAnimation(AnimationStates.RUN);
				}
				else
				{
					SpeedMod = 0;
					SetDestination(CachedTransform.position);
					SetAnimation(AnimationStates.IDLE);
				}
			}
		}
	}

	/// <summary>
	/// Moves flat toward the point with the CharacterController, using total speed times SpeedMod.
	/// </summary>
	public override void AdvanceTowardPoint(Vector3 thePosition)
	{
		Vector3 direction = (thePosition - CachedTransform.position);
		direction.y = 0;
		direction.Normalize();

		if (RotatesTowardDestination)
		{
			TurnTowardPoint(thePosition);
		}

		if (CC)
		{
			// In line-draw mode and in HILL the critter moves without the distance tracking and
			// correction below.
			if (Player.ControlScheme == CritterEscape.ControlSchemes.LineDraw || Player.CurrentChapter == (int)ChapterIdentifiers.HILL)
			{
				CC.Move(direction * (Speed + BonusSpeed) * SpeedMod * Time.deltaTime);
			}
			else
			{
				// Tracks distance for stats, then checks how much of the move actually happened.
				Vector3 prev = CachedTransform.position;
				float moveSpeed = (Speed + BonusSpeed) * SpeedMod * Time.deltaTime;

				CC.Move(direction * moveSpeed);

				Player.Data.TotalDistanceTraveled += moveSpeed;
				DistanceTraveled += moveSpeed;

				float mag = Mathf.Abs((CachedTransform.position - prev).sqrMagnitude);
				// Ratio of squared real distance to squared requested distance. Example: moving
				// half the requested distance gives 0.25, so an extra 0.7 × moveSpeed × 0.75 is
				// moved along the real direction. At zero moveSpeed the ratio is NaN, the
				// comparison is false, and no extra move is made.
				float modifier = mag / (moveSpeed * moveSpeed);

				if (modifier < 0.9f) // speed boost paid off. cut off the remainder to not outpace expectations set by the pathfinder
				{
					Vector3 forceDecay = (CachedTransform.position - prev).normalized;
					CC.Move(forceDecay * 0.7f * moveSpeed * (1f - modifier));
				}
			}
		}
	}

	/// <summary>
	/// Swaps costumes: undoes the previous costume's effects, stores the new id, then applies its
	/// theme, material, speed or view changes, and replaces the helmet object with that costume's
	/// prefab.
	/// </summary>
	public void ActivateCostume(int id)
	{
		if (!FirstHatLoad)
		{
			DeactivateCostume(Player.ActiveCostume);
		}
		FirstHatLoad = false;

		Player.ActiveCostume = id;
		CostumeMetadata costumeMetadata = CritterEscape.Costumes[id];

		// Costumes with BonusType 1 bring a theme clip named after their id; id 0 returns to the
		// base theme.
		if (costumeMetadata.BonusType == 1)
		{
			if (id == 0)
			{
				CritterEscape.SetThemeToBase();
			}
			else
			{
				CritterEscape.SetTheme(ResourceManager.GetAudioClip(String.Format("costume_theme_{0}", id)));
			}
		}

		switch (id)
		{
			case 5:
				if (PrimaryCritterRenderer != null)
				{
					PrimaryCritterRenderer.material = Resources.Load("Costumes/Materials/active_5_critter") as Material;
				}
				break;
			case 9:
				// EnemyViewMod is set to 0.8 here and back to 1 in DeactivateCostume;
				// FootstepsRoutine also stays silent while this costume is worn.
				CritterEscape.EnemyViewMod = 0.8f;
				if (PrimaryCritterRenderer != null)
				{
					PrimaryCritterRenderer.material = Resources.Load("Costumes/Materials/active_9") as Material;
				}
				break;
			case 12:
				// Speed +4 here is undone by the matching -4 in DeactivateCostume; the temp
				// triforce also restores the speed it saved, bonus included.
				Speed += 4f;
				WingedHatParticleScript particleScript = Helmet.GetComponent<WingedHatParticleScript>();
				if (particleScript != null)
				{
					particleScript.Owner = CachedTransform;
				}
				break;
			case 0:
				CritterEscape.SetThemeToBase();
				if (Player.CurrentChapter == (int)ChapterIdentifiers.HILL)
				{
					DisableRenderers(HelmetRenderers);
				}
				break;
		}

		if (Helmet != null)
		{
			// The new hat copies the old helmet's position, rotation, parent and name, so
			// name-based lookups and helmet handling keep working.
			GameObject newHat = Instantiate(Resources.Load(String.Format("Costumes/Prefabs/active_{0}", id))) as GameObject;
			if (newHat != null)
			{
				newHat.transform.position = Helmet.transform.position;
				newHat.transform.rotation = Helmet.transform.rotation;
				newHat.transform.parent = Helmet.transform.parent;
				newHat.name = Helmet.name;
				Destroy(Helmet.gameObject);
				Helmet = newHat;
				HelmetRenderers = Helmet.GetComponentsInChildren<Renderer>(true);

				// The fresh hat gets the ghost tint if stealth is on.
				if (StealthMode)
				{
					SetMaterialColor(GhostColor);
				}

				// Forms that hide the helmet hide the new one as well.
				if (HulkMode || MightyMuckActive || DisguiseMode)
				{
					DisableRenderers(HelmetRenderers);
				}
			}
		}
	}

	/// <summary>
	/// Reverses ActivateCostume's changes for the given id; called with the outgoing id before the
	/// new one is applied.
	/// </summary>
	private void DeactivateCostume(int id)
	{
		Debug.Log("Deactivating Hat: " + id);
		CostumeMetadata costumeMetadata = CritterEscape.Costumes[id];

		if (costumeMetadata.BonusType == 1)
		{
			CritterEscape.SetThemeToBase();
		}

		switch (id)
		{
			case 5:
				if (PrimaryCritterRenderer != null)
				{
					PrimaryCritterRenderer.material = BaseCritterMaterial;
				}
				break;
			case 9:
				CritterEscape.EnemyViewMod = 1f;
				if (PrimaryCritterRenderer != null)
				{
					PrimaryCritterRenderer.material = BaseCritterMaterial;
				}
				break;
			case 12:
				Speed -= 4f;
				break;
		}
	}
}
