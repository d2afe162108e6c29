/*
 * Runs in the editor too; after each frame's updates it places Target at this object's position
 * plus Offset, except while Time.timeScale is zero or below.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WhaleConstrainPlayerRig : MonoBehaviour
{
	public Transform Target;
	public Vector3 Offset;

	private void LateUpdate()
	{
		if (Time.timeScale <= 0.0f)
			return;

		if (Target != null)
		{
			Target.position = transform.position + Offset;
		}
	}

	private void OnDrawGizmos()
	{
		Gizmos.DrawSphere(transform.position + Offset, 1);
	}
}
