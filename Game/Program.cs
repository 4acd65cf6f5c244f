// The start: registers the scenes and prefabs, loads the menu and hands over to the engine stand-in's
// console, which reads one command a line from standard input.
using System;
using UnityEngine;

public static class Program {
	public static void Main () {
		Scenes.Register();
		Host.Start("0_start_menu");
		Host.Run(Console.In);
	}
}
