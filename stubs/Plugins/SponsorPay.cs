// Stand-in for the rewarded-video plug-in (SponsorPay): every offer request answers "no offers", on the
// next frame, through the plug-in's object.
using System;
using UnityEngine;

namespace SponsorPay {
	public class SponsorPayPlugin {
		public event Action<bool> OnBrandEngageRequestResponseReceived;
		public event Action<string> OnBrandEngageRequestErrorReceived;
		public event Action<string> OnBrandEngageResultReceived;
		internal bool requested;

		public void RequestBrandEngageOffers (string currencyName, bool queryVCS) {
			Debug.Log("SponsorPay: offer request");
			requested = true;
		}
		public void StartBrandEngage () {
			if (OnBrandEngageRequestErrorReceived != null) OnBrandEngageRequestErrorReceived("no offer to start");
		}
		internal void Answer () {
			if (!requested) return;
			requested = false;
			if (OnBrandEngageRequestResponseReceived != null) OnBrandEngageRequestResponseReceived(false);
		}
	}
}

/// <summary>The plug-in's object: kept across levels, it answers the requests.</summary>
public class SponsorPayPluginMonoBehaviour : MonoBehaviour {
	public static SponsorPay.SponsorPayPlugin PluginInstance;

	static SponsorPayPluginMonoBehaviour instanceObject;

	void Awake () {
		if (instanceObject) { Destroy(gameObject); return; }
		instanceObject = this;
		DontDestroyOnLoad(gameObject);
		PluginInstance = new SponsorPay.SponsorPayPlugin();
	}

	void Update () { PluginInstance.Answer(); }
}
