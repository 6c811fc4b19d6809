using UnityEngine;

/// <summary>
/// The footprints left by a ghosted critter: they follow their Owner along the ground.
/// </summary>
public class StealthFootprints : MonoBehaviour
{
	public GameObject Owner;

	void Update()
	{
		if (Owner != null)
		{
			transform.position = Owner.transform.position;
		}
	}
}
