/*
 * Adds nothing to MovementControl; urchins use the base movement unchanged.
 */
using UnityEngine;

namespace jalmebex.earth
{
	public class UrchinMovementControl : MovementControl
	{
	}


}
