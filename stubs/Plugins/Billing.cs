// Stand-in for the in-app billing store: reachable, but it answers unpaid: every purchase fails with a
// message and prices are unknown. Only a test's own call (AcceptPurchasesInTest) makes it accept one.
// Answers arrive on a later frame through the store's own object, as the billing service's callbacks do.
using System;
using System.Collections.Generic;
using UnityEngine;

public class BillingStore : MonoBehaviour {
	static bool acceptInTest;
	static BillingStore runner;
	static readonly Queue<Action> answers = new Queue<Action>();

	/// <summary>For a test's own use only: makes the store accept purchases.</summary>
	public static void AcceptPurchasesInTest (bool accept) { acceptInTest = accept; }

	public static bool IsReachable () { return true; }

	/// <summary>Unknown: the store gives no prices.</summary>
	public static string GetPrice (string productId) { return null; }

	/// <summary>Answers through <paramref name="done"/> on the next frame: bought, or the store's error message.</summary>
	public static void Purchase (string productId, Action<bool, string> done) {
		bool accept = acceptInTest;
		answers.Enqueue(() => {
			if (accept) {
				Debug.Log("Billing: " + productId + " bought");
				done(true, null);
			} else {
				Debug.Log("Billing: purchase of " + productId + " refused: payment not completed");
				done(false, "Purchase failed: payment not completed");
			}
		});
		if (!runner) {
			GameObject g = new GameObject("BillingStore");
			DontDestroyOnLoad(g);
			runner = g.AddComponent<BillingStore>();
		}
	}

	void Update () {
		while (answers.Count > 0) answers.Dequeue()();
	}
}
