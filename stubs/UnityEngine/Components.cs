// Stand-in for Unity's components and engine services: Camera, Rigidbody, Renderer, Light, Texture2D,
// Time, Input, Debug, Application, Screen and PlayerPrefs (kept in a file in persistentDataPath).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }

	public class Camera : Behaviour
	{
		public float depth;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor;
		public float fieldOfView = 60f;

		public static Camera main { get { return Host.objects.Where(g => g.tag == "MainCamera" && g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); } }

		// A pinhole projection: pixels from the bottom left, z the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float f = Screen.height / 2f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			return new Vector3(Screen.width / 2f + v.x / v.z * f, Screen.height / 2f + v.y / v.z * f, v.z);
		}
	}

	public class Rigidbody : Component
	{
		public RigidbodyConstraints constraints;
		public Vector3 centerOfMass;
	}

	public class Material
	{
		public Color color = Color.white;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();
	}

	public class MeshRenderer : Renderer { }

	public class Light : Behaviour
	{
		public Color color = Color.white;
	}

	// Nothing is rendered, so pixels read from the screen are blank (black).
	public class Texture2D : Object
	{
		public int width, height;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		/// <summary>
		/// ReadPixels and Apply do nothing here. In Unity they copy pixels from the render target
		/// and upload them to the GPU.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }

		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			for (int y = 0; y < height; y++)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++) raw.Write(new byte[] { 0, 0, 0, 255 });
			}
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			Chunk(png, "IHDR", BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static byte[] BigEndian(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			uint crc = 0xFFFFFFFF;
			foreach (byte b in body)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			s.Write(BigEndian(data.Length));
			s.Write(body);
			s.Write(BigEndian((int)~crc));
		}
	}

	public static class Time
	{
		/// <summary>
		/// timeScale is only stored here: Host does not scale deltaTime or slow time by it, as
		/// Unity does.
		/// </summary>
		public static float deltaTime, time, timeScale = 1f;
	}

	public static class Input
	{
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		/// <summary>
		/// An axis that was never set gives 0 here, while Unity throws for an axis name not set up
		/// in the Input Manager.
		/// </summary>
		public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine("ERROR: " + message); }
	}

	public static class Application
	{
		public static int targetFrameRate;
		public static bool runInBackground;
		public static string persistentDataPath = ".";
	}

	public static class Screen
	{
		public static int width = 1024, height = 768;
		public static bool fullScreen;
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> prefs;
		static string loadedFrom;

		static string File() { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }

		static Dictionary<string, string> Prefs()
		{
			if (prefs == null || loadedFrom != File())
			{
				loadedFrom = File();
				prefs = System.IO.File.Exists(loadedFrom) ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(loadedFrom)) : new Dictionary<string, string>();
			}
			return prefs;
		}

		public static bool HasKey(string key) { return Prefs().ContainsKey(key); }
		public static string GetString(string key, string defaultValue = "") { return Prefs().TryGetValue(key, out string v) ? v : defaultValue; }

		/// <summary>
		/// Writes the file on every call, where Unity keeps changes in memory until
		/// PlayerPrefs.Save or quitting.
		/// </summary>
		public static void SetString(string key, string value)
		{
			Prefs()[key] = value;
			Directory.CreateDirectory(Application.persistentDataPath);
			System.IO.File.WriteAllText(File(), JsonSerializer.Serialize(prefs));
		}
	}
}
