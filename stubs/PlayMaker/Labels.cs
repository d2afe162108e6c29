// Stand-in for the visual-scripting plug-in's utility namespace, which the game only names in a using.
namespace HutongGames.Utility
{
	public static class Labels
	{
	}
}
