/*
 * Builds a voxel volume of solid geometry by casting vertical rays over a grid that spans the
 * boundary's footprint, then hands the volume to the Voxel object. For each cell, chained downward
 * rays record every surface from the top and chained upward rays record every surface from below.
 * These are paired into filled spans across depth slices between minDistance and maxDistance. A
 * height map of each cell's first hit is painted into a texture on this object's material. All of
 * this runs once in Start.
 */
using UnityEngine;
using System.Collections.Generic;

namespace jalmebex.earth
{
public class RayCaster : MonoBehaviour {
	
	Vector3 origin = new Vector3(0,0,0);
	float voxelSize = 0.25f;
	public Transform boundary;

	int w = 512;
	int h = 512;
	float r;
	public Texture2D tex;
	
	Color col = Color.black;
	float minDistance = 10000;
	float maxDistance;

	
	// Use this for initialization
	Voxel _voxel;
	List<float>[][] distances;
	List<float>[][] botdistances;
	void Start () {

		_voxel = GameObject.Find("Voxel").GetComponent<Voxel>();

		if(boundary != null){
			// The grid size is the boundary extent divided by the voxel size, rounded up, so a 10
			// x 5 boundary with 0.25 voxels gives 40 x 20 cells.
			w = (int)Mathf.Ceil(boundary.localScale.x/voxelSize);
			h = (int)Mathf.Ceil(boundary.localScale.z/voxelSize);
		}

		tex = new Texture2D(w,h);
		GetComponent<Renderer>().material.mainTexture = tex;
		r = voxelSize;
		_voxel.transform.localPosition = new Vector3(-64,0,-30);
		if(boundary != null){
			_voxel.transform.localPosition = boundary.position - boundary.localScale*0.5f + new Vector3(0,boundary.localScale.y,0);
		}
		_voxel.transform.localScale = new Vector3(r,r,r);

		distances = new List<float>[w][];
		botdistances = new List<float>[w][];
		RaycastHit hit;
		Color[] p = tex.GetPixels();
		for(int i = 0;i< p.Length;i++){
			p[i] = Color.black;
		}
		tex.SetPixels(p);
		tex.Apply();
		Vector3 addpos = new Vector3(0,200,0);
		Vector3 startPos = Vector3.zero;
		if(boundary != null){
			startPos = boundary.position - boundary.localScale*0.5f;
			startPos.y += boundary.localScale.y;
			addpos.y = boundary.localScale.y+0.1f;
		}
	

		for(int x = 0;x<w;x++){
			distances[x] = new List<float>[h];
			botdistances[x] = new List<float>[h];
			for(int y = 0;y <h;y++){
				distances[x][y] = new List<float>();
				botdistances[x][y] = new List<float>();
				origin.x = x*r-64;
				origin.z = y*r-30;
				origin.y = 0;
				if(boundary != null){
					origin.x = startPos.x + x*r;
					origin.y = startPos.y + 0.1f;
					origin.z = startPos.z + y*r;
				}


				// Heights are stored negated, so deeper hits give larger values. Each next ray
				// starts 0.01 below the last hit to find the next surface down, with at most 99
				// hits per column.
				bool ray = Physics.Raycast(origin,Vector3.down, out hit, 100);
				if(ray){
					int count = 1;
					while(ray && count < 100){
										count++;
										
										if(-hit.point.y < minDistance){
											minDistance = -hit.point.y;
										}
										if(-hit.point.y > maxDistance ){
											maxDistance = -hit.point.y;
										}
										
										distances[x][y].Add(-hit.point.y);

										origin.y = hit.point.y - 0.01f;
										ray = Physics.Raycast(origin,Vector3.down, out hit, 100);
										
					}
				}

				// Upward rays start addpos below the current origin and step 0.01 past each hit,
				// collecting underside surfaces from the bottom up.
				ray = Physics.Raycast(origin - addpos,Vector3.up, out hit, 500);
				if(ray){
					int count = 1;	
					while(ray && count < 100){
						count++;						
						botdistances[x][y].Add(-hit.point.y);
						origin.y = hit.point.y + 0.01f;
						ray = Physics.Raycast(origin,Vector3.up, out hit, 500);
					}
				}
				
			}
		}

		float totalDist = maxDistance - minDistance;
		VoxelData data = new VoxelData();
		// rez is the slice count: the depth span divided by the voxel size, truncated, so a 5-unit
		// span with 0.25 voxels gives 20 slices.
		float rez = totalDist/r;
		data.slices = new VoxelSlice[(int)rez];
		data.w = w;
		data.h = h;
		data.d = (int)rez;
		data.size = voxelSize;
		data.scale = _voxel.transform.localScale;
		data.position = _voxel.transform.localPosition;

		for(int i = 0;i<(int)rez;i++){
			data.slices[i] = new VoxelSlice();
			data.slices[i].slice = new VoxelRow[w];
			for(int j =0; j< w;j++){
				data.slices[i].slice[j] = new VoxelRow();
				data.slices[i].slice[j].row = new bool[h];
			}
		}
		for (int x = 0; x < w; x++) {
			int count = 0;
			for (int y = 0; y < h; y++) {
				count = 0;
				while(count < distances[x][y].Count){
					int start = (int)(rez/totalDist*(distances[x][y][count] - minDistance));
					int end;

					// Pairs the count-th top surface with the count-th underside counted back from
					// the deepest. When no underside matches, the span runs to the last slice.
					int start2= botdistances[x][y].Count - (count+1);
					if(start2<0){
						end = (int)rez-1;
					}else{
						end =  (int)(rez/totalDist*(botdistances[x][y][start2] - minDistance));
					}

					if(start <0 || start >=(int)rez){
						count++;
						continue;
					}
					// Only the first, highest hit colors the height map, with red running from 0
					// to 1 across the depth range.
					if(count == 0){
						col.r = (1f/totalDist)*(distances[x][y][count] - minDistance);
						tex.SetPixel(x,y,col);
					}

					for(int i = start;i<=end;i++){

						if(i >= (int)rez){
							break;
						}
						data.slices[i].slice[x].row[y] = true;

					}



					count++;
				}
			}
		}
		
		tex.Apply();
		_voxel.Init(data, w,h,r);
	}

}
}
