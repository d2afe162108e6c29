/*
 * Holds a 3D occupancy grid and darkens the screen while the main camera sits inside filled
 * voxels. Data comes from an assigned VoxelData asset or through Init. On the first enabled
 * Update, it is copied into a jagged array indexed by depth, x and z. Each frame during the
 * matching chapter, CheckCamera maps the camera to a cell and eases a fade alpha toward the share
 * of filled neighbours, which it sends to ScreenFadeManager. With showDebug on, a pool of cube
 * instances shows voxels around the camera or every slice from a chosen one down.
 */
using UnityEngine;

namespace jalmebex.earth
{
public class Voxel : MonoBehaviour {

	/// <summary>
	/// Static, so it is shared by every Voxel, and whichever instance last ran CheckCamera sets it.
	/// </summary>
	public static bool InsideVoxel; // True when anywhere in voxel
	public bool LocalInsideVoxel; // True when in surrounding spaces in voxel
	public bool GlobalInsideVoxel;

	public bool showDebug;
	public bool TestMode;

	public VoxelData voxelData;

	public Texture2D[] textures;


	/// <summary>
	/// Size of the debug cube pool; both displays stop at total - 1 cubes.
	/// </summary>
	int total = 9000;
	int w = 512;
	int h = 512;
	int on = -1;

	[Range(0,200)]
	public int n = 0;

	// Use this for initialization
	Transform[] cubeT;
	Renderer[] cubeR;

	Color col = Color.black;

	public Transform Sphere;
	public GameObject cube;

	public int chapterNum = 0;

	Vector3 pos = Vector3.zero;

	float px = 0;
	float pz = 0;
	float voxelSize;

	bool[][][] vox;

	void Start () {

		cam = Camera.main.transform;
		if(showDebug){
			cubeT = new Transform[total];
			cubeR = new Renderer[total];

			for(int i = 0;i<total;i++){
				
					Transform t = Instantiate(cube).transform;
					t.parent = transform;
					t.localScale = Vector3.one;
					cubeT[i] = t;
					cubeR[i] = t.GetComponent<Renderer>();
					cubeR[i].enabled = false;
					
			}
		}

		if (voxelData != null)
		{
			// w takes the depth here, but Update overwrites it with voxelData.w before any use.
			w = voxelData.d;
			h = voxelData.h;
			voxelSize = voxelData.size;
			_enable = true;
		}


	}

	public void Init(VoxelData voxData, int w, int h, float r) {
		voxelData = voxData;
		this.w = w;
		this.h = h;
		voxelSize = r;
		_enable = true;
		// Negated world offsets, so adding them to the camera's x and z gives a position relative
		// to this volume's origin.
		px = -transform.position.x;
		pz = -transform.position.z;
	}

	bool voxMade = false;
	bool _enable = false;
	void Update () {
		if (_enable) {
			if(!voxMade){
				// The copy needs d slices, each with w rows of h entries.
				vox = new bool[voxelData.d][][];
				w = voxelData.w;
				h = voxelData.h;
				transform.localPosition = voxelData.position;
				transform.localScale = voxelData.scale;

				px = -transform.position.x;
				pz = -transform.position.z;

				voxelSize = voxelData.size;

				for(int i = 0;i<vox.Length;i++){
					vox[i] = new bool[w][];
					for(int j = 0;j<w;j++){
						vox[i][j] = new bool[h];
						for(int k = 0;k<h;k++){
							vox[i][j][k] = voxelData.slices[i].slice[j].row[k];
						}
					}
				}
				voxMade = true;
			}
			
			if(ChapterManager.Instance.ChapterNumber == chapterNum) {
				// Clamps the debug slice selector to the last slice.
				if(n >= vox.Length)
				n = vox.Length-1;

				CheckCamera();


				if (showDebug) {
					if(TestMode){
						ShowSlices();
					}else{
						ShowAroundCamera();
					}
				}

			}	
		}
	}

	int camx = 0;
	int camy = 0;
	int camz = 0;

	public Transform cam ;

	float alphaCol = 0;
	bool screenCleared = false;
	void CheckCamera () {

		camx =(int)Mathf.Round(  cam.position.x/voxelSize + px/voxelSize);
		// The depth index grows downward: a camera 1 unit below this transform with 0.25 voxels
		// gives camy 4.
		camy =-(int)Mathf.Round( cam.position.y/voxelSize  - transform.position.y/voxelSize );
		camz =(int)Mathf.Round(  cam.position.z/voxelSize + pz/voxelSize);


		bool ins = false;
		if(camy >= 0 && camy < vox.Length && camx >= 0 && camx < w &&  camz >= 0 && camz < h){
			ins = true;
		}

		if(ins && vox[camy][camx][camz]){

			int count = NeighbourCount();
			
			InsideVoxel = true;
			LocalInsideVoxel = true;
			screenCleared = false;

			// Alpha eases 20% per frame toward the filled fraction of the 27-cell neighbourhood,
			// so with all 27 filled and alpha at 0 the first frame gives 0.2.
			alphaCol += (((1f/27f)*count)-alphaCol)*0.2f;

				col.a = alphaCol;
			ScreenFadeManager.Instance.OverRideFade(col);
		}else{
			InsideVoxel = false;
			LocalInsideVoxel = false;
			// Outside, alpha shrinks by 0.8 each frame until it drops to 0.01. Then one clear
			// color is sent, and nothing more is sent until the camera enters again.
			if(!screenCleared){
				if(alphaCol > 0.01f){
					alphaCol *= 0.8f;
					col.a=alphaCol;
					ScreenFadeManager.Instance.OverRideFade(col);
				}else{
					screenCleared = true;
					ScreenFadeManager.Instance.OverRideFade(Color.clear);
				}
			}
		}

		GlobalInsideVoxel = InsideVoxel;

	}

	int NeighbourCount(){
		int count = 0;
		for(int i = camx - 1;i <= camx+1;i++ ){
			for(int j = camy - 1;j <= camy+1;j++ ){
				for(int k = camz - 1;k <= camz+1;k++ ){
					bool a = false;
					// Cells outside the grid count as filled, so at the volume's edge the screen
					// still darkens.
					if(i<0||j<0||k<0 || i>=w || k >=h || j >=vox.Length)
					{
						a = true;
					}
					if( a || vox[j][i][k]){
						count++;
					}
				}
			}
		}
		return count;
	}

	int ox = 0;
	int oy = 0;
	int oz = 0;
	void ShowAroundCamera () {
		
		int range = 10;

		Sphere.localPosition = new Vector3(camx,-camy,camz);

		bool check = false;
		if(ox != camx){ check = true; ox = camx;}
		if(oy != camy){ check = true; oy = camy;}
		if(oz != camz){ check = true; oz = camz;}

		
		// Rebuilds only when the camera cell changes, covering 20 cells per axis from range below
		// to range - 1 above.
		if(check)
		{
			int count = 0;
			for(int y = camy-range;y<camy+range;y++){
				if(y<0)continue;
				if(y>=vox.Length)continue;
				for (int x = camx-range; x<camx+range ; x++) {
					if(x<0)continue;
					if(x>=w)continue;
					for (int z = camz-range; z<camz+range ; z++) {
						if(z<0)continue;
						if(z>=h)continue;
						if(vox[y][x][z]){
						
							
							pos.x = x;
							pos.z = z;
							pos.y = -y;
							
							cubeT[count].localPosition = pos;	
							
							cubeR[count].enabled = true;
							
							count++;
						}
						if(count >= total-1) break;
					}
					if(count >= total-1) break;
				}
				if(count >= total-1) break;
			}

			// Hides the pool cubes that this pass did not place.
			for(;count<total;count++){
				cubeR[count].enabled = false;
			}
		}

	}

	void ShowSlices () {
		

		// Rebuilds only when n changes, showing filled voxels from slice n downward until the pool
		// fills.
		if(on != n){
			on = n;
			for(int i = 0;i<total;i++){
				cubeR[i].enabled = false;
			}
			
			int count = 0;
			for(int i = n;i<vox.Length;i++){
				
				
				
				for (int x = 0; x<w ; x++) {
					for (int z = 0; z<h ; z++) {
						if(vox[i][x][z]){
						
						
							pos.x = x;
							pos.z = z;
							pos.y = -i;
							

							cubeT[count].localPosition = pos;
							
							cubeR[count].enabled = true;

							count++;
						}
						if(count >= total-1) break;
					}
					if(count >= total-1) break;
				}
				if(count >= total-1) break;
			}
		}


		
	}
}
}
