using UnityEngine;

/// <summary>
/// The particles of the winged hat: they stay with their Owner.
/// </summary>
public class WingedHatParticleScript : MonoBehaviour
{
	public Transform Owner;

	void LateUpdate()
	{
		if (Owner != null)
		{
			transform.position = Owner.position;
		}
	}
}
