// Stand-in for Unity's WWW and WWWForm: HTTP GET / form POST on a background thread-pool thread. Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
	}

	// A plain class (not an Object). The request starts in the constructor; a coroutine yielding it
	// resumes when isDone, and a caller may also busy-wait on isDone (the request runs on its own thread).
	public class WWW
	{
		static readonly HttpClient Client = new HttpClient();

		volatile bool done;
		string err;
		byte[] body;

		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form)
		{
			Task.Run(() => Run(url, form));
		}

		void Run(string url, WWWForm form)
		{
			try
			{
				var req = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (form != null) req.Content = new FormUrlEncodedContent(form.Fields);
				using (var resp = Client.Send(req, HttpCompletionOption.ResponseContentRead))
				{
					var ms = new MemoryStream();
					resp.Content.ReadAsStream().CopyTo(ms);
					body = ms.ToArray();
					if (!resp.IsSuccessStatusCode)
						err = ((int)resp.StatusCode + " " + (resp.ReasonPhrase ?? resp.StatusCode.ToString())).Trim();
				}
			}
			catch (Exception e)
			{
				while (e is AggregateException && e.InnerException != null) e = e.InnerException;
				err = string.IsNullOrEmpty(e.Message) ? e.GetType().Name : e.Message;
			}
			done = true;
		}

		public bool isDone { get { return done; } }

		// null on success (and while running).
		public string error { get { return done ? err : null; } }

		// The body as UTF-8 (byte-order mark dropped); "" while running.
		public string text
		{
			get
			{
				if (!done || body == null) return "";
				using (var r = new StreamReader(new MemoryStream(body), Encoding.UTF8, true)) return r.ReadToEnd();
			}
		}

		// A new texture sized from the PNG or JPEG body; 8x8 when the body is not one of those.
		public Texture2D texture
		{
			get
			{
				int w, h;
				if (!done || body == null || !ImageSize(body, out w, out h)) { w = 8; h = 8; }
				return new Texture2D(w, h);
			}
		}

		static bool ImageSize(byte[] b, out int w, out int h)
		{
			w = h = 0;
			if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
			{
				w = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
				h = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
				return true;
			}
			if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8) return false;
			int i = 2;
			while (i + 3 < b.Length)
			{
				if (b[i] != 0xFF) return false;
				int m = b[i + 1];
				if (m == 0xFF) { i++; continue; }
				if (m == 0x01 || (m >= 0xD0 && m <= 0xD8)) { i += 2; continue; }
				int len = (b[i + 2] << 8) | b[i + 3];
				bool sof = m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC;
				if (sof && i + 8 < b.Length)
				{
					h = (b[i + 5] << 8) | b[i + 6];
					w = (b[i + 7] << 8) | b[i + 8];
					return true;
				}
				i += 2 + len;
			}
			return false;
		}
	}
}
