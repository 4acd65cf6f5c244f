using UnityEngine;

public static class UIPanelExtensions {

	/// <summary>
	/// Shows the panel with a short fade-in: its alpha goes from 0 to 1 through a TweenAlpha.
	/// </summary>
	public static void ShowCongoStyle (this UIPanel panel) {
		TweenAlpha tween = panel.GetComponent<TweenAlpha>();
		tween.from = 0f;
		tween.to = 1f;
		tween.ResetToBeginning();
		tween.PlayForward();
	}
}
