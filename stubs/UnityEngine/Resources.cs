// Stand-in for Unity's Resources, TextAsset and AudioClip: loads text and WAV files from the build output's Resources folder. Not Unity's code.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly string content;
		internal TextAsset(string text) { content = text; }
		public string text { get { return content; } }
	}

	public class AudioClip : Object
	{
		// Seconds. Set from the WAV header by Resources.Load; the setter is host surface (a scene's clip).
		public float length { get; set; }
	}

	public static class Resources
	{
		static readonly string[] TextExtensions = { ".txt", ".xml", ".json", ".csv", ".html", ".htm", ".yaml", ".bytes", ".fnt" };

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		// path: relative to <build output>/Resources/, '/'-separated, without extension.
		public static Object Load(string path, Type systemTypeInstance)
		{
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(full), stem = Path.GetFileName(full);
			if (!Directory.Exists(dir) || stem.Length == 0) return null;
			foreach (string file in Directory.GetFiles(dir))
			{
				if (Path.GetFileNameWithoutExtension(file) != stem) continue;
				string ext = Path.GetExtension(file).ToLowerInvariant();
				Object result = null;
				if (Array.IndexOf(TextExtensions, ext) >= 0 && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
					using (var r = new StreamReader(file, Encoding.UTF8, true)) result = new TextAsset(r.ReadToEnd());
				else if (ext == ".wav" && systemTypeInstance.IsAssignableFrom(typeof(AudioClip)))
					result = new AudioClip { length = WavLength(File.ReadAllBytes(file)) };
				if (result != null) { result.name = stem; return result; }
			}
			return null;
		}

		// data bytes / (sampleRate * channels * bitsPerSample / 8), from the RIFF chunks.
		static float WavLength(byte[] b)
		{
			int channels = 0, rate = 0, bits = 0, i = 12;
			while (i + 8 <= b.Length)
			{
				string id = Encoding.ASCII.GetString(b, i, 4);
				int size = BitConverter.ToInt32(b, i + 4);
				if (id == "fmt " && i + 24 <= b.Length)
				{
					channels = BitConverter.ToInt16(b, i + 10);
					rate = BitConverter.ToInt32(b, i + 12);
					bits = BitConverter.ToInt16(b, i + 22);
				}
				else if (id == "data")
				{
					long bytesPerSecond = (long)rate * channels * bits / 8;
					if (size < 0 || i + 8 + size > b.Length) size = b.Length - i - 8;
					return bytesPerSecond > 0 ? (float)((double)size / bytesPerSecond) : 0f;
				}
				if (size < 0) break;
				i += 8 + size + (size & 1);
			}
			return 0f;
		}
	}
}
