// Stand-in for Unity's Texture, Texture2D, Sprite, MovieTexture and FilterMode: sizes and settings only, no pixels. Not Unity's code.
namespace UnityEngine
{
	public enum FilterMode { Bilinear = 1, Trilinear }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public int anisoLevel { get; set; } = 1;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect };
		}
	}

	// Plays for `duration` seconds of Time.time after Play(), then stops by itself.
	public class MovieTexture : Texture
	{
		public float duration = 5f; // host surface: how long the movie runs
		bool playing;
		float started;

		public bool isPlaying
		{
			get
			{
				float t = Time.time - started;
				if (playing && (t < 0 || t >= duration)) playing = false;
				return playing;
			}
		}

		public void Play() { if (!isPlaying) { playing = true; started = Time.time; } }

		public void Stop() { playing = false; }
	}
}
