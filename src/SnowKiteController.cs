/*
 * BeginSnap hides the kite's renderer and line for two seconds, then ReturnBase shows them again.
 */
using UnityEngine;

public class SnowkiteController : MonoBehaviour {
	Renderer render;
	LineRenderer line;
	
	//=====================================================================================
	public void BeginSnap(){
		render = renderer;
		render.enabled = false;
		line = GetComponent<LineRenderer>();
		line.enabled = false;
		Invoke("ReturnBase",2f);
	}
	//=====================================================================================
	void ReturnBase()
	{
		// Relies on BeginSnap having cached both components.
		render.enabled = true;
		line.enabled = true;
	}
}
