/*
 * Connects the ads interface to an Android Java object through Unity's JNI wrappers. The
 * constructor builds the Java object from the current activity and registers thirteen callbacks:
 * five for the fullscreen banner and four each for the top and bottom banners. Each callback
 * passes through RunOnMainThread before it calls an inherited handler. The public overrides call
 * Java methods by name with their arguments unchanged, except banner sizes, which become width
 * strings. Dispose and OnDestroy both tear down through DestroyApi, after which api is null and
 * every forwarding call would throw.
 */
using System;
using UnityEngine;

public class AdsSdkBridgeAndroid : AdsSdkBridge, IDisposable {

    /// <summary>
    /// Java-side object that every call goes through; it is null before CreateApi runs and after
    /// DestroyApi.
    /// </summary>
    private AndroidJavaObject api;

    public AdsSdkBridgeAndroid () {
        CreateApi();
    }

    public void Dispose () {
        DestroyApi();
    }

    public override void OnDestroy () {
        base.OnDestroy();
        DestroyApi();
    }

    /// <summary>
    /// Returns early when api already exists, so a second call neither builds another Java object
    /// nor registers the listeners again.
    /// </summary>
    protected void CreateApi () {
        if (this.api != null) {
            return;
        }
        AndroidJavaObject activity = GetCurrentActivity();
        this.api = new AndroidJavaObject(
            "com.moneytapp.sdk.android.unity.AdsUnity", activity
        );
        // Releases only this wrapper's reference to the activity; the Java object was handed the
        // activity in its constructor.
        activity.Dispose();
        // Java runs these runnables on its own thread, so each one queues the inherited handler
        // through RunOnMainThread instead of calling it directly.
        AssignEvent("setFullscreenBannerViewListener_onBannerLoaded", () => {
            RunOnMainThread(
                () => { this.Fullscreen_OnBannerLoaded(); });
        });
        AssignEvent("setFullscreenBannerViewListener_onBannerLoadError", () => {
            RunOnMainThread(
                () => { this.Fullscreen_OnBannerLoadError(); });
        });
        AssignEvent("setFullscreenBannerViewListener_onBannerNoAd", () => {
            RunOnMainThread(
                () => { this.Fullscreen_OnBannerNoAd(); });
        });
        AssignEvent("setFullscreenBannerViewListener_onBannerClick", () => {
            RunOnMainThread(
                () => { this.Fullscreen_OnBannerClick(); });
        });
        // Only the fullscreen banner gets a close listener; the top and bottom banners register
        // loaded, load error, no ad and click.
        AssignEvent("setFullscreenBannerViewListener_onBannerClose", () => {
            RunOnMainThread(
                () => { this.Fullscreen_OnBannerClose(); });
        });
        AssignEvent("setTopBannerViewListener_onBannerLoaded", () => {
            RunOnMainThread(
                () => { this.Top_OnBannerLoaded(); });
        });
        AssignEvent("setTopBannerViewListener_onBannerLoadError", () => {
            RunOnMainThread(
                () => { this.Top_OnBannerLoadError(); });
        });
        AssignEvent("setTopBannerViewListener_onBannerNoAd", () => {
            RunOnMainThread(
                () => { this.Top_OnBannerNoAd(); });
        });
        AssignEvent("setTopBannerViewListener_onBannerClick", () => {
            RunOnMainThread(
                () => { this.Top_OnBannerClick(); });
        });
        AssignEvent("setBottomBannerViewListener_onBannerLoaded", () => {
            RunOnMainThread(
                () => { this.Bottom_OnBannerLoaded(); });
        });
        AssignEvent("setBottomBannerViewListener_onBannerLoadError", () => {
            RunOnMainThread(
                () => { this.Bottom_OnBannerLoadError(); });
        });
        AssignEvent("setBottomBannerViewListener_onBannerNoAd", () => {
            RunOnMainThread(
                () => { this.Bottom_OnBannerNoAd(); });
        });
        AssignEvent("setBottomBannerViewListener_onBannerClick", () => {
            RunOnMainThread(
                () => { this.Bottom_OnBannerClick(); });
        });
    }

    /// <summary>
    /// A second call does nothing because api is already null after the first, so Dispose and
    /// OnDestroy can both reach this.
    /// </summary>
    protected void DestroyApi () {
        if (this.api != null) {
            // Passing null gives each setter a runnable whose body does nothing, and this happens
            // before the Java object is released.
            AssignEvent("setFullscreenBannerViewListener_onBannerLoaded", null);
            AssignEvent(
                "setFullscreenBannerViewListener_onBannerLoadError", null
            );
            AssignEvent("setFullscreenBannerViewListener_onBannerNoAd", null);
            AssignEvent("setFullscreenBannerViewListener_onBannerClick", null);
            AssignEvent("setFullscreenBannerViewListener_onBannerClose", null);
            AssignEvent("setTopBannerViewListener_onBannerLoaded", null);
            AssignEvent("setTopBannerViewListener_onBannerLoadError", null);
            AssignEvent("setTopBannerViewListener_onBannerNoAd", null);
            AssignEvent("setTopBannerViewListener_onBannerClick", null);
            AssignEvent("setBottomBannerViewListener_onBannerLoaded", null);
            AssignEvent("setBottomBannerViewListener_onBannerLoadError", null);
            AssignEvent("setBottomBannerViewListener_onBannerNoAd", null);
            AssignEvent("setBottomBannerViewListener_onBannerClick", null);
            this.api.Dispose();
            this.api = null;
        }
    }

    /// <summary>
    /// Reads UnityPlayer's static currentActivity; the caller owns the returned wrapper and must
    /// Dispose it, as CreateApi does.
    /// </summary>
    protected AndroidJavaObject GetCurrentActivity () {
        AndroidJavaClass unityPlayer = new AndroidJavaClass(
            "com.unity3d.player.UnityPlayer"
        );
        AndroidJavaObject activity =
            unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        unityPlayer.Dispose();
        return activity;
    }

    /// <summary>
    /// Wraps the listener in a runnable and hands it to the named Java setter. The null check runs
    /// only when the runnable fires, so a null listener yields a runnable with no effect. Requires
    /// api to be non-null.
    /// </summary>
    protected void AssignEvent (string setter, Action listener) {
        AndroidJavaRunnable runnable = new AndroidJavaRunnable(delegate () {
            if (listener != null) {
                listener();
            }
        });
        this.api.Call(setter, runnable);
    }

    /// <summary>
    /// Forwards the server and debug flag to Java's init; like every forwarding method here, it
    /// throws once DestroyApi has set api to null.
    /// </summary>
    public override void Init (string server, bool debug) {
        this.api.Call("init", server, debug);
    }

    public override void LoadFullscreen (string placeId) {
        this.api.Call("loadFullscreenBanner", placeId);
    }

    public override void ShowFullscreen () {
        this.api.Call("showFullscreenBanner");
    }

    /// <summary>
    /// Returns the Java boolean from a synchronous JNI call.
    /// </summary>
    public override bool FullscreenIsReady () {
        return this.api.Call<bool>("fullscreenIsReady");
    }

    /// <summary>
    /// Returns the width from the enum name as a string, so Size728x90 gives "728"; any other value
    /// yields null, which is still passed to the Java method.
    /// </summary>
    protected string BannerSizeAsString (AdsBannerSize bannerSize) {
        switch (bannerSize) {
            case AdsBannerSize.Size320x50:
                return "320";
            case AdsBannerSize.Size468x60:
                return "468";
            case AdsBannerSize.Size728x90:
                return "728";
            default:
                return null;
        }
    }

    /// <summary>
    /// widthFactor goes to Java unchanged; this class does not check its range.
    /// </summary>
    public override void ShowTopBanner (
        string placeId, float widthFactor, bool update
    ) {
        this.api.Call("showTopBanner", placeId, widthFactor, update);
    }

    public override void ShowTopBannerWithSize (
        string placeId, AdsBannerSize bannerSize, bool update
    ) {
        this.api.Call(
            "showTopBannerWithSize", placeId, BannerSizeAsString(bannerSize),
            update
        );
    }

    public override void HideTopBanner () {
        this.api.Call("hideTopBanner");
    }

    public override void ShowBottomBanner (
        string placeId, float widthFactor, bool update
    ) {
        this.api.Call("showBottomBanner", placeId, widthFactor, update);
    }

    public override void ShowBottomBannerWithSize (
        string placeId, AdsBannerSize bannerSize, bool update
    ) {
        this.api.Call(
            "showBottomBannerWithSize", placeId,
            BannerSizeAsString(bannerSize), update
        );
    }

    public override void HideBottomBanner () {
        this.api.Call("hideBottomBanner");
    }

    /// <summary>
    /// Logs the focus change and forwards it; the pause and quit overrides below do the same for
    /// their events.
    /// </summary>
    public override void OnApplicationFocus (bool focus) {
        Debug.Log("AdsSdkBridgeAndroid.OnApplicationFocus " + focus);
        this.api.Call("onUnityApplicationFocus", focus);
    }

    public override void OnApplicationPause (bool pause) {
        Debug.Log("AdsSdkBridgeAndroid.OnApplicationPause " + pause);
        this.api.Call("onUnityApplicationPause", pause);
    }

    public override void OnApplicationQuit () {
        Debug.Log("AdsSdkBridgeAndroid.OnApplicationQuit");
        this.api.Call("onUnityApplicationQuit");
    }

}
