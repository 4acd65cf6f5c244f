// Stand-in for the NGUI interface kit: panels, widgets, labels, sprites, buttons, alpha tweens, event
// delegates and HUD text, plus the console's `click` and `show` commands (the host's screen and touch).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour {
	public float alpha = 1f;
}

public class UIWidget : MonoBehaviour {
	public float alpha = 1f;
	public Color color = Color.white;
}

public class UILabel : UIWidget {
	public enum Effect { None, Shadow, Outline }
	public string text = string.Empty;
	public Effect effectStyle;
}

public class UISprite : UIWidget {
	public class AnchorPoint {
		public int absolute;
	}
	public float fillAmount = 1f;
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
}

public class EventDelegate {
	public delegate void Callback ();
	readonly Callback callback;
	public EventDelegate (Callback callback) { this.callback = callback; }
	/// <summary>
	/// A callback added twice is stored twice here and runs twice. NGUI's EventDelegate.Add skips a
	/// callback already in the list.
	/// </summary>
	public static void Add (List<EventDelegate> list, Callback callback) { list.Add(new EventDelegate(callback)); }
	public static void Execute (List<EventDelegate> list) {
		foreach (EventDelegate d in list.ToArray()) d.callback();
	}
}

public class UIButton : MonoBehaviour {
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public List<EventDelegate> onTouch = new List<EventDelegate>();
	/// <summary>
	/// A plain field in this stub. In NGUI, isEnabled is a property tied to the button's collider.
	/// </summary>
	public bool isEnabled = true;
}

/// <summary>Moves the alpha of the panel or widget on its object from <c>from</c> to <c>to</c> over <c>duration</c>.</summary>
public class TweenAlpha : MonoBehaviour {
	public float from = 0f, to = 1f, duration = 0.3f;
	float factor;
	bool playing;
	public float value {
		get {
			UIWidget w = GetWidget();
			return w != null ? w.alpha : GetPanel().alpha;
		}
		set {
			UIWidget w = GetWidget();
			if (w != null) w.alpha = value; else GetPanel().alpha = value;
		}
	}
	UIWidget GetWidget () { foreach (UIWidget w in GetComponents<UIWidget>()) return w; return null; }
	UIPanel GetPanel () { return GetComponent<UIPanel>(); }
	public void ResetToBeginning () { factor = 0f; value = from; }
	public void PlayForward () { playing = true; enabled = true; }
	void Update () {
		if (!playing) return;
		factor = duration > 0 ? Mathf.Clamp01(factor + Time.deltaTime / duration) : 1f;
		value = Mathf.Lerp(from, to, factor);
		if (factor >= 1f) playing = false;
	}
}

public class HUDText : MonoBehaviour {
	/// <summary>
	/// Only logs the object, ignoring colour and stay time. NGUI's HUDText shows floating text that
	/// fades after the stay time.
	/// </summary>
	public void Add (object obj, Color c, float stayDuration) { Debug.Log("HUDText: " + obj); }
}

public static class NGUITools {
	/// <summary>A null object is ignored.</summary>
	public static void SetActive (GameObject go, bool state) { if (go != null) go.SetActive(state); }

	/// <summary>Adds the host's `click PATH` and `show` console commands, which reach the NGUI root.</summary>
	public static void RegisterConsole () {
		Host.AddCommand("click", a => {
			GameObject root = GameObject.FindWithTag("NGUIroot");
			Transform t = root == null ? null : FindStrict(root.transform, a[1]);
			UIButton b = t == null ? null : Find<UIButton>(t.gameObject);
			if (b == null || !b.enabled || !b.gameObject.activeInHierarchy || !b.isEnabled) {
				Console.WriteLine("No active button at " + a[1]);
				return;
			}
			EventDelegate.Execute(b.onTouch);
			EventDelegate.Execute(b.onClick);
		});
		Host.AddCommand("show", a => {
			GameObject root = GameObject.FindWithTag("NGUIroot");
			if (root != null) Show(root.transform, string.Empty);
		});
	}
	static T Find<T> (GameObject g) where T : Component {
		foreach (T c in g.GetComponents<T>()) return c;
		return null;
	}
	static Transform FindStrict (Transform t, string path) {
		foreach (string part in path.Split('/')) {
			Transform next = null;
			for (int i = 0; i < t.childCount; i++) if (t.GetChild(i).name == part) next = t.GetChild(i);
			if (next == null) return null;
			t = next;
		}
		return t;
	}
	static void Show (Transform t, string path) {
		for (int i = 0; i < t.childCount; i++) {
			Transform c = t.GetChild(i);
			if (!c.gameObject.activeSelf) continue;
			string p = path.Length == 0 ? c.name : path + "/" + c.name;
			UILabel l = Find<UILabel>(c.gameObject);
			if (l != null) Console.WriteLine(p + ": " + l.text);
			Show(c, p);
		}
	}
}
