/*
 * Culls a large field of kelp on a square grid around the camera, and swaps kelp near moving
 * objects for live cloth copies. Start sorts each enabled child renderer of the parent objects
 * into a 1024x1024 cell map by world x and z, and gives kelp of the first two mesh types a hidden
 * physics copy. Each frame, Update either toggles renderers or, in the DrawMesh mode that Start
 * selects, keeps per-type lists of in-view kelp and draws them with instanced calls. Kelp near the
 * camera and the collider transforms is shown live through CheckColliderMovement. A KelpMat whose
 * animation ends while it may hide queues itself through HideKelpMat, and the next Update hides it
 * and forces the instance lists to be rebuilt.
 */
using UnityEngine;
using System.Collections.Generic;

namespace jalmebex.earth
{
	/// <summary>
	/// Culling optimiser manages culling of kelp
	/// optimises physics and rendering calls
	/// </summary>
	public class CullingOptimiser : MonoBehaviour
	{
		#region Enums
		/// <summary>
		/// Renderers turns individual Renderer components on and off. DrawMesh turns the source
		/// renderers off and draws matrices with Graphics.DrawMeshInstanced.
		/// </summary>
		public enum ModeOptions
		{
			Renderers,
			DrawMesh
		}
		#endregion

		#region Fields
		/// <summary>
		/// When false, no cloth copies are made and the chapter, hide-queue and collider passes are
		/// skipped.
		/// </summary>
		public bool usePhysics = true;

		/// <summary>
		/// Roots whose child renderers are collected once in Start.
		/// </summary>
		[SerializeField] GameObject[] _parents;
		/// <summary>
		/// World-to-cell conversion is cell = (int)(world * scale + offset). For example, x = 10.3
		/// gives 20.6 + 512 = 532.6, so cell 532. With these values each cell is half a world unit,
		/// and the map spans world -256 to 256 on x and z.
		/// </summary>
		float scale = 2f;
		int offsetX = 512; 
		int offsetY = 512; 
		/// <summary>
		/// Half-width of the view square in cells; the square is 121 cells, about 60 world units,
		/// across.
		/// </summary>
		int viewDist = 60;
		/// <summary>
		/// -1 marks that no camera cell has been recorded yet, so the first in-range frame skips
		/// the incremental strip updates.
		/// </summary>
		int oldCamX = -1;
		int mapRes = 1024;
		/// <summary>
		/// Toggles between 1 and 0 each frame while benchmark is set, so every other frame the
		/// camera cell is shifted by 100 cells.
		/// </summary>
		int mod = 1;

		/// <summary>
		/// Each slot starts as one renderer. Later renderers in an occupied cell are appended to
		/// the slot of the cell's first renderer, so map holds slot+1 and the whole slot is
		/// switched as a group.
		/// </summary>
		Renderer[][] _all;
		/// <summary>
		/// Parallel to _all. Each KelpMat also stays at index 0 of its own slot, so a loop over
		/// [i][0] reaches every KelpMat exactly once.
		/// </summary>
		KelpMat[][] _allMats;
		/// <summary>
		/// Filled by HideKelpMat and drained at the start of the next DrawMesh-mode Update.
		/// </summary>
		List<KelpMat> _kelpMatToHide;
		
		/// <summary>
		/// Scratch array of 1023 matrices for the second and later batches in DrawInstanced.
		/// </summary>
		Matrix4x4[] toDraw;
		/// <summary>
		/// Sized in Start to the number of kelp of type 0, so the rebuild in DrawMesh can't write
		/// past its end.
		/// </summary>
		Matrix4x4[] toDraw1;
		Matrix4x4[] toDraw2;
		Matrix4x4[] toDraw3;
		public GameObject kelp1;
		public GameObject kelp2;
		public GameObject kelp3;
		/// <summary>
		/// Set after queued hides run, so the next DrawMesh rebuilds the lists even when nothing
		/// moved.
		/// </summary>
		bool kelpSwap = false;


		public ModeOptions mode;

		/// <summary>
		/// Count of in-view kelp per type id. DrawMesh passes entries 0 and 1 as instance counts
		/// after its rebuild.
		/// </summary>
		int[] totalToDraw;
		/// <summary>
		/// Transforms that wake nearby kelp. Start appends the camera as the last entry.
		/// </summary>
		public Transform[] kelpColliders;
		/// <summary>
		/// Last cell of each collider, stored as x at 2*i and y at 2*i+1.
		/// </summary>
		int[] oldColliderPos;

		int _chapterNum;
		int _lastChapterNum;

		/// <summary>
		/// Cell to slot+1 in _all, with 0 meaning the cell holds no kelp.
		/// </summary>
		int[][] map;
		/// <summary>
		/// 0 means empty, 1 means it has kelp but is outside the view square, and 2 means it has
		/// kelp and is inside the view square.
		/// </summary>
		int[][] active; //keeps record of whether an area is active
		int viewDistx2;

		int oldCamY = 0;
		bool benchmark = false;

		public Transform cam;
		#endregion

		#region Properties
		public Mesh[] kelpMeshs;
		public Material material;
		#endregion


		#region Methods
		// Use this for initialization
		void Start()
		{
			// Both start equal, so Update reacts only to later chapter changes.
			_chapterNum = ChapterManager.Instance.ChapterNumber;
			_lastChapterNum = ChapterManager.Instance.ChapterNumber;

			_kelpMatToHide = new List<KelpMat>();

			// The +2 reserves the pair for the camera, which is appended to kelpColliders further
			// down, giving (Length+1)*2 entries.
			oldColliderPos = new int[kelpColliders.Length*2+2]; //x2 for x and y
			totalToDraw = new int[3];
			mode = ModeOptions.DrawMesh;

			// A move of one cell pairs each column (or row) leaving the view square with the one
			// entering it, the square's width of 2*viewDist+1 cells away.
			viewDistx2 = viewDist*2+1;

			List<Renderer> temp = new List<Renderer>();

			// Renderers already disabled at this point are ignored for good.
			for(int i = 0;i < _parents.Length;i++)
			{
				Renderer[] rs = _parents[i].GetComponentsInChildren<Renderer>();
				for(int j = 0;j < rs.Length;j++)
				{
					if(rs[j].enabled)temp.Add(rs[j]);
				}
			}

			_all = new Renderer[temp.Count][];
			_allMats = new KelpMat[temp.Count][];
			
			int count1 = 0;
			int count2 = 0;
			int count3 = 0;

			Transform physicsCopy = null;
			for(int i = 0;i < temp.Count;i++)
			{
				physicsCopy = null;
				_all[i] = new Renderer[1];
				_all[i][0] = temp[i];
				_allMats[i] = new KelpMat[1];
				_allMats[i][0] = new KelpMat();
				_allMats[i][0].cullingOptimiser = this;
				// Every enabled child renderer needs a MeshFilter with a mesh, or this throws.
				// Meshes not matched by name get id -1 and are left out of the grid below.
				switch(temp[i].gameObject.GetComponent<MeshFilter>().sharedMesh.name)
				{
					case "KelpRibbon_v2_1":
					count1++;
					_allMats[i][0].id = 0;
					if(usePhysics)
					{
						// The copy starts hidden. Show enables its cloth and renderer when a
						// collider comes near.
						physicsCopy = Instantiate(kelp1).transform;
						Transform kelpChild = physicsCopy.Find("Kelp");
						_allMats[i][0].kelp = kelpChild.GetComponent<Renderer>();
						_allMats[i][0].cloth = physicsCopy.GetComponent<KelpCloth>();
						_allMats[i][0].cloth.cam = cam;
						_allMats[i][0].HidePhysics();
					}
					break;
					case "KelpRibbon_v2_2":
					_allMats[i][0].id = 1;
					if(usePhysics)
					{
						physicsCopy = Instantiate(kelp2).transform;
						Transform kelpChild = physicsCopy.transform.Find("Kelp");
						_allMats[i][0].kelp = kelpChild.GetComponent<Renderer>();
						_allMats[i][0].cloth = physicsCopy.GetComponent<KelpCloth>();
						_allMats[i][0].cloth.cam = cam;
						_allMats[i][0].HidePhysics();
					}
					count2++;
					break;
					// The third type gets no physics copy, so its cloth stays null and Show and
					// Hide return at once for it.
					case "KelpRibbon_v2_3":
					_allMats[i][0].id = 2;
					count3++;
					break;
					default:
					_allMats[i][0].id = -1;
					break;
				}
				if(physicsCopy != null)
				{
					physicsCopy.parent = transform;
					// The copy sits under this object, but its world position is matched to the
					// source kelp.
					physicsCopy.position = temp[i].transform.position;
					physicsCopy.localScale = temp[i].transform.localScale;
					physicsCopy.localRotation = temp[i].transform.localRotation;
				}
				// Instance matrix from world position with local rotation and scale, used by the
				// instanced draw.
				_allMats[i][0].mat = Matrix4x4.TRS(temp[i].transform.position,temp[i].transform.localRotation,temp[i].transform.localScale);
			}

			toDraw1 = new Matrix4x4[count1];
			toDraw2 = new Matrix4x4[count2];
			// 1023 is the per-call instance limit of DrawMeshInstanced.
			toDraw = new Matrix4x4[1023];

			map = new int[mapRes][];
			active = new int[mapRes][];
			for(int i = 0;i < mapRes;i++)
			{
				map[i] = new int[mapRes];
				active[i] = new int[mapRes];
				for(int j = 0;j < mapRes;j++)
				{
					map[i][j] = 0;
					active[i][j] = 0;
				}
			}

			// Unmatched meshes keep their renderer on. Matched ones are turned off even when they
			// fall outside the map, but only in-map ones are registered in a cell.
			for(int i = 0;i < _all.Length;i++)
			{
				if(_allMats[i][0].id == -1)continue;
				int xx = (int)(_all[i][0].transform.position.x * scale + offsetX);
				int yy = (int)(_all[i][0].transform.position.z * scale + offsetY);
				_all[i][0].enabled = false;
				if(xx < 0 || yy < 0 || xx >= mapRes || yy >= mapRes)continue;
				// A second kelp in the same cell joins the group of the cell's first kelp instead
				// of claiming the cell.
				if(map[xx][yy] != 0)
				{
					System.Array.Resize<Renderer>(ref _all[map[xx][yy]-1],_all[map[xx][yy]-1].Length+1);
					_all[map[xx][yy]-1][_all[map[xx][yy]-1].Length-1] = _all[i][0];

					System.Array.Resize<KelpMat>(ref _allMats[map[xx][yy]-1],_allMats[map[xx][yy]-1].Length+1);
					_allMats[map[xx][yy]-1][_allMats[map[xx][yy]-1].Length-1] = _allMats[i][0];
				}
				else
				{
					map[xx][yy] = i+1;
					active[xx][yy] = 1;
				}
			}

			// The camera joins the collider list, so it also wakes kelp around itself.
			System.Array.Resize<Transform>(ref kelpColliders,kelpColliders.Length+1);
			kelpColliders[kelpColliders.Length-1] = cam;
			int offsetCamX = (int)(cam.position.x * scale + offsetX);
			int offsetCamY = (int)(cam.position.z * scale + offsetY);
			// Initial fill of the view square. Cells inside it go from 1 to 2 and are enabled or
			// counted. In DrawMesh mode, the matrix lists themselves are built on the first
			// DrawMesh, where oldCamX is still -1.
			if(mode == ModeOptions.Renderers)
			{
				for(int x = offsetCamX-viewDist;x <= offsetCamX+viewDist;x++)
				{
					if(x < 0 || x >= mapRes)continue;
					for(int y = offsetCamY-viewDist;y <= offsetCamY+viewDist;y++)
					{
						if(y < 0 || y >= mapRes)continue;
						if(active[x][y] == 1)
						{
							active[x][y] = 2;
							for(int i = 0;i < _all[map[x][y]-1].Length;i++)
							{
								_all[map[x][y]-1][i].enabled = true;
							}
						}
					}
				}
			}
			else
			{
				for(int x = offsetCamX-viewDist;x <= offsetCamX+viewDist;x++)
				{
					if(x < 0 || x >= mapRes)continue;
					for(int y = offsetCamY-viewDist;y <= offsetCamY+viewDist;y++)
					{
						if(y < 0 || y >= mapRes)continue;
						if(active[x][y] == 1)
						{
							active[x][y] = 2;
							for(int i = 0;i < _allMats[map[x][y]-1].Length;i++)
							{
								totalToDraw[_allMats[map[x][y]-1][i].id]++;
							}
						}
					}
				}
			}

		}

		// Update is called once per frame
		void Update()
		{
			// A chapter change is acted on only when physics is on. Chapter 0 hides the live
			// renderers of shown kelp and chapter 1 shows them again, while other chapters change
			// nothing here.
			_chapterNum = ChapterManager.Instance.ChapterNumber;
			if(_lastChapterNum != _chapterNum)
			{
				_lastChapterNum = _chapterNum;
				if(usePhysics)
				{
					if(_chapterNum == 0)
					{ //hide all
						for(int i = 0;i < _allMats.Length;i++)
						{
							_allMats[i][0].inChapter1 = false;
							if(_allMats[i][0].showing)
							{
								_allMats[i][0].kelp.enabled = false;
							}
						}
					}
					if(_chapterNum == 1)
					{
						for(int i = 0;i < _allMats.Length;i++)
						{
							_allMats[i][0].inChapter1 = true;
							if(_allMats[i][0].showing)
							{
								_allMats[i][0].kelp.enabled = true;
							}
						}
					}
				}
			}

			if(mode == ModeOptions.Renderers)
			{
				DoRenderers();
			}
			else
			{
				if(usePhysics)
				{
					// Queued hides run before DrawMesh, so its rebuild in the same frame sees the
					// updated showing flags. Hide(-1, null) skips collider removal and only
					// retries the disable.
					for(int i = 0; i<_kelpMatToHide.Count; ++i)
					{
						_kelpMatToHide[i].Hide(-1, null);
					}
					if(_kelpMatToHide.Count > 0)kelpSwap = true;
					_kelpMatToHide.Clear();
				}
				

				DrawMesh();
			}

		}

		void DoRenderers()
		{
			// Only frames where the camera cell is inside the map update the grid. Otherwise
			// oldCamX and oldCamY keep the last in-range cell.
			int offsetCamX = (int)(cam.position.x * scale + offsetX);
			int offsetCamY = (int)(cam.position.z * scale + offsetY);
			if(benchmark)
			{
				mod++;
				if(mod == 2)
				{
					mod = 0;
					offsetCamY += 100;
					offsetCamX += 100;
				}
			}
			
			if(offsetCamX >= 0 && offsetCamX < mapRes && offsetCamY >= 0 && offsetCamY < mapRes)
			{
				if(oldCamX != -1)
				{
					// Moving in -x: the strip that leaves on the +x side is disabled and the
					// matching strip 2*viewDist+1 to its left is enabled. x and y moves are handled
					// as separate passes, the y pass over the new columns so that a diagonal move
					// also reaches the corner cells.
					if(oldCamX > offsetCamX)
					{
						for(int y = oldCamY-viewDist;y <= oldCamY+viewDist;y++)
						{
							if(y < 0 || y >= mapRes)continue;
							// For a move from x = 500 to 498 with viewDist 60, cells 559 and 560
							// are turned off, and cells 438 and 439 (121 to their left) are turned
							// on.
							for(int x = offsetCamX+viewDist+1;x <= oldCamX+viewDist;x++)
							{
								
								if(x >= 0 && x < mapRes && active[x][y] == 2)
								{
									active[x][y] = 1;
									for(int i = 0;i < _all[map[x][y]-1].Length;i++)
									{
										_all[map[x][y]-1][i].enabled = false;
									}
								}
								if(x-viewDistx2 >= 0 && active[x-viewDistx2][y] == 1)
								{
									active[x-viewDistx2][y] = 2;
									for(int i = 0;i < _all[map[x-viewDistx2][y]-1].Length;i++)
									{
										_all[map[x-viewDistx2][y]-1][i].enabled = true;
									}
								}
							}
						}
					}
					if(oldCamX < offsetCamX)
					{
						for(int y = oldCamY-viewDist;y <= oldCamY+viewDist;y++)
						{
							if(y < 0 || y >= mapRes)continue;
							// Mirror of the -x case: cells from the old left edge up to the new
							// left edge leave, and the cells 121 to their right enter.
							for(int x = oldCamX-viewDist;x < offsetCamX-viewDist;x++)
							{
								if(x >= 0 && x < mapRes && active[x][y] == 2)
								{
									active[x][y] = 1;
									for(int i = 0;i < _all[map[x][y]-1].Length;i++)
									{
										_all[map[x][y]-1][i].enabled = false;
									}
								}
								if(x+viewDistx2 < mapRes && active[x+viewDistx2][y] == 1)
								{
									active[x+viewDistx2][y] = 2;
									for(int i = 0;i < _all[map[x+viewDistx2][y]-1].Length;i++)
									{
										_all[map[x+viewDistx2][y]-1][i].enabled = true;
									}
								}
							}
						}
					}
					
					
					
					
					
					// The y passes run over the new x range, while the x passes use the old y
					// range.
					if(oldCamY > offsetCamY)
					{
						for(int x = offsetCamX-viewDist;x <= offsetCamX+viewDist;x++)
						{
							if(x < 0 || x >= mapRes)continue;
							for(int y = offsetCamY+viewDist+1;y <= oldCamY+viewDist;y++)
							{
								if(y >= 0 && y < mapRes && active[x][y] == 2)
								{
									active[x][y] = 1;
									for(int i = 0;i < _all[map[x][y]-1].Length;i++)
									{
										_all[map[x][y]-1][i].enabled = false;
									}
								}
								if(y-viewDistx2 >= 0 && active[x][y-viewDistx2] == 1)
								{
									active[x][y-viewDistx2] = 2;
									for(int i = 0;i < _all[map[x][y-viewDistx2]-1].Length;i++)
									{
										_all[map[x][y-viewDistx2]-1][i].enabled = true;
									}
								}
							}
						}
					}
					if(oldCamY < offsetCamY)
					{
						for(int x = offsetCamX-viewDist;x <= offsetCamX+viewDist;x++)
						{
							if(x < 0 || x >= mapRes)continue;
							for(int y = oldCamY-viewDist;y < offsetCamY-viewDist;y++)
							{
								if(y >= 0 && y < mapRes && active[x][y] == 2)
								{
									active[x][y] = 1;
									for(int i = 0;i < _all[map[x][y]-1].Length;i++)
									{
										_all[map[x][y]-1][i].enabled = false;
									}
								}
								if(y+viewDistx2 < mapRes && active[x][y+viewDistx2] == 1)
								{
									active[x][y+viewDistx2] = 2;
									for(int i = 0;i < _all[map[x][y+viewDistx2]-1].Length;i++)
									{
										_all[map[x][y+viewDistx2]-1][i].enabled = true;
									}
								}
							}
						}
					}
				}
				
				// Stored only after the passes, because every strip above is measured from the
				// previous cell.
				oldCamX = offsetCamX;
				oldCamY = offsetCamY;
			}
		}

		/// <summary>
		/// draws clipped camera mesh
		/// </summary>
		void DrawMesh()
		{
			// Same incremental strip walk as DoRenderers, but it adjusts per-type counts in
			// totalToDraw instead of renderer flags. newStuff records any cell change so the
			// matrix lists are rebuilt.
			int offsetCamX = (int)(cam.position.x * scale + offsetX);
			int offsetCamY = (int)(cam.position.z * scale + offsetY);
			bool newStuff = false;
			if(offsetCamX >= 0 && offsetCamX < mapRes && offsetCamY >= 0 && offsetCamY < mapRes)
			{
				if(oldCamX != -1)
				{
					if(oldCamX > offsetCamX)
					{
						newStuff = true;
						for(int y = oldCamY-viewDist;y <= oldCamY+viewDist;y++)
						{
							if(y < 0 || y >= mapRes)continue;
							for(int x = offsetCamX+viewDist+1;x <= oldCamX+viewDist;x++)
							{
								
								if(x >= 0 && x < mapRes && active[x][y] == 2)
								{
									active[x][y] = 1;
									for(int i = 0;i < _all[map[x][y]-1].Length;i++)
									{
										totalToDraw[_allMats[map[x][y]-1][i].id]--;
									}
								}
								if(x-viewDistx2 >= 0 && active[x-viewDistx2][y] == 1)
								{
									active[x-viewDistx2][y] = 2;
									for(int i = 0;i < _all[map[x-viewDistx2][y]-1].Length;i++)
									{
										totalToDraw[_allMats[map[x-viewDistx2][y]-1][i].id]++;
									}
								}
							}
						}
					}
					if(oldCamX < offsetCamX)
					{
						newStuff = true;
						for(int y = oldCamY-viewDist;y <= oldCamY+viewDist;y++)
						{
							if(y < 0 || y >= mapRes)continue;
							for(int x = oldCamX-viewDist;x < offsetCamX-viewDist;x++)
							{
								if(x >= 0 && x < mapRes && active[x][y] == 2)
								{
									active[x][y] = 1;
									for(int i = 0;i < _all[map[x][y]-1].Length;i++)
									{
										totalToDraw[_allMats[map[x][y]-1][i].id]--;
									}
								}
								if(x+viewDistx2 < mapRes && active[x+viewDistx2][y] == 1)
								{
									active[x+viewDistx2][y] = 2;
									for(int i = 0;i < _all[map[x+viewDistx2][y]-1].Length;i++)
									{
										totalToDraw[_allMats[map[x+viewDistx2][y]-1][i].id]++;
									}
								}
							}
						}
					}
					
					
					
					
					
					if(oldCamY > offsetCamY)
					{
						newStuff = true;
						for(int x = offsetCamX-viewDist;x <= offsetCamX+viewDist;x++)
						{
							if(x < 0 || x >= mapRes)continue;
							for(int y = offsetCamY+viewDist+1;y <= oldCamY+viewDist;y++)
							{
								if(y >= 0 && y < mapRes && active[x][y] == 2)
								{
									active[x][y] = 1;
									for(int i = 0;i < _all[map[x][y]-1].Length;i++)
									{
										totalToDraw[_allMats[map[x][y]-1][i].id]--;
									}
								}
								if(y-viewDistx2 >= 0 && active[x][y-viewDistx2] == 1)
								{
									active[x][y-viewDistx2] = 2;
									for(int i = 0;i < _all[map[x][y-viewDistx2]-1].Length;i++)
									{
										totalToDraw[_allMats[map[x][y-viewDistx2]-1][i].id]++;
									}
								}
							}
						}
					}
					if(oldCamY < offsetCamY)
					{
						newStuff = true;
						for(int x = offsetCamX-viewDist;x <= offsetCamX+viewDist;x++)
						{
							if(x < 0 || x >= mapRes)continue;
							for(int y = oldCamY-viewDist;y < offsetCamY-viewDist;y++)
							{
								if(y >= 0 && y < mapRes && active[x][y] == 2)
								{
									active[x][y] = 1;
									for(int i = 0;i < _all[map[x][y]-1].Length;i++)
									{
										totalToDraw[_allMats[map[x][y]-1][i].id]--;
									}
								}
								if(y+viewDistx2 < mapRes && active[x][y+viewDistx2] == 1)
								{
									active[x][y+viewDistx2] = 2;
									for(int i = 0;i < _all[map[x][y+viewDistx2]-1].Length;i++)
									{
										totalToDraw[_allMats[map[x][y+viewDistx2]-1][i].id]++;
									}
								}
							}
						}
					}
				}
				else { newStuff = true; }
				
				oldCamX = offsetCamX;
				oldCamY = offsetCamY;

				// With a still camera, the lists are still rebuilt when a collider moved cells,
				// since that can change which kelp is shown live.
				if(_chapterNum == 1 && usePhysics && !newStuff)
				{ //check collider movement
					newStuff = CheckColliderMovement();
				}

				if(newStuff || kelpSwap)
				{
					kelpSwap = false;
					int total1 = 0;
					int total2 = 0;
					// Rebuild pass. It collects the matrices of in-view kelp that aren't showing,
					// because those are drawn by their own cloth copy instead. Type 2 kelp is
					// counted in totalToDraw but gets no list here.
					for(int x = offsetCamX-viewDist;x <= offsetCamX+viewDist;x++)
					{
						if(x < 0 || x >= mapRes)continue;
						for(int y = offsetCamY-viewDist;y <= offsetCamY+viewDist;y++)
						{
							if(y < 0 || y >= mapRes)continue;
							if(active[x][y] == 2)
							{
								for(int i = 0;i < _allMats[map[x][y]-1].Length;i++)
								{
									KelpMat k = _allMats[map[x][y]-1][i];
									if(!k.showing)
									{
										int t = k.id;
										if(t == 0)
										{
											toDraw1[total1] = k.mat;
											total1++;
										}
										if(t == 1)
										{
											toDraw2[total2] = k.mat;
											total2++;
										}
									}
								}
							}
						}
					}
					totalToDraw[0] = total1;
					totalToDraw[1] = total2;
				}
			}

			
			// Instanced drawing happens only in chapter 1 and repeats the stored lists every
			// frame, even when the camera is out of the map.
			if(_chapterNum == 1)
			{
				DrawInstanced(kelpMeshs[0], material, toDraw1, totalToDraw[0], toDraw);
				DrawInstanced(kelpMeshs[1], material, toDraw2, totalToDraw[1], toDraw);
			}
		}

		/// <summary>
		/// DrawMeshInstanced takes at most 1023 instances per call, so the first 1023 are drawn from
		/// matrices and any further ones 1023 at a time through buffer.
		/// </summary>
		internal static void DrawInstanced(Mesh mesh, Material material, Matrix4x4[] matrices, int count, Matrix4x4[] buffer)
		{
			// For count 2500 the batches are 1023 taken straight from matrices, then 1023 and 454
			// copied into buffer from offsets 1023 and 2046.
			for(int n = 0;n < count;n += 1023)
			{
				int batch = Mathf.Min(1023,count-n);
				if(n > 0)System.Array.Copy(matrices,n,buffer,0,batch);
				Graphics.DrawMeshInstanced(mesh,0,material,n > 0 ? buffer : matrices,batch);
			}
		}

		/// <summary>
		/// For each collider, it compares the current cell with the stored one and walks the strips
		/// that changed. Kelp in cells left behind gets Hide for that collider index, and kelp in
		/// the cells 12 apart, toward the move, gets Show. It uses active &gt; 0, so cells outside
		/// the view square count too. It returns whether any collider changed cell and records each
		/// new cell.
		/// </summary>
		bool CheckColliderMovement()
		{
			// The collider window spans radius cells either side, 13 cells across.
			int radius = 6;
			int diameterx2 = radius*2;

			bool changed = false;
			for(int i = 0; i < kelpColliders.Length; ++i)
			{
				int offsetCamX = (int)(kelpColliders[i].position.x * scale + offsetX);
				int offsetCamY = (int)(kelpColliders[i].position.z * scale + offsetY);
				int offsetCamX0 = oldColliderPos[i*2];
				int offsetCamY0 = oldColliderPos[i*2+1];

				if(offsetCamX0 > offsetCamX)
				{
					changed = true;
					for(int y = offsetCamY0-radius; y <= offsetCamY0+radius; ++y)
					{
						if(y < 0 || y >= mapRes)continue;
						for(int x = offsetCamX+radius+1; x <= offsetCamX0+radius; ++x)
						{
							//hide
							if(x >= 0 && x < mapRes && active[x][y] > 0)
							{
								for(int j = 0;j < _all[map[x][y]-1].Length;j++)
								{
									_allMats[map[x][y]-1][j].Hide(i, kelpColliders[i]);
								}
							}
							//show
							if(x-diameterx2 >= 0 && x-diameterx2 < mapRes && active[x-diameterx2][y] > 0)
							{
								for(int j = 0;j < _all[map[x-diameterx2][y]-1].Length;j++)
								{
									_allMats[map[x-diameterx2][y]-1][j].Show(i, kelpColliders[i]);
								}
							}
						}
					}
				}
				if(offsetCamX0 < offsetCamX)
				{
					changed = true;
					for(int y = offsetCamY0-radius; y <= offsetCamY0+radius; ++y)
					{
						if(y < 0 || y >= mapRes)continue;
						for(int x = offsetCamX0-radius; x <= offsetCamX-radius; ++x)
						{
							//hide
							if(x >= 0 && x < mapRes && active[x][y] > 0)
							{
								for(int j = 0;j < _all[map[x][y]-1].Length;j++)
								{
									_allMats[map[x][y]-1][j].Hide(i, kelpColliders[i]);
								}
							}
							//show
							if(x+diameterx2 < mapRes && x+diameterx2 >= 0 && active[x+diameterx2][y] > 0)
							{
								for(int j = 0;j < _all[map[x+diameterx2][y]-1].Length;j++)
								{
									_allMats[map[x+diameterx2][y]-1][j].Show(i, kelpColliders[i]);
								}
							}
						}
					}
				}

				if(offsetCamY0 > offsetCamY)
				{
					changed = true;
					for(int x = offsetCamX-radius; x <= offsetCamX+radius; ++x)
					{
						if(x < 0 || x >= mapRes)continue;
						for(int y = offsetCamY+radius+1; y <= offsetCamY0+radius; ++y)
						{
							//hide
							if(y >= 0 && y < mapRes && active[x][y] > 0)
							{
								for(int j = 0;j < _all[map[x][y]-1].Length;j++)
								{
									_allMats[map[x][y]-1][j].Hide(i, kelpColliders[i]);
								}
							}
							//show
							if(y-diameterx2 >= 0 && y-diameterx2 < mapRes && active[x][y-diameterx2] > 0)
							{
								for(int j = 0;j < _all[map[x][y-diameterx2]-1].Length;j++)
								{
									_allMats[map[x][y-diameterx2]-1][j].Show(i, kelpColliders[i]);
								}
							}
						}
					}
				}
				if(offsetCamY0 < offsetCamY)
				{
					changed = true;
					for(int x = offsetCamX-radius; x <= offsetCamX+radius; ++x)
					{
						if(x < 0 || x >= mapRes)continue;
						for(int y = offsetCamY0-radius; y <= offsetCamY-radius; ++y)
						{
							//hide
							if(y >= 0 && y < mapRes && active[x][y] > 0)
							{
								for(int j = 0;j < _all[map[x][y]-1].Length;j++)
								{
									_allMats[map[x][y]-1][j].Hide(i, kelpColliders[i]);
								}
							}
							//show
							if(y+diameterx2 < mapRes && y+diameterx2 >= 0 && active[x][y+diameterx2] > 0)
							{
								for(int j = 0;j < _all[map[x][y+diameterx2]-1].Length;j++)
								{
									_allMats[map[x][y+diameterx2]-1][j].Show(i, kelpColliders[i]);
								}
							}
						}
					}
				}


				// Stored after both axes are handled, because every strip is measured from the
				// previous cell.
				oldColliderPos[i*2] = offsetCamX;
				oldColliderPos[i*2+1] = offsetCamY;
			}

			return changed;
		}

		/// <summary>
		/// Called from KelpMat.Finished; the hide waits until the next Update so it isn't done in
		/// the middle of the cloth's callback.
		/// </summary>
		public void HideKelpMat(KelpMat kelpMat)
		{
			_kelpMatToHide.Add(kelpMat);
		}

		/// <summary>
		/// True when the cell lies strictly within radius 4 of the camera cell or of any collider's
		/// cell, a 7x7 box. For example, xx = 100 with camx = 97 passes because 93 &lt; 100 &lt;
		/// 101.
		/// </summary>
		bool CloseToSomething(int xx, int yy, int camx, int camy)
		{
			int radius = 4;
			int myx = camx;
			int myy = camy;
			if(xx > myx-radius && xx < myx+radius && yy > myy-radius && yy < myy+radius)return true;
			for(int i = 0; i < kelpColliders.Length; ++i)
			{
				myx = (int)(kelpColliders[i].position.x * scale + offsetX);
				myy = (int)(kelpColliders[i].position.z * scale + offsetY);
				if(xx > myx-radius && xx < myx+radius && yy > myy-radius && yy < myy+radius)return true;
			}
			return false;
		}
		#endregion
	}

	/// <summary>
	/// Links one kelp instance to its instance matrix, type id and, for types 0 and 1, its live
	/// cloth copy. It tracks which colliders are touching it and whether the copy is shown.
	/// </summary>
	public class KelpMat
	{
		#region Fields
		/// <summary>
		/// Shared by all instances. Show increments it and Hide decrements it only when a shown
		/// kelp is actually switched off.
		/// </summary>
		public static int totalShowing = 0; 	//total showing at any given time

		public Matrix4x4 mat;
		public int id;

		public Renderer kelp;					//renderer to disable to stop physics

		public KelpCloth cloth; 				//script to keep track of inEnabled etc

		List<Transform> colliders;				//list of player transforms to affect

		public bool showing = false;

		public CullingOptimiser cullingOptimiser; //used to queue hiding

		public bool initiallyEnabled = false;

		/// <summary>
		/// One flag per collider index, 1 while that collider has shown this kelp. HidePhysics
		/// allocates it with 6 entries, so it must run before Show or Hide.
		/// </summary>
		int[] called;

		public bool inChapter1 = false;

		/// <summary>
		/// Set when a hide is wanted but was held back. Finished reads it to queue the hide.
		/// </summary>
		bool canHide = true;
		/// <summary>
		/// Cleared by Animated and set by Finished. While false, Hide leaves the copy running.
		/// </summary>
		bool finishedAnimating = true;
		#endregion

		#region Methods
		/// <summary>
		/// Puts the copy in its starting state (cloth and renderer off, not showing) and gives the
		/// cloth a back-reference to this KelpMat.
		/// </summary>
		public void HidePhysics()
		{
			cloth.kelpMat = this;
			cloth.enabled = false;
			kelp.enabled = false;
			showing = false;
			called = new int[6];
		}

		public void Show(int i, Transform collider)
		{
			// Kelp without a live copy (the third mesh type) has nothing to show.
			if(cloth == null)return;
			// Clearing canHide here cancels a hide held back while the cloth was animating.
			if(!initiallyEnabled)initiallyEnabled = true;

			//reset previous potential hide
			cloth.canHide = false;
			canHide = false;

			if(!showing)
			{
				cloth.enabled = true;
				cloth.canHide = false;
				
				totalShowing++;
				// The cloth always runs, but its renderer is only visible in chapter 1, matching
				// the chapter toggle in Update.
				kelp.enabled = inChapter1;
				showing = true;
				canHide = false;
			}
			// The called flag stops the same collider from being added twice on repeated Show
			// calls.
			if(called[i] == 0)
			{
				called[i] = 1;
				AddCollider(collider);
			}
		}

		public void SortColliders()
		{
		}

		public void Hide(int i, Transform collider)
		{
			if(cloth == null)return;
			// An index of -1 comes from the queued hide and skips collider removal.
			if(i != -1 && called[i] == 1)
			{
				called[i] = 0;
				RemoveCollider(collider);
			}
			// The copy is switched off only when no collider flag is left and animation has
			// finished. Otherwise canHide stays set, so Finished can queue the hide later.
			if(showing && !ShouldShow())
			{
				canHide = true;
				cloth.canHide = true;
				if(finishedAnimating)
				{
					cloth.enabled = false;
					totalShowing--;
					kelp.enabled = false;
					showing = false;
				}
			}
		}

		public void Animated()
		{
			finishedAnimating = false;
		}

		public void Finished()
		{
			finishedAnimating = true;
			// A finished animation with a hide still pending is handed back to the optimiser
			// rather than hidden right here.
			if(showing && canHide)
			{
				cullingOptimiser.HideKelpMat(this);
			}
		}


		/// <summary>
		/// True while any collider index still has its flag set.
		/// </summary>
		bool ShouldShow()
		{
			for(int i = 0;i < called.Length;i++)
			{
				if(called[i] == 1)return true;
			}
			return false;
		}

		/// <summary>
		/// Removes only the first matching entry and then gives the cloth a fresh array of the
		/// remaining colliders.
		/// </summary>
		public void RemoveCollider(Transform collider)
		{
			if(colliders != null)
			{
				for(int i = 0; i < colliders.Count; ++i)
				{
					if(colliders[i] == collider)
					{
						colliders.RemoveAt(i);
						break;
					}
				}
				cloth.colliders = colliders.ToArray();
			}
		}

		/// <summary>
		/// The list is created on first use, and the cloth gets a new array after each add.
		/// </summary>
		public void AddCollider(Transform collider)
		{
			if(colliders == null) colliders = new List<Transform>();
			colliders.Add(collider);
			cloth.colliders = colliders.ToArray();
		}
		#endregion
	}
}
