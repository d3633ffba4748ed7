// Replacement for PlayerPrefsSerializer, a community Unity script that no registry serves: keeps an
// object BinaryFormatter-serialized, as Base64, under a key in PlayerPrefs.
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public static class PlayerPrefsSerializer
{
	public static void Save(string key, object obj)
	{
		var stream = new MemoryStream();
		new BinaryFormatter().Serialize(stream, obj);
		PlayerPrefs.SetString(key, Convert.ToBase64String(stream.ToArray()));
	}

	public static object Load(string key) => new BinaryFormatter().Deserialize(new MemoryStream(Convert.FromBase64String(PlayerPrefs.GetString(key))));
}
