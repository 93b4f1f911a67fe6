// Stand-in for the CometD .NET client's Bayeux interfaces and channel names, written from the game's calls.
using System.Collections.Generic;

namespace Cometd.Bayeux
{
	public static class Channel
	{
		public const string META_HANDSHAKE = "/meta/handshake";
		public const string META_CONNECT = "/meta/connect";
		public const string META_SUBSCRIBE = "/meta/subscribe";
		public const string META_UNSUBSCRIBE = "/meta/unsubscribe";
		public const string META_DISCONNECT = "/meta/disconnect";
	}

	public interface IMessage : IDictionary<string, object>
	{
		string JSON { get; }
		bool Successful { get; }
		object Data { get; }
		IDictionary<string, object> DataAsDictionary { get; }
		string Channel { get; }
		string Id { get; }
		string ClientId { get; }
		IDictionary<string, object> Ext { get; }
	}

	public interface IMutableMessage : IMessage
	{
		new bool Successful { get; set; }
		IDictionary<string, object> getExt(bool create);
	}

	public interface IBayeuxListener
	{
	}
}

namespace Cometd.Bayeux.Client
{
	using Cometd.Bayeux;

	/// <summary>
	/// Only the session id is given here; the CometD client session also has members to handshake,
	/// disconnect, add extensions and look up channels.
	/// </summary>
	public interface IClientSession
	{
		string Id { get; }
	}

	public interface IClientSessionChannelListener : IBayeuxListener
	{
	}

	public interface IMessageListener : IBayeuxListener
	{
		void onMessage(IClientSessionChannel channel, IMessage message);
	}

	public interface IClientSessionChannel
	{
		string Id { get; }
		void subscribe(IMessageListener listener);
		void unsubscribe(IMessageListener listener);
		void unsubscribe();
		void publish(object data);
		void addListener(IClientSessionChannelListener listener);
		void removeListener(IClientSessionChannelListener listener);
	}

	public interface IExtension
	{
		bool rcv(IClientSession session, IMutableMessage message);
		bool rcvMeta(IClientSession session, IMutableMessage message);
		bool send(IClientSession session, IMutableMessage message);
		bool sendMeta(IClientSession session, IMutableMessage message);
	}
}
