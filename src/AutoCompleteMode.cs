/// <summary>
/// Flag of a spline's curve end point, read by a walker as it reaches that point. None leaves the
/// walker as it is; AutoComplete lets it run on without a held click; CancelAutoComplete stops it.
/// </summary>
public enum AutoCompleteMode
{
	None,
	AutoComplete,
	CancelAutoComplete
}
