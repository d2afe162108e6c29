/*
 * Creates NumberLines child LineRenderers at Start, each with a random colour and a random
 * direction offset, and aims them from this transform as light shafts. UpdateLightShafts casts
 * each shaft up to 100 units. It lays ten evenly spaced points toward the nearest hit, or along
 * the open direction if nothing is hit, and sets the end width from the point spacing. It runs at
 * Start and then every frame only while Live is set.
 */
using UnityEngine;

public class LightRaysRaycast : MonoBehaviour
{
	public float Spread = 1;
	public float StartWidth = 1;
	public float ReduceFactor = 1;
	public float EndWidth = 1;
	
	public int NumberLines = 0;
	public LineRenderer[] _lines;
	public Vector3[] _offsets;

	public Material LightMat;
	
	public bool Live = false;
	
	
	void Start()
	{
		_lines = new LineRenderer[NumberLines];
		_offsets = new Vector3[NumberLines];
		for (int i = 0; i < NumberLines; i++)
		{
			var obj = new GameObject();
			obj.transform.parent = transform;
			LineRenderer line = obj.AddComponent<LineRenderer>();
			_lines[i] = line;
			_lines[i].GetComponent<Renderer>().material = LightMat;
			_lines[i].startWidth = StartWidth;
			_lines[i].endWidth = ReduceFactor;
			_lines[i].positionCount = 10;
			// Each channel is drawn from -1 to 1, so a channel can be negative.
			Color c = new Color(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
			_lines[i].startColor = c;
			_lines[i].endColor = c;
			_offsets[i] = new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
		}
		
		UpdateLightShafts();
	}
	
	void Update()
	{
		if (Live)
		{
			UpdateLightShafts();
		}
	}
	
	void UpdateLightShafts()
	{
		for (int l = 0; l < NumberLines; l++)
		{
			
			float endWidth = ReduceFactor;
			_lines[l].SetPosition(0, transform.position);
			Ray ray = new Ray(transform.position, transform.forward + (Spread * _offsets[l]));
			// Rays reach at most 100 units, and the nearest hit, hits[0] once sorted, sets the end point.
			RaycastHit[] hits = Physics.RaycastAll(ray, 100);
			System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
			if (hits.Length > 0)
			{
				// Points sit at i/10 for i from 0 to 9, so the last point lies 0.9 of the way to
				// the hit.
				for (int i=0; i < 10; i++)
				{
					_lines[l].SetPosition(i, Vector3.Lerp(transform.position, hits[0].point, ((float)i)/ 10));
				}
				// The width comes from one segment, a tenth of the ray: a hit 20 units away gives
				// a segment of 2 and, with ReduceFactor 1, an end width of 2.
				endWidth = (Vector3.Distance(_lines[l].GetPosition(0), _lines[l].GetPosition(1))/ ReduceFactor);
			}
			else
			{
				for (int i=0; i < 10; i++)
				{
					_lines[l].SetPosition(i, Vector3.Lerp(transform.position, transform.position + (transform.forward * 100) + (Spread * _offsets[l] * 100), ((float)i)/ 10));
				}
				// Dividing by ReduceFactor/EndWidth is the same as multiplying the segment length
				// by EndWidth/ReduceFactor.
				endWidth = (Vector3.Distance(_lines[l].GetPosition(0), _lines[l].GetPosition(1)) / (ReduceFactor / EndWidth));
			}
			_lines[l].startWidth = StartWidth;
			_lines[l].endWidth = endWidth;
		}
	}
}
