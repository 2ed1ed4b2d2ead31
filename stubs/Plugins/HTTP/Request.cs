// Replacement for the UnityHTTP plug-in's HTTP.Request: hands on to System.Net.Http with a short timeout.
// The answer comes back on the game's frame loop (a behaviour on a hidden GameObject); when the request
// fails (no server is reachable from here) the callback still comes, with a response without text.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace HTTP
{
	public class Request
	{
		static readonly HttpClient sClient = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

		string mMethod;
		string mUri;

		public Request(string method, string uri)
		{
			mMethod = method;
			mUri = uri;
		}

		public void Send(Action<Response> callback)
		{
			Task<string> task = Fetch();
			RequestRunner.Add(task, callback);
		}

		async Task<string> Fetch()
		{
			using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(mMethod), mUri))
			using (HttpResponseMessage response = await sClient.SendAsync(message).ConfigureAwait(false))
			{
				response.EnsureSuccessStatusCode();
				return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			}
		}
	}

	public class Response
	{
		// The body; null when the request failed.
		public string Text { get; private set; }

		internal Response(string text) { Text = text; }
	}

	// Hands finished requests to their callbacks, on the frame loop.
	internal class RequestRunner : MonoBehaviour
	{
		static RequestRunner sInstance;
		static List<KeyValuePair<Task<string>, Action<Response>>> sPending = new List<KeyValuePair<Task<string>, Action<Response>>>();

		internal static void Add(Task<string> task, Action<Response> callback)
		{
			if (sInstance == null)
			{
				GameObject go = new GameObject("HTTPRequests");
				DontDestroyOnLoad(go);
				sInstance = go.AddComponent<RequestRunner>();
			}
			sPending.Add(new KeyValuePair<Task<string>, Action<Response>>(task, callback));
		}

		void Update()
		{
			foreach (KeyValuePair<Task<string>, Action<Response>> p in sPending.ToArray())
			{
				if (!p.Key.IsCompleted) continue;
				sPending.Remove(p);
				if (p.Value != null) p.Value(new Response(p.Key.Status == TaskStatus.RanToCompletion ? p.Key.Result : null));
			}
		}
	}
}
