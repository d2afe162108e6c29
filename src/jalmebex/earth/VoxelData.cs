/*
 * A serializable voxel volume of d slices, each with w rows of h booleans, plus the cell size and
 * the scale and position to apply.
 */
using UnityEngine;

namespace jalmebex.earth
{
	[System.Serializable]
	public class VoxelSlice {
		public VoxelRow[] slice;
	}

	[System.Serializable]
	public class VoxelRow{
		public bool[] row;
	}
	public class VoxelData : ScriptableObject {
		public int w;
		public int h;
		public int d;
		public float size;
		public VoxelSlice[] slices;
		public Vector3 scale;
		public Vector3 position;
	}
}
