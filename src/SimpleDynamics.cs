/*
 * Simulates a chain of transforms as a hanging rope. Unpinned points fall under gravity scaled by
 * mass. Repeated tension passes then pull each point toward any neighbour that has drifted past
 * Length times its starting gap, with nudges from trigger contacts. Start records the rest gaps
 * and gives each point a trigger BoxCollider and a SimpleDynamicsPoint, which report contacts
 * through CollidePoint and EndCollidePoint. After solving, each point is aimed at a neighbour and
 * stretched along z.
 */
using UnityEngine;
using System.Collections.Generic;

public class SimpleDynamics : MonoBehaviour
{
	public Transform[] Points;
	public float[] Mass;

	public float Damp = 1;
	public int Iterations = 10;
	public float Step = 0.1f;
	public float Length = 1;
	public float Thickness = 1;

	public float GlobalScale = 1;

	public List<int> Pins = new List<int>();

	Vector3[] _velocitys;
	float[] _initialDistances;
	Collider[] _cols;

	public float CollisionDamp = 1;
	public int CollisionIterations = 10;
	
	void Start()
	{
		_velocitys = new Vector3[Points.Length];
		_initialDistances = new float[Points.Length];
		_cols = new Collider[Points.Length];
		for (int i = 0; i < Points.Length; i++)
		{
			
			float distance = 1;
			// Each entry holds the gap to the next point; the last entry reuses the gap to the
			// previous point, so the chain needs at least two points.
			if (i < Points.Length - 1)
			{
				distance = Vector3.Distance(Points[i+1].position, Points[i].position);
				_initialDistances[i] = distance;
			}
			else
			{
				distance = Vector3.Distance(Points[i-1].position, Points[i].position);
				_initialDistances[i] = distance;
			}
			
			BoxCollider col = Points[i].gameObject.AddComponent<BoxCollider>();
			SimpleDynamicsPoint point = Points[i].gameObject.AddComponent<SimpleDynamicsPoint>();
			point.SimpleDynamicScript = this;
			point.index = i;
			col.isTrigger = true;
		}
	}
	
	void Update()
	{
		for (int i = 0; i < _velocitys.Length; i++)
		{
			// Pins lists indices that gravity and tension never move.
			if (!Pins.Contains(i))
			{
				Vector3 acceleration = ResolveForces(i);
				Vector3 velocity = CalculateNewVelocity(i, acceleration);
				_velocitys[i] = velocity;
				// Velocity is added as a displacement per frame; only the acceleration is scaled
				// by deltaTime.
				Points[i].position = CalculateNewPosition(i, velocity);
			}
		}
		
		// More iterations pull the chain tighter each frame at extra cost.
		for (int i = 0; i < Iterations; i++)
		{
			ResolveTensions();
		}

		AimPoints();
	}
	
	Vector3 ResolveForces(int index)
	{
		
		// Gravity is divided by mass, so Mass 2 gives -4.9 times GlobalScale; Mass needs a
		// non-zero entry for every point.
		return new Vector3(0, (-9.8f)/ Mass[index], 0) * GlobalScale;
		
	}
	
	Vector3 CalculateNewVelocity(int index, Vector3 acceleration)
	{
		return _velocitys[index] + acceleration * Time.deltaTime;
	}
	
	Vector3 CalculateNewPosition(int index, Vector3 velocity)
	{
		return Points[index].position + velocity;
	}
	
	void ResolveTensions()
	{
		for (int i = 0; i < Points.Length; i++)
		{
			if (!Pins.Contains(i))
			{
				Vector3 prevPos = Points[i].position;
				// With Step 0.1, a point moves a tenth of the way toward an over-stretched
				// neighbour, checking the previous neighbour first and then the next.
				if (i > 0 && Vector3.Distance(Points[i - 1].position, Points[i].position) > Length * _initialDistances[i - 1])
				{
					Points[i].position = (Points[i].position * (1 - Step)) + (Points[i - 1].position * Step);
				}
				if (i < Points.Length - 1 && Vector3.Distance(Points[i+1].position, Points[i].position) > Length * _initialDistances[i])
				{
					Points[i].position = (Points[i].position * (1 - Step)) + (Points[i + 1].position * Step); 
				}
				
				if (_cols[i] != null)
				{
					ResolveCollisions(i, _cols[i]);
				}
				
				
				// Tension and collision moves feed back into velocity: a 0.2-unit move with Damp 2
				// adds 0.1.
				_velocitys[i] += (Points[i].position - prevPos) / Damp;
			}
		}
	}
	
	void AimPoints()
	{
		for (int i = 0; i < Points.Length; i++)
		{
			
			if (i < Points.Length - 1)
			{
				Points[i].LookAt(Points[i+1]);
				// The z scale is the current gap over the rest gap, so a segment stretched from 1
				// to 1.5 gets z 1.5.
				float localScaleZ = Vector3.Distance(Points[i+1].position, Points[i].position) / _initialDistances[i];
				Points[i].localScale = new Vector3(Thickness, Thickness, localScaleZ);
			}
			else
			{
				Points[i].LookAt(Points[i-1]);
				float localScaleZ = Vector3.Distance(Points[i-1].position, Points[i].position) / _initialDistances[i];
				Points[i].localScale = new Vector3(Thickness,Thickness, localScaleZ);
			}
		}
	}

	/// <summary>
	/// Only one collider per point is stored, the latest to enter, and any exit clears it.
	/// </summary>
	public void EndCollidePoint(int index, Collider col)
	{
		_cols[index] = null;

	}
	
	public void CollidePoint(int index, Collider col)
	{
		_cols[index] = col;
	}
	
	/// <summary>
	/// Pulls the point Step of the way toward where a ray aimed at the collider's centre lands on it;
	/// a point inside the collider, which the ray misses, stays.
	/// </summary>
	void ResolveCollisions(int i, Collider col)
	{
		Vector3 dir = (col.transform.position - Points[i].position).normalized;
		Ray ray = new Ray(Points[i].position, dir);
		RaycastHit hit = new RaycastHit();
		if (col.Raycast(ray, out hit, 10000f))
		{
			Points[i].position = (Points[i].position * (1 - Step)) + (hit.point * Step); 
		}
		
	}
}
