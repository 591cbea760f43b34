// Stand-in for the SSPI remoting security sample, not it: no Kerberos or NTLM exchange. The
// client sink sends the caller's Windows account name in a transport header; the server sink
// turns it into a WindowsIdentity (Mono maps it to the local account), hands it to the
// configured IWindowsAuthentication handler (authenticationHandler="type, assembly") and runs
// the call under the principal the handler returns.
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Security.Principal;
using System.Threading;

namespace Microsoft.Samples.Runtime.Remoting.Security
{
	public interface IWindowsAuthentication
	{
		void OnAuthenticate(IIdentity identity, out IPrincipal user);
	}

	public class SecurityClientChannelSinkProvider : IClientChannelSinkProvider
	{
		private IClientChannelSinkProvider next;

		public SecurityClientChannelSinkProvider(IDictionary properties, ICollection providerData)
		{
		}

		public IClientChannelSinkProvider Next
		{
			get { return next; }
			set { next = value; }
		}

		public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
		{
			return new SecurityClientChannelSink(next.CreateSink(channel, url, remoteChannelData));
		}
	}

	internal class SecurityClientChannelSink : BaseChannelSinkWithProperties, IClientChannelSink
	{
		internal const string ACCOUNT_HEADER = "x-windows-account";
		private IClientChannelSink next;

		public SecurityClientChannelSink(IClientChannelSink next)
		{
			this.next = next;
		}

		public IClientChannelSink NextChannelSink
		{
			get { return next; }
		}

		public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, out ITransportHeaders responseHeaders, out Stream responseStream)
		{
			requestHeaders[ACCOUNT_HEADER] = WindowsIdentity.GetCurrent().Name;
			next.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out responseStream);
		}

		public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
		{
			headers[ACCOUNT_HEADER] = WindowsIdentity.GetCurrent().Name;
			next.AsyncProcessRequest(sinkStack, msg, headers, stream);
		}

		public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream)
		{
			sinkStack.AsyncProcessResponse(headers, stream);
		}

		public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
		{
			return next.GetRequestStream(msg, headers);
		}
	}

	public class SecurityServerChannelSinkProvider : IServerChannelSinkProvider
	{
		private IServerChannelSinkProvider next;
		private IWindowsAuthentication handler;

		public SecurityServerChannelSinkProvider(IDictionary properties, ICollection providerData)
		{
			string strHandler = properties["authenticationHandler"] as string;
			if (strHandler != null)
				handler = (IWindowsAuthentication)Activator.CreateInstance(Type.GetType(strHandler, true));
		}

		public IServerChannelSinkProvider Next
		{
			get { return next; }
			set { next = value; }
		}

		public void GetChannelData(IChannelDataStore channelData)
		{
		}

		public IServerChannelSink CreateSink(IChannelReceiver channel)
		{
			return new SecurityServerChannelSink(next.CreateSink(channel), handler);
		}
	}

	internal class SecurityServerChannelSink : BaseChannelSinkWithProperties, IServerChannelSink
	{
		private IServerChannelSink next;
		private IWindowsAuthentication handler;

		public SecurityServerChannelSink(IServerChannelSink next, IWindowsAuthentication handler)
		{
			this.next = next;
			this.handler = handler;
		}

		public IServerChannelSink NextChannelSink
		{
			get { return next; }
		}

		public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream,
			out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
		{
			string strAccount = requestHeaders[SecurityClientChannelSink.ACCOUNT_HEADER] as string;
			IPrincipal principal = null;
			if (strAccount != null && handler != null)
				handler.OnAuthenticate(new WindowsIdentity(strAccount), out principal);
			if (principal == null)
				throw new RemotingException("Microsoft.Samples.Security.SSPI.SSPIException: the caller was not authenticated");
			IPrincipal previous = Thread.CurrentPrincipal;
			Thread.CurrentPrincipal = principal;
			try
			{
				return next.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream);
			}
			finally
			{
				Thread.CurrentPrincipal = previous;
			}
		}

		public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream)
		{
			sinkStack.AsyncProcessResponse(msg, headers, stream);
		}

		public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
		{
			return null;
		}
	}
}
