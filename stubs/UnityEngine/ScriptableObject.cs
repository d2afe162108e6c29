// Stand-in for Unity's ScriptableObject: a data object that is not in a scene.
namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}
}
