// Stand-in for the CometD .NET client's session channel: listeners, subscribers and publishing on one channel name.
using System;
using System.Collections.Generic;
using Cometd.Bayeux;
using Cometd.Bayeux.Client;
using Cometd.Common;

namespace Cometd.Client
{
	class SessionChannel : IClientSessionChannel
	{
		readonly BayeuxClient client;
		readonly List<IClientSessionChannelListener> listeners = new List<IClientSessionChannelListener>();
		readonly List<IMessageListener> subscribers = new List<IMessageListener>();

		public SessionChannel(BayeuxClient client, string id)
		{
			this.client = client;
			Id = id;
		}

		public string Id { get; private set; }

		bool IsMeta { get { return Id.StartsWith("/meta/"); } }

		internal bool HasSubscribers { get { lock(this) return subscribers.Count > 0; } }

		public void subscribe(IMessageListener listener)
		{
			lock(this)
				if(listener != null && !subscribers.Contains(listener))
					subscribers.Add(listener);
			// A subscribe message goes out on every call, even for a listener already held; the
			// CometD client sends one only when the first subscriber is added.
			SendSubscription(Channel.META_SUBSCRIBE);
		}

		public void unsubscribe(IMessageListener listener)
		{
			bool last;
			lock(this)
				last = subscribers.Remove(listener) && subscribers.Count == 0;
			if(last)
				SendSubscription(Channel.META_UNSUBSCRIBE);
		}

		public void unsubscribe()
		{
			bool had;
			lock(this)
			{
				had = subscribers.Count > 0;
				subscribers.Clear();
			}
			if(had)
				SendSubscription(Channel.META_UNSUBSCRIBE);
		}

		public void publish(object data)
		{
			DictionaryMessage m = client.NewMessage(Id);
			m["data"] = data;
			client.Enqueue(m);
		}

		public void addListener(IClientSessionChannelListener listener)
		{
			lock(this)
				listeners.Add(listener);
		}

		public void removeListener(IClientSessionChannelListener listener)
		{
			lock(this)
				listeners.Remove(listener);
		}

		internal void Clear()
		{
			lock(this)
				subscribers.Clear();
		}

		internal void SendSubscription(string metaChannel)
		{
			if(IsMeta)
				return;
			DictionaryMessage m = client.NewMessage(metaChannel);
			m["subscription"] = Id;
			client.Enqueue(m);
		}

		internal void Deliver(IMessage message)
		{
			List<IMessageListener> targets = new List<IMessageListener>();
			lock(this)
			{
				foreach(IClientSessionChannelListener l in listeners)
					if(l is IMessageListener)
						targets.Add((IMessageListener)l);
				targets.AddRange(subscribers);
			}
			foreach(IMessageListener l in targets)
			{
				try
				{
					l.onMessage(this, message);
				}
				catch(Exception e)
				{
					BayeuxClient.Log("listener on " + Id + " failed: " + e);
				}
			}
		}
	}
}
