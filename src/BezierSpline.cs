using UnityEngine;

/// <summary>
/// A path of cubic Bezier curves joined end to end. Points are in local space: curve i uses points
/// 3i to 3i + 3, so the curves share their end points and there are 1 + 3n points for n curves.
/// Each curve end point (point 3i, numbered i) carries an auto-complete flag.
/// </summary>
public class BezierSpline : MonoBehaviour
{
	/// <summary>
	/// Samples per curve when measuring the length.
	/// </summary>
	private const int LengthSteps = 20;

	[SerializeField]
	private Vector3[] points;

	/// <summary>
	/// One flag per curve end point, indexed as GetPointIndex numbers them.
	/// </summary>
	[SerializeField]
	private AutoCompleteMode[] modes;

	/// <summary>
	/// Seconds a walker takes to reach full speed from the start, and to brake before the end.
	/// Zero means no easing.
	/// </summary>
	public float EaseIn = 0f;
	public float EaseOut = 0f;

	/// <summary>
	/// Distance per second that a fixed-speed walker covers, before its multiplier.
	/// </summary>
	public float Speed = 1f;

	private float _curveLength;
	private bool _measured = false;

	/// <summary>
	/// World length of the whole spline, as the sum of chords between sampled points.
	/// </summary>
	public float curveLength
	{
		get
		{
			if (!_measured)
			{
				MeasureLength();
			}
			return _curveLength;
		}
	}

	public int LastPointIndex
	{
		get
		{
			return points.Length - 1;
		}
	}

	private int CurveCount
	{
		get
		{
			return (points.Length - 1) / 3;
		}
	}

	void Awake()
	{
		MeasureLength();
	}

	/// <summary>
	/// t runs from 0 at the first point to 1 at the last, across all curves; values outside are
	/// clamped.
	/// </summary>
	public Vector3 GetPoint(float t)
	{
		int i = GetCurve(ref t);
		return transform.TransformPoint(Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t));
	}

	/// <summary>
	/// Unit world direction of travel at t.
	/// </summary>
	public Vector3 GetDirection(float t)
	{
		int i = GetCurve(ref t);
		Vector3 velocity = transform.TransformPoint(Bezier.GetFirstDerivative(points[i], points[i + 1], points[i + 2], points[i + 3], t)) - transform.position;
		return velocity.normalized;
	}

	/// <summary>
	/// Number of the last curve end point reached at t: 0 on the first curve, 1 on the second,
	/// and the curve count at the end.
	/// </summary>
	public int GetPointIndex(float t)
	{
		return (int)(Mathf.Clamp01(t) * CurveCount);
	}

	/// <summary>
	/// A point without a flag gives None.
	/// </summary>
	public AutoCompleteMode GetControlPointAutoComplete(int index)
	{
		if (modes == null || index < 0 || index >= modes.Length)
		{
			return AutoCompleteMode.None;
		}
		return modes[index];
	}

	/// <summary>
	/// Moves one control point, given in local space, and measures the length again.
	/// </summary>
	public void SetControlPoint(int index, Vector3 point)
	{
		if (_measured && points[index] == point)
		{
			return;
		}
		points[index] = point;
		MeasureLength();
	}

	/// <summary>
	/// Turns t across the spline into t on one curve and returns the index of that curve's first
	/// point.
	/// </summary>
	private int GetCurve(ref float t)
	{
		if (t >= 1f)
		{
			t = 1f;
			return points.Length - 4;
		}
		t = Mathf.Clamp01(t) * CurveCount;
		int curve = (int)t;
		t -= curve;
		return curve * 3;
	}

	private void MeasureLength()
	{
		// Without a whole curve the length stays unmeasured, so points given later are measured
		// on first use.
		_curveLength = 0f;
		_measured = points != null && points.Length >= 4;
		if (!_measured)
		{
			return;
		}
		int steps = LengthSteps * CurveCount;
		Vector3 previous = GetPoint(0f);
		for (int i = 1; i <= steps; i++)
		{
			Vector3 next = GetPoint((float)i / steps);
			_curveLength += Vector3.Distance(previous, next);
			previous = next;
		}
	}
}
