// Stand-in for the analytics plug-in (FlurryAndroid): writes each event and its parameters to the log.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum FlurryAdPlacement { AT_APP_STARTUP, BEFORE_MAIN_MENU }

public static class FlurryAndroid {
	public static void logEvent (string eventName) { Debug.Log("Analytics: " + eventName); }
	public static void logEvent (string eventName, Dictionary<string, string> parameters) {
		Debug.Log("Analytics: " + eventName + " {" + string.Join(", ", parameters.Select(kv => kv.Key + "=" + kv.Value)) + "}");
	}
	public static void onEndSession () { Debug.Log("Analytics: session ended"); }
	public static void displayAd (string adSpace, FlurryAdPlacement placement, long timeout) {
		Debug.Log("Analytics: no ad for " + adSpace);
	}
}
