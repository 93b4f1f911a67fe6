// Stand-in for the CometD .NET BayeuxClient: a small Bayeux 1.0 long-polling client; callbacks run on its background threads.
using System;
using System.Collections.Generic;
using System.Threading;
using Cometd.Bayeux;
using Cometd.Bayeux.Client;
using Cometd.Client.Transport;
using Cometd.Common;

namespace Cometd.Client
{
	public class BayeuxClient : IClientSession
	{
		readonly string url;
		readonly ClientTransport transport;
		readonly List<IExtension> extensions = new List<IExtension>();
		readonly Dictionary<string, SessionChannel> channels = new Dictionary<string, SessionChannel>();
		readonly Queue<IMessage> sendQueue = new Queue<IMessage>();
		readonly CancellationTokenSource cts = new CancellationTokenSource();
		Thread connectThread;
		volatile bool handshook, connected, stopped, disconnecting, sending;
		volatile string clientId, reconnect;
		volatile int interval, timeout = 30000;
		int nextId;

		public BayeuxClient(string url, List<ClientTransport> transports)
		{
			this.url = url;
			// Only the first transport in the list is ever used, and with none a
			// LongPollingTransport is built. The CometD client instead negotiates among all the
			// given transports against the connection types the server returns in its handshake
			// reply.
			transport = transports != null && transports.Count > 0 ? transports[0] : new LongPollingTransport(null);
		}

		public string Id { get { return clientId; } }
		public bool Handshook { get { return handshook; } }
		public bool Connected { get { return connected; } }

		public void addExtension(IExtension extension)
		{
			lock(extensions)
				extensions.Add(extension);
		}

		public void handshake()
		{
			lock(sendQueue)
			{
				if(connectThread != null || stopped)
					return;
				connectThread = new Thread(Run) { IsBackground = true, Name = "Bayeux connect" };
			}
			connectThread.Start();
			new Thread(SendLoop) { IsBackground = true, Name = "Bayeux send" }.Start();
		}

		public IClientSessionChannel getChannel(string name)
		{
			lock(channels)
			{
				SessionChannel c;
				if(!channels.TryGetValue(name, out c))
					channels[name] = c = new SessionChannel(this, name);
				return c;
			}
		}

		public void resetSubscriptions()
		{
			lock(channels)
				foreach(SessionChannel c in channels.Values)
					c.Clear();
		}

		public void abort()
		{
			lock(sendQueue)
				sendQueue.Clear();
			Stop();
		}

		public void disconnect()
		{
			if(stopped || !handshook)
			{
				Stop();
				return;
			}
			disconnecting = true;
			Enqueue(NewMessage(Channel.META_DISCONNECT));
		}

		public bool waitForEmptySendQueue(int timeoutMs)
		{
			DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			lock(sendQueue)
			{
				while((sendQueue.Count > 0 || sending) && !stopped)
				{
					int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
					if(left <= 0 || !Monitor.Wait(sendQueue, left))
						return false;
				}
				return sendQueue.Count == 0;
			}
		}

		void Stop()
		{
			lock(sendQueue)
			{
				stopped = true;
				handshook = false;
				connected = false;
				Monitor.PulseAll(sendQueue);
			}
			cts.Cancel();
		}

		internal DictionaryMessage NewMessage(string channel)
		{
			DictionaryMessage m = new DictionaryMessage();
			m["channel"] = channel;
			m["id"] = Interlocked.Increment(ref nextId).ToString();
			return m;
		}

		internal void Enqueue(IMessage message)
		{
			lock(sendQueue)
			{
				if(stopped || (disconnecting && message.Channel != Channel.META_DISCONNECT))
					return;
				sendQueue.Enqueue(message);
				Monitor.PulseAll(sendQueue);
			}
		}

		IExtension[] Extensions()
		{
			lock(extensions)
				return extensions.ToArray();
		}

		// The long-poll loop: handshake, then /meta/connect again and again, as the server's advice says.
		void Run()
		{
			bool again = false;
			int failures = 0;
			while(!stopped && !disconnecting)
			{
				try
				{
					if(!handshook)
					{
						connected = false;
						DictionaryMessage h = NewMessage(Channel.META_HANDSHAKE);
						h["version"] = "1.0";
						h["minimumVersion"] = "1.0";
						h["supportedConnectionTypes"] = new List<string> { transport.Name };
						Exchange(h, 30000);
						if(handshook && again)
							Resubscribe();
						again |= handshook;
					}
					if(handshook && reconnect != "none")
					{
						DictionaryMessage c = NewMessage(Channel.META_CONNECT);
						c["connectionType"] = transport.Name;
						if(!connected)
							c["advice"] = new Dictionary<string, object> { { "timeout", 0 } };
						Exchange(c, timeout + 15000);
						if(!connected && reconnect == null)
							reconnect = "handshake";
					}
					failures = handshook && connected ? 0 : failures + 1;
				}
				catch(Exception e)
				{
					connected = false;
					failures++;
					if(!stopped)
						Log("exchange failed: " + e.Message);
				}
				if(reconnect == "none")
				{
					Stop();
					break;
				}
				if(reconnect == "handshake")
				{
					handshook = false;
					reconnect = null;
				}
				cts.Token.WaitHandle.WaitOne(failures > 0 ? Math.Min(failures, 5) * 1000 : interval);
			}
		}

		void SendLoop()
		{
			while(true)
			{
				List<IMessage> batch = new List<IMessage>();
				lock(sendQueue)
				{
					while(!stopped && (sendQueue.Count == 0 || !handshook))
						Monitor.Wait(sendQueue);
					if(stopped)
						return;
					while(sendQueue.Count > 0)
						batch.Add(sendQueue.Dequeue());
					sending = true;
				}
				List<IMessage> outgoing = Prepare(batch);
				try
				{
					if(outgoing.Count > 0)
						foreach(IMessage reply in transport.send(url, outgoing, 30000, cts.Token))
							Receive(reply);
				}
				catch(Exception e)
				{
					if(!stopped)
					{
						Log("send failed: " + e.Message);
						foreach(IMessage m in outgoing)
							if(m.Channel.StartsWith("/meta/"))
								Receive(Failure(m, e.Message));
					}
				}
				if(batch.Exists(m => m.Channel == Channel.META_DISCONNECT))
					Stop();
				lock(sendQueue)
				{
					sending = false;
					Monitor.PulseAll(sendQueue);
				}
			}
		}

		void Exchange(IMessage message, int timeoutMs)
		{
			List<IMessage> outgoing = Prepare(new List<IMessage> { message });
			if(outgoing.Count > 0)
				foreach(IMessage reply in transport.send(url, outgoing, timeoutMs, cts.Token))
					Receive(reply);
		}

		List<IMessage> Prepare(List<IMessage> batch)
		{
			List<IMessage> outgoing = new List<IMessage>();
			IExtension[] exts = Extensions();
			foreach(IMessage msg in batch)
			{
				IMutableMessage m = (IMutableMessage)msg;
				bool meta = m.Channel.StartsWith("/meta/");
				if(m.Channel != Channel.META_HANDSHAKE)
					m["clientId"] = clientId;
				bool keep = true;
				foreach(IExtension e in exts)
					keep = keep && (meta ? e.sendMeta(this, m) : e.send(this, m));
				if(keep)
					outgoing.Add(m);
			}
			return outgoing;
		}

		static IMessage Failure(IMessage sent, string error)
		{
			DictionaryMessage f = new DictionaryMessage();
			foreach(string key in new string[] { "channel", "id", "subscription" })
				if(sent.ContainsKey(key))
					f[key] = sent[key];
			f["successful"] = false;
			f["error"] = error;
			return f;
		}

		void Receive(IMessage reply)
		{
			IMutableMessage m = reply as IMutableMessage ?? new DictionaryMessage(reply);
			string name = m.Channel;
			if(name == null)
				return;
			bool meta = name.StartsWith("/meta/");
			foreach(IExtension e in Extensions())
				if(!(meta ? e.rcvMeta(this, m) : e.rcv(this, m)))
					return;
			object advice;
			if(m.TryGetValue("advice", out advice) && advice is IDictionary<string, object>)
				ReadAdvice((IDictionary<string, object>)advice);
			if(name == Channel.META_HANDSHAKE && m.Successful)
			{
				lock(sendQueue)
				{
					clientId = m.ClientId;
					handshook = true;
					Monitor.PulseAll(sendQueue);
				}
			}
			else if(name == Channel.META_CONNECT)
				connected = m.Successful;
			else if(!meta && !m.ContainsKey("data"))
				return;
			SessionChannel c;
			lock(channels)
				channels.TryGetValue(name, out c);
			if(c != null)
				c.Deliver(m);
		}

		void ReadAdvice(IDictionary<string, object> advice)
		{
			object v;
			if(advice.TryGetValue("reconnect", out v) && v is string)
				reconnect = (string)v == "retry" ? null : (string)v;
			if(advice.TryGetValue("interval", out v) && v != null)
				interval = Math.Max(0, Convert.ToInt32(v));
			if(advice.TryGetValue("timeout", out v) && v != null)
				timeout = Math.Max(0, Convert.ToInt32(v));
		}

		void Resubscribe()
		{
			lock(channels)
				foreach(SessionChannel c in channels.Values)
					if(c.HasSubscribers)
						c.SendSubscription(Channel.META_SUBSCRIBE);
		}

		internal static void Log(string text)
		{
			Console.Error.WriteLine("[Cometd] " + text);
		}
	}
}
