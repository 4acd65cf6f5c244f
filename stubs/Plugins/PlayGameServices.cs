// Stand-in for the sign-in, achievements and leaderboards plug-in (PlayGameServices): nobody is signed in;
// authenticate fails and says so, and the other calls are logged, not sent.
using UnityEngine;

public static class PlayGameServices {
	public static bool isSignedIn () { return false; }
	public static void authenticate () { Debug.Log("PlayGameServices: sign-in failed: no sign-in service on this host"); }
	public static void showLeaderboards () { Debug.Log("PlayGameServices: leaderboards need a signed-in player"); }
	public static void showAchievements () { Debug.Log("PlayGameServices: achievements need a signed-in player"); }
	public static void unlockAchievement (string achievementId, bool showsCompletionNotification) {
		Debug.Log("PlayGameServices: achievement " + achievementId + " (not sent)");
	}
	public static void submitScore (string leaderboardId, long score) {
		Debug.Log("PlayGameServices: score " + score + " for " + leaderboardId + " (not sent)");
	}
}
