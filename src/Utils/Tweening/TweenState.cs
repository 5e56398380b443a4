namespace Blocks.Utils.Tweening
{
	/// <summary>
	/// Current state of the tween
	/// </summary>
	public enum TweenState
	{
		/// <summary>
		/// BACK and PAUSED_BACK cover the return leg of a tween that plays back.
		/// </summary>
		PRE_START,
		DELAY,
		TWEENING,
		TWEENING_BACK,
		PAUSED,
		PAUSED_BACK,
		PAUSED_DELAY,
		ENDED
	}
}
