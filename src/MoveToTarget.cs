using UnityEngine;

/// <summary>
/// Moves its object toward Target at Speed units a second.
/// </summary>
public class MoveToTarget : MonoBehaviour
{
	public Transform Target;
	public float Speed = 10f;

	void Update()
	{
		if (Target != null)
		{
			transform.position = Vector3.MoveTowards(transform.position, Target.position, Speed * Time.deltaTime);
		}
	}
}
