// The host: wakes the scene, then plays one typed command a line (see README.md) until the game
// quits or the input ends. The save lives in ./data unless the first argument names another folder.
using System;
using System.IO;
using UnityEngine;

Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
Scene.Build();
string line;
while (!Application.hasQuit && (line = Console.ReadLine()) != null)
	Scene.Run(line.Trim());
