using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The line-draw control. While the player drags (mouse button 0 held) it records Path: the
/// critter's position, then ground points under the pointer at least NodeSpacing apart. The
/// critter walks the path (CEPlayer.OnAITick); CamTarget marks the path's end and is what the
/// camera follows in this control scheme.
/// </summary>
public class LineDrawer : MonoBehaviour
{
	public GameObject CamTarget;
	public float NodeSpacing = 1f;

	[HideInInspector]
	public bool isDrawing;
	[HideInInspector]
	public List<Vector3> Path = new List<Vector3>();

	void Awake()
	{
		CritterEscape.ActiveLineDrawer = this;
	}

	void Start()
	{
		if (Player.ControlScheme == CritterEscape.ControlSchemes.LineDraw)
		{
			Camera.main.GetComponent<CameraController>().SetTarget(CamTarget.transform, false);
		}
	}

	void Update()
	{
		if (Player.ControlScheme != CritterEscape.ControlSchemes.LineDraw || !CritterEscape.GameplayActive || Player.Object == null)
		{
			return;
		}

		if (Input.GetMouseButtonDown(0))
		{
			isDrawing = true;
			Path.Clear();
			Path.Add(Player.Object.CachedTransform.position);
			Player.Object.OnLastNode = false;
		}

		if (isDrawing)
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			Plane ground = new Plane(Vector3.up, Player.Object.CachedTransform.position);
			float distance;
			if (ground.Raycast(ray, out distance))
			{
				Vector3 point = ray.GetPoint(distance);
				if ((point - Path[Path.Count - 1]).sqrMagnitude >= NodeSpacing * NodeSpacing)
				{
					Path.Add(point);
				}
			}
			UpdateCritterPath();
		}

		if (Input.GetMouseButtonUp(0))
		{
			isDrawing = false;
		}
	}

	/// <summary>
	/// Puts the marker at the end of the path still to walk and shows it; an empty path leaves it
	/// where it is.
	/// </summary>
	public void UpdateCritterPath()
	{
		if (Path.Count > 0)
		{
			CamTarget.transform.position = Path[Path.Count - 1];
			CamTarget.GetComponent<Renderer>().enabled = true;
		}
	}
}
