// Stand-in for Unity's WWW and WWWForm: real HTTP through HttpClient, completed on the thread pool.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		internal static int s_inFlight;
		static readonly HttpClient s_client = new HttpClient(new SocketsHttpHandler { UseProxy = false, AutomaticDecompression = System.Net.DecompressionMethods.All });
		static readonly string[] s_blocked = { "api.game.example", "analytics.example", "203.0.113.10" };

		readonly string m_url;
		readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
		volatile bool m_done;
		string m_error;
		byte[] m_bytes = new byte[0];

		public WWW(string url) : this(url, null, (Hashtable)null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
		{
		}

		public WWW(string url, byte[] postData) : this(url, postData, (Hashtable)null)
		{
		}

		public WWW(string url, byte[] postData, Hashtable headers)
		{
			m_url = url;
			HttpRequestMessage request;
			try
			{
				Uri uri = new Uri(url);
				// Hosts in the blocked list fail at once with an error and isDone set, while
				// Unity's WWW would send the request.
				if (Array.IndexOf(s_blocked, uri.Host) >= 0)
					throw new InvalidOperationException("host " + uri.Host + " is not reachable from this build");
				request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
				if (postData != null)
					request.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (DictionaryEntry h in headers)
					{
						string key = h.Key.ToString(), value = h.Value != null ? h.Value.ToString() : "";
						if (request.Content != null && key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
							request.Content.Headers.TryAddWithoutValidation(key, value);
						else if (!request.Headers.TryAddWithoutValidation(key, value) && request.Content != null)
							request.Content.Headers.TryAddWithoutValidation(key, value);
					}
				if (request.Content != null && request.Content.Headers.ContentType == null)
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			}
			catch (Exception e)
			{
				m_error = e.Message;
				m_done = true;
				return;
			}
			Interlocked.Increment(ref s_inFlight);
			s_client.SendAsync(request, m_cancel.Token).ContinueWith(t => Complete(t));
		}

		async void Complete(System.Threading.Tasks.Task<HttpResponseMessage> t)
		{
			try
			{
				HttpResponseMessage response = await t;
				m_bytes = await response.Content.ReadAsByteArrayAsync();
				if ((int)response.StatusCode >= 400)
					m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				m_error = e is OperationCanceledException ? "aborted" : (e.InnerException ?? e).Message;
			}
			finally
			{
				Interlocked.Decrement(ref s_inFlight);
				m_done = true;
			}
		}

		public string url { get { return m_url; } }
		public bool isDone { get { return m_done; } }
		public string error { get { return m_done ? m_error : null; } }
		public byte[] bytes { get { return m_done ? m_bytes : new byte[0]; } }

		public string text
		{
			get
			{
				if (!m_done)
					return "";
				string s = Encoding.UTF8.GetString(m_bytes);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		/// <summary>
		/// Unlike Unity, which decodes the downloaded image, this ignores the bytes and returns a
		/// new blank 2x2 texture named after the URL's file.
		/// </summary>
		public Texture2D texture
		{
			get
			{
				Texture2D tex = new Texture2D(2, 2);
				tex.name = Path.GetFileNameWithoutExtension(new Uri(m_url).AbsolutePath);
				return tex;
			}
		}

		public void Dispose()
		{
			if (!m_done)
				m_cancel.Cancel();
		}

		public static string EscapeURL(string s)
		{
			return System.Net.WebUtility.UrlEncode(s);
		}

	}

	public sealed class WWWForm
	{
		readonly List<string> m_names = new List<string>();
		readonly List<byte[]> m_values = new List<byte[]>();
		readonly List<string> m_files = new List<string>();
		readonly List<string> m_types = new List<string>();
		readonly string m_boundary = "lostgirl" + Guid.NewGuid().ToString("N");
		bool m_multipart;

		public void AddField(string fieldName, string value)
		{
			Add(fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null);
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public void AddBinaryData(string fieldName, byte[] contents)
		{
			AddBinaryData(fieldName, contents, "file.dat", "application/octet-stream");
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			m_multipart = true;
			Add(fieldName, contents ?? new byte[0], fileName ?? "file.dat", mimeType ?? "application/octet-stream");
		}

		void Add(string name, byte[] value, string file, string type)
		{
			m_names.Add(name);
			m_values.Add(value);
			m_files.Add(file);
			m_types.Add(type);
		}

		public Hashtable headers
		{
			get
			{
				Hashtable h = new Hashtable();
				h["Content-Type"] = m_multipart ? "multipart/form-data; boundary=\"" + m_boundary + "\"" : "application/x-www-form-urlencoded";
				return h;
			}
		}

		public byte[] data
		{
			get
			{
				MemoryStream ms = new MemoryStream();
				for (int i = 0; i < m_names.Count; i++)
				{
					if (m_multipart)
					{
						StringBuilder head = new StringBuilder();
						head.Append("--").Append(m_boundary).Append("\r\nContent-Disposition: form-data; name=\"").Append(m_names[i]).Append('"');
						if (m_files[i] != null)
							head.Append("; filename=\"").Append(m_files[i]).Append("\"\r\nContent-Type: ").Append(m_types[i]);
						else
							head.Append("\r\nContent-Type: text/plain; charset=\"utf-8\"");
						head.Append("\r\n\r\n");
						Write(ms, head.ToString());
						ms.Write(m_values[i], 0, m_values[i].Length);
						Write(ms, "\r\n");
					}
					else
					{
						if (i > 0)
							Write(ms, "&");
						Write(ms, WWW.EscapeURL(m_names[i]) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(m_values[i])));
					}
				}
				if (m_multipart)
					Write(ms, "--" + m_boundary + "--\r\n");
				return ms.ToArray();
			}
		}

		static void Write(MemoryStream ms, string s)
		{
			byte[] b = Encoding.UTF8.GetBytes(s);
			ms.Write(b, 0, b.Length);
		}
	}
}
