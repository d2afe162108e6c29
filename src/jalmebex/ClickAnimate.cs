/*
 * Inherits all click, beam and gaze handling from InteractiveObject unchanged.
 */
using UnityEngine;

namespace jalmebex
{
    public class ClickAnimate : InteractiveObject
    {
    }
}
