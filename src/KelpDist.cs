/*
 * Record of one visible kelp strand: its object, squared camera distance, transform matrix and
 * index among the children.
 */
using UnityEngine;

public class KelpDist
{
	public GameObject kelp;

	public float distance;

	public Matrix4x4 matrix;

	public int kelpID;
}
