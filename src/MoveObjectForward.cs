using UnityEngine;

/// <summary>
/// Moves its object along its forward axis at Speed units a second (the critter walking out of
/// the level through the finish pad).
/// </summary>
public class MoveObjectForward : MonoBehaviour
{
	public float Speed = 5f;

	void Update()
	{
		transform.position += transform.forward * Speed * Time.deltaTime;
	}
}
