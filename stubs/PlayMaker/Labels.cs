// Stand-in for the visual-scripting plug-in's utility namespace: labels naming an FSM in messages.
namespace HutongGames.Utility
{
	public static class Labels
	{
		/// <summary>"object name : FSM name".</summary>
		public static string GetFullFsmLabel(PlayMakerFSM fsm) { return fsm == null ? "None (FSM)" : fsm.gameObject.name + " : " + fsm.FsmName; }
	}
}
