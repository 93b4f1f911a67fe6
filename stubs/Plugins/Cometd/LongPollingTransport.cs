// Stand-in for the CometD .NET client's transports: one Bayeux HTTP long-polling exchange per call (POST of a JSON message array).
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using Cometd.Bayeux;
using Cometd.Common;
using Newtonsoft.Json;

namespace Cometd.Client.Transport
{
	public abstract class ClientTransport
	{
		public abstract string Name { get; }
		public abstract List<IMessage> send(string url, IList<IMessage> messages, int timeoutMs, CancellationToken token);
	}

	public class LongPollingTransport : ClientTransport
	{
		static readonly HttpClient http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		/// <summary>
		/// The options are ignored here. The CometD client's long-polling transport passes them to
		/// its transport base as its settings.
		/// </summary>
		public LongPollingTransport(IDictionary<string, object> options)
		{
		}

		public override string Name { get { return "long-polling"; } }

		public override List<IMessage> send(string url, IList<IMessage> messages, int timeoutMs, CancellationToken token)
		{
			using(CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(token))
			{
				cts.CancelAfter(timeoutMs);
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
				request.Content = new StringContent(JsonConvert.SerializeObject(messages), Encoding.UTF8, "application/json");
				using(HttpResponseMessage response = http.Send(request, cts.Token))
				{
					response.EnsureSuccessStatusCode();
					using(StreamReader reader = new StreamReader(response.Content.ReadAsStream(cts.Token)))
						return DictionaryMessage.ParseArray(reader.ReadToEnd());
				}
			}
		}
	}
}
