using UnityEngine;

/// <summary>
/// Creaturel link. A way to quickly test between story pieces
/// </summary>
public class CreaturelLink : MonoBehaviour
{
    /// <summary>
    /// Creature
    /// </summary>
    public jalmebex.earth.GreyBoxOtter creature;

}
