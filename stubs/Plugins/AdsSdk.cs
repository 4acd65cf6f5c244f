// Stand-in for the ads SDK: the bridge base class that the game's AdsSdkBridgeAndroid extends, the
// sample object that drives it, and the Java-side class com.moneytapp.sdk.android.unity.AdsUnity, which
// keeps the listeners it is given and answers every load or show with the matching "no ad" listener.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum AdsBannerSize { Size320x50, Size468x60, Size728x90 }

public abstract class AdsSdkBridge {
	public Action Fullscreen_OnBannerLoaded = delegate { };
	public Action Fullscreen_OnBannerLoadError = delegate { };
	public Action Fullscreen_OnBannerNoAd = delegate { };
	public Action Fullscreen_OnBannerClick = delegate { };
	public Action Fullscreen_OnBannerClose = delegate { };
	public Action Top_OnBannerLoaded = delegate { };
	public Action Top_OnBannerLoadError = delegate { };
	public Action Top_OnBannerNoAd = delegate { };
	public Action Top_OnBannerClick = delegate { };
	public Action Bottom_OnBannerLoaded = delegate { };
	public Action Bottom_OnBannerLoadError = delegate { };
	public Action Bottom_OnBannerNoAd = delegate { };
	public Action Bottom_OnBannerClick = delegate { };

	readonly Queue<Action> mainThread = new Queue<Action>();

	/// <summary>Queues a listener call for the main thread; AdsSdkSample runs the queue each frame.</summary>
	protected void RunOnMainThread (Action action) { lock (mainThread) mainThread.Enqueue(action); }
	internal void RunQueued () {
		while (true) {
			Action a;
			lock (mainThread) { if (mainThread.Count == 0) return; a = mainThread.Dequeue(); }
			a();
		}
	}

	public virtual void OnDestroy () { }
	public abstract void Init (string server, bool debug);
	public abstract void LoadFullscreen (string placeId);
	public abstract void ShowFullscreen ();
	public abstract bool FullscreenIsReady ();
	public abstract void ShowTopBanner (string placeId, float widthFactor, bool update);
	public abstract void ShowTopBannerWithSize (string placeId, AdsBannerSize bannerSize, bool update);
	public abstract void HideTopBanner ();
	public abstract void ShowBottomBanner (string placeId, float widthFactor, bool update);
	public abstract void ShowBottomBannerWithSize (string placeId, AdsBannerSize bannerSize, bool update);
	public abstract void HideBottomBanner ();
	public virtual void OnApplicationFocus (bool focus) { }
	public virtual void OnApplicationPause (bool pause) { }
	public virtual void OnApplicationQuit () { }
}

/// <summary>Creates the game's AdsSdkBridgeAndroid, initialises it, runs its main-thread queue and forwards the static calls.</summary>
public class AdsSdkSample : MonoBehaviour {
	public static bool installed;
	public static AdsSdkSample adsSdk;
	public AdsSdkBridge sdk;

	void Awake () {
		if (adsSdk) { Destroy(gameObject); return; }
		adsSdk = this;
		DontDestroyOnLoad(gameObject);
		AndroidJavaObject.RegisterJavaClass("com.moneytapp.sdk.android.unity.AdsUnity", args => new AdsUnityJava());
		sdk = (AdsSdkBridge)Activator.CreateInstance(Type.GetType("AdsSdkBridgeAndroid, Assembly-CSharp", true));
		sdk.Init("ads.server", false);
		sdk.Top_OnBannerNoAd += () => Debug.Log("Ads: no ad for the top banner");
		sdk.Bottom_OnBannerNoAd += () => Debug.Log("Ads: no ad for the bottom banner");
		sdk.Fullscreen_OnBannerNoAd += () => Debug.Log("Ads: no fullscreen ad");
		installed = true;
	}

	void Update () { if (adsSdk == this) sdk.RunQueued(); }
	void OnApplicationFocus (bool focus) { sdk.OnApplicationFocus(focus); }
	void OnApplicationQuit () { sdk.OnApplicationQuit(); }
	void OnDestroy () {
		if (adsSdk != this) return;
		sdk.OnDestroy();
		installed = false;
	}

	public static void LoadFullScreen () { adsSdk.sdk.LoadFullscreen("fullscreen"); }
	public static void ShowFullscreen () { adsSdk.sdk.ShowFullscreen(); }
	public static void ShowBottomBanner (AdsBannerSize size) { adsSdk.sdk.ShowBottomBannerWithSize("bottom", size, false); }
	public static void HideAds () {
		adsSdk.sdk.HideTopBanner();
		adsSdk.sdk.HideBottomBanner();
	}

	/// <summary>The Java side: no ad server is here, so every load or show answers "no ad".</summary>
	class AdsUnityJava : IJavaObject {
		readonly Dictionary<string, AndroidJavaRunnable> listeners = new Dictionary<string, AndroidJavaRunnable>();
		void Fire (string listener) {
			AndroidJavaRunnable r;
			if (listeners.TryGetValue(listener, out r)) r();
		}
		public object Call (string method, object[] args) {
			if (method.StartsWith("set") && args.Length == 1) { listeners[method] = (AndroidJavaRunnable)args[0]; return null; }
			Debug.Log("Ads: " + method + (args.Length > 0 ? " " + string.Join(" ", args) : string.Empty));
			switch (method) {
				case "loadFullscreenBanner":
				case "showFullscreenBanner": Fire("setFullscreenBannerViewListener_onBannerNoAd"); break;
				case "showTopBanner":
				case "showTopBannerWithSize": Fire("setTopBannerViewListener_onBannerNoAd"); break;
				case "showBottomBanner":
				case "showBottomBannerWithSize": Fire("setBottomBannerViewListener_onBannerNoAd"); break;
				// In this stub fullscreenIsReady gives false in every case, so a fullscreen ad is
				// never ready. The real SDK reports ready once an ad has loaded.
				case "fullscreenIsReady": return false;
			}
			return null;
		}
	}
}
