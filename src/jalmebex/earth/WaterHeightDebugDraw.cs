/*
 * Draws a square debug grid, centred on this transform, whose points sit on the wave surface from
 * WaterSurfaceManager. Depending on _joinGrid, it draws either lines between neighbouring points
 * or small point markers.
 */
using UnityEngine;

namespace jalmebex.earth {
	public class WaterHeightDebugDraw : MonoBehaviour {
		[SerializeField]
		private float _heightOffset;
		private const int maxCells = 2000;

		[SerializeField]
		private float _gridSize = 1.0f;

		[SerializeField]
		private float _cellSize = 0.1f;

		[SerializeField]
		private bool _joinGrid = true;

		[SerializeField]
		private Color _color = Color.white;



		// Update is called once per frame
		void Update () {
			if(_cellSize <= 0.0f || _gridSize <= 0.0f) {
				return;
			}
			float cellCount = _gridSize / _cellSize;
			// With the defaults, 1 / 0.1 gives 10 cells per side, 100 cells, which is well under
			// 2000. The loops run 0 through cellCount inclusive, so 11 × 11 points are drawn.
			if(cellCount * cellCount > maxCells) {
				return;
			}

			Vector3 center = transform.position;
			for(int i = 0; i <= cellCount; i++) {
				for(int j = 0; j <= cellCount; j++) {
					Vector3 newPoint = GetPointFromGridCoordinates(i, j);
					
					if(_joinGrid) {
						// Each point links only to its left and lower neighbours, so every grid
						// edge is drawn exactly once.
						if(i > 0) {
							DebugDraw.DrawLine(newPoint, GetPointFromGridCoordinates(i - 1, j), _color);
						}
						if(j > 0) {
							DebugDraw.DrawLine(newPoint, GetPointFromGridCoordinates(i, j - 1), _color);
						}
					} else {
						DebugDraw.DrawPoint(newPoint, 0.02f, _color);

					}

					
				}
			}
		}

		private Vector3 GetPointFromGridCoordinates(int gridX, int gridZ) {
			Vector3 center = transform.position;
			// Index 0 starts half the grid size below the centre, so the grid straddles this
			// transform.
			float newXPos = center.x + gridX * _cellSize - _gridSize * 0.5f;
			float newZPos = center.z + gridZ * _cellSize - _gridSize * 0.5f;
			Vector3 retVal = new Vector3(newXPos, 0, newZPos);
			retVal = WaterSurfaceManager.Instance.WaterSurfacePosition(retVal);
			retVal.y += _heightOffset;
			return retVal;
		}
	}
}
