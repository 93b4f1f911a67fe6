/*
 * Sends JSON to the server over a raw TCP socket as a hand-written HTTP/1.1 POST and returns the
 * response body. PostEvent serializes any object with LitJson and passes the text to PostEventRaw.
 * PostEventRaw takes the host and port from BASE_URL, connects to the first resolved address,
 * writes the request and reads until the body is complete. Socket exceptions are logged through
 * API.LogError and yield null.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Text;
using LitJson;
using System.Text.RegularExpressions;
using System.IO;

namespace VELTAVIK
{
	class Server
	{

		public Server ()
		{
		}

		/// <summary>
		/// Posts the event to the specified path page
		/// </summary>
		/// <returns>The event.</returns>
		/// <param name="pageuri">The page URI</param>
		public static string PostEvent( string pageuri, object data) {

			string json = LitJson.JsonMapper.ToJson(data);
			return PostEventRaw (pageuri, json);
		}

		static string PostEventRaw( string pageuri, string json) {

			try {
				string str = null;

				using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)) {
					// The port stays 80 unless BASE_URL has a colon followed by a digit. In that
					// case the text after the last colon is parsed as the port.
					int port = 80;
					if ( Regex.IsMatch(BASE_URL, ":\\d") ) {
						int.TryParse(BASE_URL.Substring(BASE_URL.LastIndexOf(":")+1), out port);
					}
					string hostname = BASE_URL.Replace("http://", string.Empty);
					if(hostname.Contains(":")) {
						hostname = hostname.Substring(0,hostname.LastIndexOf(":"));
					}
					if(hostname.Contains("/")) {
						hostname = hostname.Substring(0,hostname.IndexOf('/'));
					}
					IPAddress[] addr = Dns.GetHostAddresses(hostname);
					IPAddress x = addr[0];
					IPEndPoint hostEndPoint = new IPEndPoint(x, port);
					s.Connect(hostEndPoint);


					// Content-Length must count UTF-8 bytes rather than characters, so the body is
					// encoded on its own before the request text is built.
					byte[] body = Encoding.UTF8.GetBytes(json);
					string str2 = "POST " + pageuri + " HTTP/1.1\r\n" +
								"Host: " + hostname + "\r\n" +
									"Accept: application/json\r\n" +
									"Content-Type: application/json; charset=utf-8\r\n" +
									"Content-Length: " + body.Length + "\r\n\r\n" +
									json;
					byte[] bytes = Encoding.UTF8.GetBytes(str2);

					s.Send(bytes);

					
					string resp = string.Empty;
					var data = new byte[2048];
					bool ok = false;
					int len = -1;
					int rec = 0;
					try {
						rec = s.Receive(data);
						if(rec > 0) {
							string receivedData = Encoding.UTF8.GetString(data, 0, rec).Trim('\0');
							resp += receivedData;
						}
					}
					catch (SocketException e) {
						API.LogError ("Transmission interrupted " + e.Message);
						return null;
					}

					// Loops until the body's UTF-8 byte count equals the Content-Length header, or
					// until Receive returns 0 because the server closed the connection. Whatever
					// body has arrived is then returned, or null if the blank line ending the
					// headers never came.
					while (!ok) {
						if (len == -1) {
							var lines = resp.Split (new string[] { "\r\n" }, StringSplitOptions.None);
							foreach (var line in lines) {
								if (line.StartsWith ("Content-Length", StringComparison.OrdinalIgnoreCase)) {
									var pair = line.Split (new string[] { ":", "\r\n" }, StringSplitOptions.None);
									// Splitting "Content-Length: 42" on the colon leaves " 42",
									// and TryParse accepts the leading space.
									if (pair.Length >= 2 && Int32.TryParse (pair [1], out len)) {
										break;
									}
								}
							}
						}
						if (len != -1 || rec == 0) {
							var lines = resp.ToString ().Split (new string[] { "\r\n\r\n" }, StringSplitOptions.None);
							if (lines.Length >= 2) {
								if (rec == 0 || Encoding.UTF8.GetByteCount (lines [1]) == len) {
									str = lines [1];
									ok = true;
								}
							} else if (rec == 0) {
								ok = true;
							}
						}
						if (!ok) {
							try {
								rec = s.Receive (data);
								
								if (rec > 0) {
									string receivedData = Encoding.UTF8.GetString (data, 0, rec).Trim ('\0');
									resp += receivedData;
									API.Log ("Got string\n" + receivedData);
									API.Log ("RECEIVED " + rec + " BYTES");
								}
							} catch (SocketException e) {
								API.LogError ("Transmission interrupted " + e.Message);
								return null;
							}
						}
					}
				}
				return str;
			}
			catch (SocketException e1) {
				API.LogError (e1.Message);
				return null;
			}
		}

		internal static string BASE_URL = "http://203.0.113.10/";
	}
}
