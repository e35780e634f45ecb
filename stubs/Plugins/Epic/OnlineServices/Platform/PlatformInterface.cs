// Stand-in of Epic Online Services' platform: it reaches no service. Requests queue their
// callbacks, and Tick delivers them, as the real SDK does on its tick.
using System;
using System.Collections.Generic;
using Epic.OnlineServices.Auth;
using Epic.OnlineServices.Ecom;

namespace Epic.OnlineServices.Platform
{
	public sealed class PlatformInterface
	{
		private readonly Queue<Action> _pendingCallbacks = new Queue<Action>();
		private EcomInterface _ecomInterface;
		private AuthInterface _authInterface;

		private PlatformInterface()
		{
		}

		public static Result Initialize(InitializeOptions options) => Result.Success;

		public static PlatformInterface Create(Options options) => new PlatformInterface();

		public static void Shutdown()
		{
		}

		public EcomInterface GetEcomInterface() => _ecomInterface ?? (_ecomInterface = new EcomInterface(this));

		public AuthInterface GetAuthInterface() => _authInterface ?? (_authInterface = new AuthInterface(this));

		/// <summary>
		/// Runs the callbacks of the requests made since the last tick.
		/// </summary>
		public void Tick()
		{
			int count = _pendingCallbacks.Count;
			for (int i = 0; i < count; i++)
				_pendingCallbacks.Dequeue().Invoke();
		}

		public void Release()
		{
			_pendingCallbacks.Clear();
		}

		internal void Queue(Action callback)
		{
			_pendingCallbacks.Enqueue(callback);
		}
	}

	public class InitializeOptions
	{
		public string ProductName { get; set; }
		public string ProductVersion { get; set; }
	}

	public class ClientCredentials
	{
		public string ClientId { get; set; }
		public string ClientSecret { get; set; }
	}

	public class Options
	{
		public string ProductId { get; set; }
		public string SandboxId { get; set; }
		public string DeploymentId { get; set; }
		public ClientCredentials ClientCredentials { get; set; }
	}
}
