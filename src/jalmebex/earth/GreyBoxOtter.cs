using UnityEngine;

namespace jalmebex.earth
{
    /// <summary>
    /// Grey box otter.
    /// </summary>
    public class GreyBoxOtter : AIOtter
    {
    }
}
