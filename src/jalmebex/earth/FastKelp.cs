/*
 * Replaces placed kelp renderers with instanced draws, culled by a grid around the player rig.
 * Start gathers the enabled renderers under the parents, spawns one of three kelp prefabs per
 * strand by mesh name, and buckets the strands into a 1024 by 1024 grid over x and z. It also
 * marks the starting view square and deactivates the parents. Each Update calls DrawMesh, which
 * slides that square as the camera's cell changes, enabling renderers entering it and disabling
 * those leaving. DrawMesh then gathers the matrices of visible strands by type for
 * CullingOptimiser.DrawInstanced. Start must run before DrawMesh.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
namespace jalmebex.earth
{
public class FastKelp : MonoBehaviour
{
	[SerializeField]
	private GameObject[] _parents;

	/// <summary>
	/// Per-strand renderers of the spawned copies. The first strand to land in a cell has its array
	/// grown to hold every renderer in that cell. This array is parallel to _allMats in length and
	/// order.
	/// </summary>
	private Renderer[][] _all;
	private KelpMat2[][] _allMats;
	/// <summary>
	/// Cell = (int)(coordinate * 2 + 512); for example, x = 10.3 gives (int)532.6 = 532. Because
	/// the cast truncates toward zero, x = -256.2 gives (int)-0.4 = 0 as well.
	/// </summary>
	private float scale = 2f;
	private int offsetX = 512;
	private int offsetY = 512;
	/// <summary>
	/// Half-width of the view square in cells, so the square is 101 by 101 cells.
	/// </summary>
	private int viewDist = 50;
	private int viewDistx2 ;
	private List<Matrix4x4> matList;
	private Matrix4x4[] toDraw;
	private Matrix4x4[] toDraw1;
	private Matrix4x4[] toDraw2;
	private Matrix4x4[] toDraw3;
	public GameObject kelp1;
	public GameObject kelp2;
	public GameObject kelp3;
	private int[] totalToDraw;
	/// <summary>
	/// -1 means no camera cell has been stored yet, so the first pass only records it.
	/// </summary>
	private int oldCamX = -1;
	private int oldCamY=0;
	private int mapRes = 1024;
	/// <summary>
	/// Index plus one of the first strand in each cell, so 0 means empty.
	/// </summary>
	private int[][] map;
	/// <summary>
	/// Cell state: 0 empty, 1 occupied but outside the view square, 2 occupied and inside it with
	/// renderers enabled.
	/// </summary>
	private int[][] active;
	private bool benchmark = false;
	private int mod = 1;
	private Transform cam;
	private Transform myTransform;
	public Mesh[] kelpMeshs;
	public Material material;

	// Use this for initialization
	void Start ()
	{
		totalToDraw = new int[3];
		matList = new List<Matrix4x4>();
		// A move of one cell pairs each column (or row) leaving the square with the one entering it,
		// the square's width of 2*viewDist+1 cells away.
		viewDistx2 = viewDist*2+1;
		cam = PlayerRig.Instance.transform;
		List <Renderer> list = new List<Renderer>();
		// Only renderers enabled at start are taken.
		for (int i =0; i < _parents.Length;i++){
			Renderer[] r = _parents[i].GetComponentsInChildren<Renderer>();
			for (int j =0; j < r.Length;j++){
				if (r[j].enabled){
					list.Add(r[j]);
				}
			}
		}
		// Every strand starts with one-entry arrays; cells holding several strands grow the first
		// strand's arrays below.
		_all = new Renderer[list.Count][];
		_allMats = new KelpMat2[list.Count][];
		int count1=0;
		int count2=0;
		int count3 = 0;
		Transform child = transform;
		for (int i =0; i < list.Count; i++){
			_all[i] = new Renderer[1];
			_allMats[i] = new KelpMat2[1];
			_allMats[i][0] = new KelpMat2();
			// The shared mesh name picks the prefab and the type id 0 to 2. That id later indexes
			// toDraw1 to toDraw3, totalToDraw and kelpMeshs.
			switch (list[i].gameObject.GetComponent<MeshFilter>().sharedMesh.name){
			  case "KelpRibbon_v2_1":
				count1++;
				_allMats[i][0].id = 0;
				// The spawned copy's child named Kelp is both the renderer the grid toggles and
				// the one whose isVisible decides drawing.
				child = Instantiate(kelp1).transform.Find("Kelp");
				_allMats[i][0].kelp = child.GetComponent<Renderer>();
				break;
				case "KelpRibbon_v2_2":
				_allMats[i][0].id = 1;
				child = Instantiate(kelp2).transform.Find("Kelp");
				_allMats[i][0].kelp = child.GetComponent<Renderer>();
				count2++;
				break;
				case "KelpRibbon_v2_3":
				_allMats[i][0].id = 2;
				child = Instantiate(kelp3).transform.Find("Kelp");
				_allMats[i][0].kelp = child.GetComponent<Renderer>();
				count3++;
				break;
				default:
				child = null;
				break;
				
			}
			// An unmatched mesh name gets no copy, so the strand is left out of the grid below.
			if (child != null){
				_all[i][0] = child.GetComponent<Renderer>();
				// The copy's root takes the source's world position but its local scale and
				// rotation.
				child.transform.parent.position = list[i].transform.position;
				child.transform.parent.localScale = list[i].transform.localScale;
				child.transform.parent.localRotation = list[i].transform.localRotation;
			}
			// The matrix is set even for unmatched names, but those strands never reach the grid.
			_allMats[i][0].mat = Matrix4x4.TRS(list[i].transform.position, list[i].transform.localRotation, list[i].transform.localScale);
		}

	
		// Each type's array can hold all strands of that type, and each strand sits in at most one
		// cell, so a frame's count cannot exceed it. toDraw is a 1023-entry buffer handed to
		// DrawInstanced.
		toDraw1 = new Matrix4x4[count1];
		toDraw2 = new Matrix4x4[count2];
		toDraw3 = new Matrix4x4[count3];
		toDraw = new Matrix4x4[1023];
		
		map = new int[mapRes][];
		active = new int[mapRes][];
		for (int i =0; i < mapRes; i++){
			map[i] = new int[mapRes];
			active[i] = new int[mapRes];
			for (int j = 0; j < mapRes; j++){
				map[i][j] = 0;
				active[i][j] = 0;
			}
		}
		for (int i =0; i < _all.Length; i++){
			if (_all[i][0] == null){
				continue;
			}
			// Every spawned renderer is disabled here, including those off the grid, which stay
			// disabled.
			int posX = (int)(_all[i][0].transform.position.x*scale + offsetX);
			int posY = (int)(_all[i][0].transform.position.z*scale + offsetY);
			_all[i][0].enabled = false;
			if (posX < 0 || posY < 0 || posX >= mapRes ||posY >= mapRes){
				continue;
			}
			// A later strand in an occupied cell joins the first one's arrays. For example, if
			// strands 4 and 9 share a cell, map holds 5 and _all[4] and _allMats[4] grow to two
			// entries; _all[9] is never reached through the grid.
			if (map[posX][posY]!= 0){
				Array.Resize(ref _all[map[posX][posY]-1], _all[map[posX][posY]-1].Length+1);
				_all[map[posX][posY]-1][_all[map[posX][posY]-1].Length-1] = _all[i][0];
				Array.Resize(ref _allMats[map[posX][posY]-1], _allMats[map[posX][posY]-1].Length+1);
				_allMats[map[posX][posY]-1][_allMats[map[posX][posY]-1].Length-1] = _allMats[i][0];
			}
			else{
				map[posX][posY] = i+1;
				active[posX][posY] = 1;
			}
		}	
		
		int camX = (int)(cam.position.x*scale + offsetX);
		int camY = (int)(cam.position.z*scale + offsetY);
		// Marks occupied cells of the inclusive square around the camera as in view and enables
		// their renderers, skipping cells past the grid edge.
		for (int i = camX - viewDist; i <= camX + viewDist; i++){
			if (i < 0 || i >= mapRes){
				continue;
			}
			for (int j = camY - viewDist; j <= camY + viewDist; j++){
				if (j < 0 || j >= mapRes){
					continue;
				}
				if (active[i][j] == 1){
					active[i][j] = 2;
					for (int s = 0; s < _allMats[map[i][j]-1].Length;s++){
						_all[map[i][j]-1][s].enabled = true;
						// matList and these counts are filled only here; DrawMesh replaces
						// totalToDraw with its own recount.
						matList.Add(_allMats[map[i][j]-1][s].mat);
						totalToDraw[_allMats[map[i][j]-1][s].id]++;
					}
				}
			}
		}	
		// Hides every parent, so the source renderers give way to the instanced copies.
		for (int i =0; i < _parents.Length;i++){
			_parents[i].SetActive(false);
		}
	}


	// Update is called once per frame
	void Update () {
		
		DrawMesh();
	}
	
	/// <summary>
	/// Slides the view square as DrawMesh does, but only toggles renderers and cell states, without
	/// counts or matrices. With benchmark set, mod runs 1, 2→0, 1, 2→0, so every other call shifts
	/// the camera cell 100 along both axes. A camera off the grid changes nothing and keeps the old
	/// cell.
	/// </summary>
	void DoRenderers(){

		int camX = (int)(cam.position.x*scale + offsetX);
		int camY = (int)(cam.position.z*scale + offsetY);
		if (benchmark){
			mod++; 
			if (mod == 2){
				mod = 0;
				camY+=100;
				camX+=100;
			}
		}
		if (camX >= 0 && camX < mapRes && camY >= 0 && camY < mapRes){
			if (oldCamX != -1 ){
				// A move of N cells drops the N columns now past the far edge and adds the
				// matching N columns 2*viewDist+1 cells back, the new near edge.
				if (oldCamX > camX){
					// if camera moving in negative x direction
					for (int k = oldCamY-viewDist; k <= oldCamY+viewDist; k++){
						if (k < 0 || k >= mapRes){
							continue;
						}
						// For example, with viewDist 50, moving from column 600 to 598 drops
						// columns 649 and 650 and enters 548 and 549.
						for (int i = camX+ viewDist + 1; i <= oldCamX + viewDist; i++){
							if (i >= 0 && i < mapRes){
								if (active[i][k] == 2){
									active[i][k] = 1;
									for (int s = 0; s < _all[map[i][k]-1].Length;s++){
										_all[map[i][k]-1][s].enabled = false;
									}
								}
							}
							if (i - viewDistx2 >= 0){
								if (active[i - viewDistx2][k] == 1){
									active[i - viewDistx2][k] = 2;
									for (int s = 0; s < _all[map[i - viewDistx2][k]-1].Length;s++){
										_all[map[i - viewDistx2][k]-1][s].enabled = true;
									}
								}
							}
						}
					}
				}
				if (oldCamX < camX){
					for (int k = oldCamY-viewDist; k <= oldCamY+viewDist; k++){
						if (k < 0 || k >= mapRes){
							continue;
						}
						// From column 598 to 600 this drops 548 and 549 and enters 649 and 650.
						for (int i = oldCamX-viewDist; i < camX-viewDist ; i++){
							if (i >= 0 && i < mapRes){
								if (active[i][k] == 2){
									active[i][k] = 1;
									for (int s = 0; s < _all[map[i][k]-1].Length;s++){
										_all[map[i][k]-1][s].enabled = false;
									}
								}
							}
							if (i + viewDistx2 < mapRes){
								if (active[i + viewDistx2][k] == 1){
									active[i + viewDistx2][k] = 2;
									for (int s = 0; s < _all[map[i + viewDistx2][k]-1].Length;s++){
										_all[map[i + viewDistx2][k]-1][s].enabled = true;
									}
								}
							}
						}
					}	
				}
				if (oldCamY > camY){
					// The same two steps with rows and columns swapped.
					for (int k = camX-viewDist; k <= camX+viewDist; k++){
						if (k < 0 || k >= mapRes){
							continue;
						}
						for (int i = camY+ viewDist + 1; i <= oldCamY + viewDist; i++){
							if (i >= 0 && i < mapRes){
								if (active[k][i] == 2){
									active[k][i] = 1;
									for (int s = 0; s < _all[map[k][i]-1].Length;s++){
										_all[map[k][i]-1][s].enabled = false;
									}
								}
							}
							if (i - viewDistx2 >= 0){
								if (active[k][i - viewDistx2] == 1){
									active[k][i - viewDistx2] = 2;
									for (int s = 0; s < _all[map[k][i - viewDistx2]-1].Length;s++){
										_all[map[k][i - viewDistx2]-1][s].enabled = true;
									}
								}
							}
						}
					}
				}
				if (oldCamY < camY){
					for (int k = camX-viewDist; k <= camX+viewDist; k++){
						if (k < 0 || k >= mapRes){
							continue;
						}
						for (int i = oldCamY-viewDist; i < camY-viewDist ; i++){
							if (i >= 0 && i < mapRes){
								if (active[k][i] == 2){
									active[k][i] = 1;
									for (int s = 0; s < _all[map[k][i]-1].Length;s++){
										_all[map[k][i]-1][s].enabled = false;
									}
								}
							}
							if (i + viewDistx2 < mapRes){
								if (active[k][i + viewDistx2] == 1){
									active[k][i + viewDistx2] = 2;
									for (int s = 0; s < _all[map[k][i + viewDistx2]-1].Length;s++){
										_all[map[k][i + viewDistx2]-1][s].enabled = true;
									}
								}
							}
						}
					}	
				}
			}
			oldCamX = camX;
			oldCamY = camY;
		}
	}

	/// <summary>
	/// Cells are marked incrementally as strips enter or leave, their renderers enabled or disabled
	/// with them, then the counts are rebuilt from the view square every frame, since what the
	/// camera sees changes as it turns as well as when its cell changes.
	/// </summary>
	void DrawMesh(){
		int camX = (int)(cam.position.x*scale + offsetX);
		int camY = (int)(cam.position.z*scale + offsetY);
		// Off the grid, nothing is updated and the previous arrays and counts are drawn again
		// below.
		if (camX >= 0 && camX < mapRes && camY >= 0 && camY < mapRes){
			bool newFlag = true;
			if (oldCamX != -1 ){
				// The x strips span the old rows and the z strips the new columns, so a diagonal
				// move also reaches the corner cells.
				if (oldCamX > camX){
					// if camera moving in negative x direction
					newFlag = true;
					for (int k = oldCamY-viewDist; k <= oldCamY+viewDist; k++){
						if (k < 0 || k >= mapRes){
							continue;
						}
						for (int i = camX+ viewDist + 1; i <= oldCamX + viewDist; i++){
							if (i >= 0 && i < mapRes){
								if (active[i][k] == 2){
									active[i][k] = 1;
									for (int s = 0; s < _all[map[i][k]-1].Length;s++){
										_all[map[i][k]-1][s].enabled = false;
										// These running counts are replaced by the recount further
										// down in the same call.
										totalToDraw[_allMats[map[i][k]-1][s].id]--;
									}
								}
							}
							if (i - viewDistx2 >= 0){
								if (active[i - viewDistx2][k] == 1){
									active[i - viewDistx2][k] = 2;
									for (int s = 0; s < _all[map[i - viewDistx2][k]-1].Length;s++){
										_all[map[i - viewDistx2][k]-1][s].enabled = true;
										totalToDraw[_allMats[map[i - viewDistx2][k]-1][s].id]++;
									}
								}
							}
						}
					}
				}
				if (oldCamX < camX){
					newFlag = true;
					for (int k = oldCamY-viewDist; k <= oldCamY+viewDist; k++){
						if (k < 0 || k >= mapRes){
							continue;
						}
						for (int i = oldCamX-viewDist; i < camX-viewDist ; i++){
							if (i >= 0 && i < mapRes){
								if (active[i][k] == 2){
									active[i][k] = 1;
									for (int s = 0; s < _all[map[i][k]-1].Length;s++){
										_all[map[i][k]-1][s].enabled = false;
										totalToDraw[_allMats[map[i][k]-1][s].id]--;
									}
								}
							}
							if (i + viewDistx2 < mapRes){
								if (active[i + viewDistx2][k] == 1){
									active[i + viewDistx2][k] = 2;
									for (int s = 0; s < _all[map[i + viewDistx2][k]-1].Length;s++){
										_all[map[i + viewDistx2][k]-1][s].enabled = true;
										totalToDraw[_allMats[map[i + viewDistx2][k]-1][s].id]++;
									}
								}
							}
						}
					}	
				}
				if (oldCamY > camY){
					newFlag = true;
					for (int k = camX-viewDist; k <= camX+viewDist; k++){
						if (k < 0 || k >= mapRes){
							continue;
						}
						for (int i = camY+ viewDist + 1; i <= oldCamY + viewDist; i++){
							if (i >= 0 && i < mapRes){
								if (active[k][i] == 2){
									active[k][i] = 1;
									for (int s = 0; s < _all[map[k][i]-1].Length;s++){
										_all[map[k][i]-1][s].enabled = false;
										totalToDraw[_allMats[map[k][i]-1][s].id]--;
									}
								}
							}
							if (i - viewDistx2 >= 0){
								if (active[k][i - viewDistx2] == 1){
									active[k][i - viewDistx2] = 2;
									for (int s = 0; s < _all[map[k][i - viewDistx2]-1].Length;s++){
										_all[map[k][i - viewDistx2]-1][s].enabled = true;
										totalToDraw[_allMats[map[k][i - viewDistx2]-1][s].id]++;
									}
								}
							}
						}
					}
				}
				if (oldCamY < camY){
					newFlag = true;
					for (int k = camX-viewDist; k <= camX+viewDist; k++){
						if (k < 0 || k >= mapRes){
							continue;
						}
						for (int i = oldCamY-viewDist; i < camY-viewDist ; i++){
							if (i >= 0 && i < mapRes){
								if (active[k][i] == 2){
									active[k][i] = 1;
									for (int s = 0; s < _all[map[k][i]-1].Length;s++){
										_all[map[k][i]-1][s].enabled = false;
										totalToDraw[_allMats[map[k][i]-1][s].id]--;
									}
								}
							}
							if (i + viewDistx2 < mapRes){
								if (active[k][i + viewDistx2] == 1){
									active[k][i + viewDistx2] = 2;
									for (int s = 0; s < _all[map[k][i + viewDistx2]-1].Length;s++){
										_all[map[k][i + viewDistx2]-1][s].enabled = true;
										totalToDraw[_allMats[map[k][i + viewDistx2]-1][s].id]++;
									}
								}
							}
						}
					}	
				}
				
			}
			else{
				newFlag = true;
			}
			oldCamX = camX;
			oldCamY = camY;
			if (newFlag){
				int total1 = 0;
				int total2 = 0;
				int total3 = 0;
				// The same inclusive square as in Start.
				for (int i = camX- viewDist; i <= camX + viewDist; i++){
					if (i < 0 || i >= mapRes){
						continue;
					}
					for (int j = camY- viewDist; j <= camY + viewDist; j++){
						if (j < 0 || j >= mapRes){
							continue;
						}
						// Only in-view cells are walked. A strand counts if its spawned renderer
						// is visible to some camera, and its matrix goes to its type's array.
						if (active[i][j] == 2){
							for (int s = 0; s < _allMats[map[i][j] - 1].Length;s++){
								KelpMat2 M = _allMats[map[i][j] - 1][s];
								if (M.kelp.isVisible){
									int id = M.id;
									if (id == 0){
										toDraw1[total1] = M.mat;
										total1++;
									}
									if (id == 1){
										toDraw2[total2] = M.mat;
										total2++;
									}
									if (id == 2){
										toDraw3[total3] = M.mat;
										total3++;
									}
								}
							}
						}
					}	
				}
				// Each count now matches the entries just written to its array.
				totalToDraw[0] = total1;
				totalToDraw[1] = total2;
				totalToDraw[2] = total3;
			}
			
		}
		// Type i uses kelpMeshs[i], the shared material, the first totalToDraw[i] matrices of its
		// array, and the scratch buffer; this runs every frame.
		CullingOptimiser.DrawInstanced(kelpMeshs[0], material, toDraw1, totalToDraw[0], toDraw);
		CullingOptimiser.DrawInstanced(kelpMeshs[1], material, toDraw2, totalToDraw[1], toDraw);
		CullingOptimiser.DrawInstanced(kelpMeshs[2], material, toDraw3, totalToDraw[2], toDraw);
	}
}
/// <summary>
/// Draw record per strand: matrix, type id and the spawned renderer checked for visibility.
/// </summary>
public class KelpMat2{
	public static int totalShowing = 0;
	public Matrix4x4 mat;
	public int id;
	public Renderer kelp;
	public bool showing;
	public bool initiallyEnabled;
}
}
