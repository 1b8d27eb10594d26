/// <summary>
/// Ids of in-game texts. A tutorial id is the flags it is shown with.
/// </summary>
public class IngameText {

	public enum IDS {
		// Shown like the other in-game tutorials, over the panels revealed so far.
		TUT_SEPARATION_ERROR = Tutorial.FLAG_SHOW_AVAILABLE
	}
}
