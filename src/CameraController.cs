/*
 * Drives a follow camera that trails a target transform at a zoom-scaled offset and pitches to a
 * zoom-dependent tilt. Start picks the starting offset and background colour from Player's chapter
 * and level, then registers the controller with CritterEscape. Each frame, Update turns pinch and
 * scroll input into Player.CameraZoom, derives Player.CameraTilt and Player.CameraOffset from it,
 * and eases the local zoom, offset and tilt toward them. LateUpdate then moves and pitches the
 * transform using those eased values. The animate methods set AnimatedCamera, which blocks zoom
 * input and stops LateUpdate from changing zoomSpeed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraController : MonoBehaviour {

	private enum Orientations {
		UP,
		DOWN
	}

	public Transform target;
	/// <summary>
	/// Eased copy of Player.CameraZoom; it multiplies offset to give the follow distance.
	/// </summary>
	public float zoom;

	private Orientations LastOrientation;

	public Transform CachedTransform;

	/// <summary>
	/// While true, Update ignores zoom input and LateUpdate keeps whatever zoomSpeed the animation
	/// set.
	/// </summary>
	private bool AnimatedCamera = false;

	/// <summary>
	/// Eased toward Player.CameraOffset each Update; Start replaces this default.
	/// </summary>
	public Vector3 offset = new Vector3(0, 15, -8);
	public Vector3 tilt = new Vector3();
	private Vector3 BaseOffset = new Vector3();
	private Vector3 BaseTilt = new Vector3();

	private Collider cachedLevelCollider;

	/// <summary>
	/// Per-second fraction LateUpdate uses to pull the position toward the follow point.
	/// </summary>
	private float zoomSpeed = 3f;

	/// <summary>
	/// Caches the transform that every other method moves and applies the base 60-degree pitch.
	/// </summary>
	private void Awake() {
		BaseTilt = new Vector3(60, 0, 0);
		BaseOffset = new Vector3(0, 15, -8);
		CachedTransform = this.transform;
		CachedTransform.localEulerAngles = BaseTilt;
	}

	void Start () {
		// HILL starts with a lower offset and a far clip plane of 10000 units.
		if (Player.CurrentChapter == (int)ChapterIdentifiers.HILL) {
			offset = new Vector3 (0f, 6f, -8f);
			Camera.main.farClipPlane = 10000f;
		} else {
			offset = BaseOffset;
		}

		// The prologue check comes first, so its colour applies at any level; otherwise ranges are
		// tested in ascending order, e.g. level 30 fails <=12 and <=24 and takes the <=36 colour.
		if (Player.CurrentChapter == (int)ChapterIdentifiers.PROLOGUE) {
			Camera.main.backgroundColor = new Color (0.498f, 0.514f, 0.518f) * 1.0f;
		} else if (Player.CurrentLevel <= 12) {
			//DEEP NIGHT
			Camera.main.backgroundColor = new Color (0.165f, 0.146f, 0.130f) * 1.0f;
		} else if (Player.CurrentLevel <= 24) {	
			//LIGHTS ON!
			Camera.main.backgroundColor = new Color (0.114f, 0.110f, 0.110f) * 1.0f;
		} else if (Player.CurrentLevel <= 36) {
			//LIVING ROOM LIGHT
			Camera.main.backgroundColor = new Color (0.106f, 0.110f, 0.122f) * 1.0f;
		} else if (Player.CurrentLevel <= 72) {
			//COME TOGETHER
			Camera.main.backgroundColor = new Color (0.122f, 0.13f, 0.11f) * 1.0f;
		} else if (Player.CurrentLevel <= 108) {
			//BLACKOUT
			Camera.main.backgroundColor = new Color (0.090f, 0.090f, 0.102f) * 1.0f;
		} else if (Player.CurrentLevel <= 132) {
			//ALL OVER THE PLACE
			Camera.main.backgroundColor = new Color (0.498f, 0.514f, 0.518f) * 1.0f;
		} else {
			// Above 132 each level is listed singly; a level above 147 matches no case and leaves
			// the background unchanged.
			switch (Player.CurrentLevel) {
			case 133:
				//DEEP NIGHT
				Camera.main.backgroundColor = new Color (0.165f, 0.146f, 0.130f) * 1.0f;
				break;
			case 134:
				Camera.main.backgroundColor = new Color (0.114f, 0.11f, 0.11f) * 1.0f;
				break;
			case 135:
				Camera.main.backgroundColor = new Color (0.106f, 0.11f, 0.122f) * 1.0f;
				break;
			case 136:
				Camera.main.backgroundColor = new Color (0.106f, 0.11f, 0.122f) * 1.0f;
				break;
			case 137:
				Camera.main.backgroundColor = new Color (0.122f, 0.13f, 0.11f) * 1.0f;
				break;
			case 138:
				Camera.main.backgroundColor = new Color (0.122f, 0.13f, 0.11f) * 1.0f;
				break;
			case 139:
				Camera.main.backgroundColor = new Color (0.122f, 0.13f, 0.11f) * 1.0f;
				break;
			case 140:
				Camera.main.backgroundColor = new Color (0.122f, 0.13f, 0.11f) * 1.0f;
				break;
			case 141:
				Camera.main.backgroundColor = new Color (0.090f, 0.090f, 0.102f) * 1.0f;
				break;
			case 142:
				Camera.main.backgroundColor = new Color (0.090f, 0.090f, 0.102f) * 1.0f;
				break;
			case 143:
				Camera.main.backgroundColor = new Color (0.090f, 0.090f, 0.102f) * 1.0f;
				break;
			case 144:
				Camera.main.backgroundColor = new Color (0.090f, 0.090f, 0.102f) * 1.0f;
				break;
			case 145:
				//ALL OVER THE PLACE
				Camera.main.backgroundColor = new Color (0.498f, 0.514f, 0.518f) * 1.0f;
				break;
			case 146:
				//ALL OVER THE PLACE
				Camera.main.backgroundColor = new Color (0.498f, 0.514f, 0.518f) * 1.0f;
				break;
			case 147:
				//ALL OVER THE PLACE
				Camera.main.backgroundColor = new Color (0.498f, 0.514f, 0.518f) * 1.0f;
				break;
			}
		}

		Debug.Log ("CurrentChapter: " + Player.CurrentChapter + "     CurrentLevel: " + Player.CurrentLevel);
		CritterEscape.CameraController = this;
	}

	/// <summary>
	/// With jumpToImmediately, runs Update once so the zoom-derived tilt and offset are current,
	/// then snaps zoom, offset, tilt, position and rotation instead of easing; otherwise only the
	/// target changes and LateUpdate eases toward it.
	/// </summary>
	public void SetTarget(Transform t, bool jumpToImmediately = false) {
		target = t;
		if (jumpToImmediately && target!= null) {
			Debug.Log ("Jumping to critter");
			Update ();
			zoom = Player.CameraZoom;
			offset = Player.CameraOffset;
			tilt = Player.CameraTilt;
			CachedTransform.position = target.position + offset * zoom;
			CachedTransform.rotation = Quaternion.Euler (Player.CameraTilt);
		}
	}

	void Update() {
		// Only input depends on this check; the clamping and easing below run every frame.
		if (!AnimatedCamera && CritterEscape.GameplayActive) {
			if (Input.touchCount > 1) {
				Touch touchZero = Input.GetTouch (0);
				Touch touchOne = Input.GetTouch (1);

				Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
				Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

				Vector2 curTouchDelta = touchZero.position - touchOne.position;
				Vector2 prevTouchDelta = touchZeroPrevPos - touchOnePrevPos;

				// Positive when the fingers spread, which lowers zoom and brings the camera
				// closer: spreading from 100 to 200 pixels apart gives 40000 - 10000 = 30000, so
				// zoom drops by 0.09 outside HILL.
				float deltaMagnitudeDiff = curTouchDelta.sqrMagnitude - prevTouchDelta.sqrMagnitude;

				if(Player.CurrentChapter == (int)ChapterIdentifiers.HILL){
					Player.CameraZoom -= deltaMagnitudeDiff * 0.000005f;
				} else {
					Player.CameraZoom -= deltaMagnitudeDiff * 0.000003f;
				}
			}

			if(Input.GetAxis("Mouse ScrollWheel") != 0f) {
				Player.CameraZoom -= Input.GetAxis ("Mouse ScrollWheel");
			}
		}

		if(Player.CurrentChapter == (int)ChapterIdentifiers.HILL){
			Player.CameraZoom = Mathf.Clamp (Player.CameraZoom, 0.8f, 3.2f);
			if (Player.CameraZoom <= 3.2f) {
				// zf spans -1.2 to 1.2 over the clamp range: at zoom 3.2 tilt is 68 and offset z
				// is -3.2; at 0.8 tilt is 32 and z is -12.8.
				float zf = Player.CameraZoom - 2f;
				Player.CameraTilt = new Vector3 (50f + 15f * zf, 0, 0);
				Player.CameraOffset = new Vector3 (0f, 10f, -8f + 4f * zf);
			}
		} else {
			Player.CameraZoom = Mathf.Clamp(Player.CameraZoom, 2f, 5f);
			// Tilt and offset follow zoom up to 3; above that zf is capped at 1 (tilt 89, offset
			// z -1). At zoom 2.5, zf is 0.5, giving a tilt of 74.5 and an offset z of -4.5.
			if(Player.CameraZoom <= 5f) {
				float zf = Player.CameraZoom - 2f;
				if (zf > 1f) {
					zf = 1f;
				}
				Player.CameraTilt = new Vector3 (60f + 29f * (zf), 0, 0);
				Player.CameraOffset = new Vector3 (0f, 15f, -8f + 7f * (zf));
			}
		}
		// Exponential approach toward the target zoom at a rate of 25 per second, never past it.
		zoom = zoom - ((zoom - Player.CameraZoom) * Mathf.Min(Time.deltaTime * 25, 1f));

		// Vector3.Slerp clamps its factor to 1, so at 25 fps or lower offset and tilt snap to
		// their targets, while at 60 fps each frame closes about 42% of the gap.
		offset = Vector3.Slerp (offset, Player.CameraOffset, Time.deltaTime * 25);
		tilt = Vector3.Slerp (tilt, Player.CameraTilt, Time.deltaTime * 25);
	}

	void LateUpdate() {
		if (target != null) {
			if (!AnimatedCamera) {
				if(CritterEscape.ActiveLineDrawer != null && CritterEscape.ActiveLineDrawer.isDrawing) {
					// Time.deltaTime shrinks with timeScale, so this keeps the follow speed steady
					// in real time while a line is drawn: at timeScale 0.5, a speed of 2 times the
					// halved delta equals 1 times a normal delta.
					zoomSpeed = 1f / Time.timeScale;
				}else{
					zoomSpeed = 2.5f;
				}
			}
			// Follow point is the target plus offset times zoom; zoom 2 with offset (0,15,-8) sits
			// 30 above and 16 behind.
			CachedTransform.position = Vector3.Slerp (CachedTransform.position, target.position + offset * zoom, zoomSpeed * Time.deltaTime);
			TurnTowardPoint (2.5f);
		}
	}

	public void TurnTowardPoint(Vector3 thePosition, float speed) {
		Vector3 diff = thePosition - CachedTransform.position;
		// Skipped when the point coincides with the camera, since a zero vector gives LookRotation
		// no direction.
		if(diff != Vector3.zero)
			CachedTransform.rotation = Quaternion.Slerp (CachedTransform.rotation, Quaternion.LookRotation(diff), speed * Time.deltaTime);
	}

	public void TurnTowardPoint(float speed) {
		// Eases only the pitch toward tilt.x, keeping the current yaw and roll.
		CachedTransform.rotation = Quaternion.Slerp (CachedTransform.rotation, Quaternion.Euler(tilt.x, CachedTransform.localEulerAngles.y, CachedTransform.localEulerAngles.z), speed * Time.deltaTime);
	}

	/// <summary>
	/// Like the Vector3 TurnTowardPoint but turns at once.
	/// </summary>
	public void FacePoint(Vector3 thePosition) {
		Vector3 diff = thePosition - CachedTransform.position;
		if(diff != Vector3.zero)
			CachedTransform.rotation = Quaternion.LookRotation (diff);
	}

	/// <summary>
	/// AnimatedCamera is not cleared here, so zoom input stays off afterwards.
	/// </summary>
	public void AnimateTriforceZoom() {
		AnimatedCamera = true;

		offset = new Vector3 (0f, 5f, -8f);
		Player.CameraZoom = 1.5f;
	}

	public void AnimateZoomToCritter(float time) {
		AnimatedCamera = true;
		// Passes the current zoomSpeed, so the follow speed stays the same during the close-up.
		StartCoroutine (AnimateZoomToCritterLoop (time, zoomSpeed, false));
	}
	public void AnimateZoomToCritter(float time, float speed) {
		AnimatedCamera = true;
		StartCoroutine (AnimateZoomToCritterLoop (time, speed, true));
	}

	/// <summary>
	/// Saves zoomSpeed, offset and target zoom, swaps in a close-up for the given seconds, then
	/// restores all three and clears AnimatedCamera so input resumes.
	/// </summary>
	IEnumerator AnimateZoomToCritterLoop(float time, float speed, bool resetRate) {
		
		float spd = zoomSpeed;
		zoomSpeed = speed;

		Vector3 tempOffset = offset;
		float tempTargetZoom = Player.CameraZoom;

		offset = new Vector3 (0f, 5f, -8f);
		Player.CameraZoom = 1.7f;

		yield return new WaitForSeconds (time);

		offset = tempOffset;
		Player.CameraZoom = tempTargetZoom;
		zoomSpeed = spd;
		AnimatedCamera = false;
	}
}
