/// <summary>
/// Which part of its speed ramp a spline walker is in.
/// </summary>
public enum AccelerationMode
{
	None,
	EaseIn,
	EaseOut
}
