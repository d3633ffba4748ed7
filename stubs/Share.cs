// Stand-in for the phone's screenshot, share sheet and gallery (a native plug-in): there is no
// renderer, so each screenshot is a blank PNG; it prints what it would share or save.
using System;
using System.IO;
using StbImageWriteSharp;
using UnityEngine;

public class Share : MonoBehaviour
{
	public void OnShareTextWithImage(string text, string fileName, RectTransform rect)
	{
		string path = Path.Combine(Application.persistentDataPath, fileName + ".png");
		WritePng(path, (int)rect.rect.width, (int)rect.rect.height);
		Console.WriteLine("Shares \"" + text + "\" with " + path);
	}

	public void OnSaveImage(string folder, string fileName)
	{
		string path = Application.persistentDataPath + folder + fileName;
		WritePng(path, Screen.width, Screen.height);
		Console.WriteLine("Saves " + path);
	}

	static void WritePng(string path, int width, int height)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		using (var file = File.Create(path))
			new ImageWriter().WritePng(new byte[width * height * 3], width, height, ColorComponents.RedGreenBlue, file);
	}
}
