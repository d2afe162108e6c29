/*
 * Simulates a rope of Transforms with Verlet integration. Start gathers the points, using the
 * children if none are assigned. It records rest spacings and gives each point a VerletSolverPoint
 * that reports trigger contacts through CollidePoint and EndCollidePoint. Each LateUpdate relaxes
 * the spacing constraints, integrates gravity with damping and nudges touching points toward
 * collider surfaces. It then draws a smoothed LineRenderer curve or aims and stretches the points.
 */
using UnityEngine;
using System.Collections.Generic;

public class VerletSolver : MonoBehaviour {

	public Transform[] Points;
	VerletSolverPoint[] _pointSolvers;
	public float[] Mass;
	Vector3[] _accelerations;
	/// <summary>
	/// The gap between current and previous position is the implicit velocity.
	/// </summary>
	Vector3[] _prevPos;
	/// <summary>
	/// Rest spacing to the next point, or for the last point to the one before; points at x=0,1,3
	/// give 1, 2, 2.
	/// </summary>
	float[] _initialDistances;
	/// <summary>
	/// Collider touching each point; the point helpers' trigger callbacks set and clear it.
	/// </summary>
	Collider[] _cols;
	public bool Collide;
	public Material Mat;
	public bool DrawLine = true;
	
	LineRenderer lineRenderer;
	public List<int> InitialPins = new List<int>();
	public float Damp = 0.02f;
	public int Iterations = 10;
	public float Length = 1f;
	public float Width = 1f;
	public float GlobalScale = 1f;
	
	public Vector3 Gravity = new Vector3(0f, -.98f, 0f);
	
	public float CollisionDamp = 0.1f;

	public int numberOfPoints=20;
	
	// Use this for initialization
	void Start () {
		if(Mat==null){
			Mat = new Material(Shader.Find("Particles/Additive"));
		}
		
		// When Points is assigned, Mass needs at least as many entries, because AddForce indexes
		// it per point.
		if(Points.Length==0){
			
			Points = new Transform[transform.childCount];
			Mass = new float[transform.childCount];
			for(int i=0; i<transform.childCount; i++){
				Points[i] = transform.GetChild(i);
				Mass[i] = 1f;
			}
		}

		// The second and second-to-last points become children of the ends so they follow them;
		// this needs at least two points.
		Points[1].parent = Points[0].transform;
		Points[Points.Length-2].parent = Points[Points.Length-1].transform;
		
		_accelerations = new Vector3[Points.Length];
		_initialDistances = new float[Points.Length];
		_prevPos = new Vector3[Points.Length];
		_pointSolvers = new VerletSolverPoint[Points.Length];
		_cols = new Collider[Points.Length];
		
		for(int i=0; i<Points.Length; i++){
			
			float dist = 1f;
			
			if(i<Points.Length-1){
				dist = Vector3.Distance(Points[i+1].position, Points[i].position);
				_initialDistances[i] = dist;
			}else{
				dist = Vector3.Distance(Points[i-1].position, Points[i].position);
				_initialDistances[i] = dist;
			}
			
			_prevPos[i] = Points[i].position;

			_pointSolvers[i] = Points[i].gameObject.AddComponent<VerletSolverPoint>();
			_pointSolvers[i].verlet = this;
			_pointSolvers[i].index = i;
			if(InitialPins.Contains(i)){
				_pointSolvers[i].Pin = true;
			}
		}
		
		if(DrawLine){
			InitialiseLineRenderer();
		}
	}
	
	void LateUpdate () {
		for(int i=0; i<Iterations; i++){
			ResolveTensions();
		}
		
		for(int i=0; i<_accelerations.Length; i++){
			AddForce(Gravity * GlobalScale, i);
			
			if(_pointSolvers[i].Pin==false){
				Vector3 temp = Points[i].position;
				// new = current + (current - previous) * (1 - Damp) + acceleration * deltaTime;
				// with Damp 0.02, a point that moved 1 unit carries 0.98.
				Points[i].position = Points[i].position + (Points[i].position - _prevPos[i])*(1-Damp) + _accelerations[i]*Time.deltaTime;
				_prevPos[i] = temp;
				
				_accelerations[i] = Vector3.zero;
			}
		}
		
		if(Collide) ResolveCollisions();
		
		if(DrawLine){
			UpdateLineRenderer();
		}else{
			AimPoints();
		}
	}

	void AddForce(Vector3 force, int index){
		_accelerations[index] += force/Mass[index];
	}
	
	Vector3 CalculateNewPosition(int index, Vector3 velocity){
		return Points[index].position + velocity;
	}


	void ResolveTensions(){
		for(int i=1; i<Points.Length; i++){

			Vector3 p1 = Points[i-1].position;
			Vector3 p2 = Points[i].position;
			
			Vector3 delta = p1 - p2;
			
			float deltaLength = delta.magnitude;
		
			if(deltaLength>0){
				// Uses the spacing stored at index i-1 for the pair (i-1, i); Length scales the rest
				// spacing for the whole rope.
				Vector3 tempForce = delta * (1 - (Length * _initialDistances[i-1]) / deltaLength);

				// Each end takes half the correction: rest 1 and distance 2 give force = 0.25 *
				// delta, and moving both ends restores distance 1.
				Vector3 force = tempForce * 0.5f;

				if(!_pointSolvers[i-1].Pin){
					Points[i-1].position -= force;
				}
				if(!_pointSolvers[i].Pin){
					Points[i].position += force;
				}
			}
		}
	}
	
	void ResolveCollisions(){
		// Starts at 1, so the first point is never pushed out of colliders.
		for(int i=1; i<Points.Length; i++){
			if(_cols[i]!=null){
				ResolveCollision(i, _cols[i]);
			}
		}
	}
	
	void AimPoints(){
		for(int i=0; i<Points.Length; i++){
			if(i<Points.Length-1){
				Points[i].LookAt(Points[i+1]);

				// Current over rest spacing, so a segment stretched from 1 to 1.5 gets z-scale
				// 1.5.
				float scale = Vector3.Distance(Points[i+1].position, Points[i].position) / _initialDistances[i] ;
				Points[i].localScale = new Vector3(Width, Width, scale);
				
			}else{
				Points[i].LookAt(Points[i-1]);
				
				float scale = Vector3.Distance(Points[i-1].position, Points[i].position) / _initialDistances[i] ;
				Points[i].localScale = new Vector3(Width, Width, scale);
			}
		}
	}

	/// <summary>
	/// Each point has one slot, so the latest enter or exit wins, whichever collider it was.
	/// </summary>
	public void EndCollidePoint(int index, Collider col){
		_cols[index] = null;
	}
	
	public void CollidePoint(int index, Collider col){
		_cols[index] = col;
	}
	
	void ResolveCollision(int i, Collider col){
		//From the centre of the collision object, cast a ray at the point
		
		Vector3 rayDirection = Points[i].position - col.transform.position;
		// The ray starts 1000 units out along the centre-to-point direction and points inward, so
		// it hits the surface on the point's side.
		rayDirection = rayDirection.normalized * 1000f;
		
		Ray newRay = new Ray(Points[i].position + rayDirection, rayDirection * (-1f));
		RaycastHit rayHit = new RaycastHit();
		
		if(col.Raycast(newRay, out rayHit, 10000f)){
			// With CollisionDamp 0.1, the point moves 10% of the way to the surface each frame.
			Points[i].position = Points[i].position * (1f - CollisionDamp) + rayHit.point * CollisionDamp;
		}
	}
	
	void InitialiseLineRenderer(){
		lineRenderer = GetComponent<LineRenderer>();
		
		if(null == lineRenderer){
			gameObject.AddComponent<LineRenderer>();
			
		}
		
		lineRenderer =  GetComponent<LineRenderer>();;
		
		lineRenderer.useWorldSpace = true;
		lineRenderer.material = Mat;
	}
	
	void UpdateLineRenderer(){
		lineRenderer.SetWidth(Width, Width);
		
		// The last segment divides by numberOfPoints - 1, which needs at least two samples.
		if ( numberOfPoints < 2 )
			numberOfPoints = 2;
	
        // One quadratic Bezier per interior point; 5 points with 20 samples gives 60 vertices.
        lineRenderer.SetVertexCount(numberOfPoints*(Points.Length - 2));
    
    	for ( int p=0; p < (Points.Length - 2) ; ++p)
    	{
    		if(Points[p]==null || Points[p+1]==null || Points[p+2]==null){
    			return;
    		}

    		// Segments run from midpoint to midpoint with the interior point as control, so
    		// neighbours join smoothly.
    		Vector3 end1 = 0.5f * (Points[p].position + Points[p + 1].position);
    		Vector3 mid = Points[p + 1].position;
    		Vector3 end2 = 0.5f * (Points[p + 1].position + Points[p + 2].position);

    		Vector3 temppos;
    		float t;
			float it=1f/numberOfPoints;
			
			
			// Only the final segment reaches t=1, because each other segment's end is the next
			// segment's start.
			if(p==Points.Length-3){
				it=1f/(numberOfPoints-1f);
			}
			
            for ( int i=0; i < numberOfPoints; ++i)
            {
            	t = i*it;
                temppos = (1.0f - t) * (1.0f - t) * end1 + 2.0f * (1.0f - t) * t * mid + t * t * end2;
                lineRenderer.SetPosition(i+p*numberOfPoints, temppos);
            }
        }
    }
	
	
  
}

/// <summary>
/// Added to each point by the solver. It forwards trigger contacts with its index and holds the Pin
/// flag used during integration.
/// </summary>
public class VerletSolverPoint : MonoBehaviour{
	public VerletSolver verlet;
	public int index;
	public bool Pin;
	void Start () {
		
	}
	
	void OnTriggerEnter(Collider other){
		verlet.CollidePoint(index, other);
	}
	
	void OnTriggerExit(Collider other){
		verlet.EndCollidePoint(index, other);
	}
}
