using UnityEngine;

/// <summary>
/// A laser shot that flies to its Target and is gone when it gets there or the target is.
/// </summary>
public class LaserBlast : MonoBehaviour
{
	public Transform Target;
	public float Speed = 60f;

	void Update()
	{
		if (Target == null)
		{
			Destroy(gameObject);
			return;
		}
		transform.position = Vector3.MoveTowards(transform.position, Target.position, Speed * Time.deltaTime);
		if (transform.position == Target.position)
		{
			Destroy(gameObject);
		}
	}
}
