// Replacement for the UnityHTTP plug-in's HTTP.Request: hands on to System.Net.Http with a short timeout.
// The request finishes on the game's frame loop (a behaviour on a hidden GameObject): isDone turns true,
// then the callback runs. When no answer comes (no server is reachable from here), exception holds why,
// and the response has status 0 and no body.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace HTTP
{
	public class Request
	{
		static readonly HttpClient sClient = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

		string mMethod;
		string mUri;
		Action<Response> mCallback;
		Task mTask;
		Response mAnswer;
		Exception mError;

		public Request(string method, string uri)
		{
			mMethod = method;
			mUri = uri;
		}

		public Response response { get; private set; }
		public Exception exception { get; private set; }
		public bool isDone { get; private set; }

		public void Send(Action<Response> callback = null)
		{
			mCallback = callback;
			mTask = Fetch();
			RequestRunner.Add(this);
		}

		async Task Fetch()
		{
			try
			{
				using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(mMethod), mUri))
				using (HttpResponseMessage answer = await sClient.SendAsync(message).ConfigureAwait(false))
				{
					mAnswer = new Response((int)answer.StatusCode, await answer.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
				}
			}
			catch (Exception e)
			{
				mError = e;
			}
		}

		// On the frame loop: finishes the request once its answer or failure is in.
		internal bool Finish()
		{
			if (!mTask.IsCompleted) return false;
			response = mAnswer ?? new Response(0, null);
			exception = mError;
			isDone = true;
			if (mCallback != null) mCallback(response);
			return true;
		}
	}

	public class Response
	{
		internal Response(int status, byte[] bytes)
		{
			this.status = status;
			Bytes = bytes;
		}

		// The HTTP status code; 0 when no answer came.
		public int status { get; private set; }
		// The body; null when no answer came.
		public byte[] Bytes { get; private set; }
		public string Text { get { return Bytes == null ? null : Encoding.UTF8.GetString(Bytes); } }
	}

	internal class RequestRunner : MonoBehaviour
	{
		static RequestRunner sInstance;
		static List<Request> sPending = new List<Request>();

		internal static void Add(Request request)
		{
			if (sInstance == null)
			{
				GameObject go = new GameObject("HTTPRequests");
				DontDestroyOnLoad(go);
				sInstance = go.AddComponent<RequestRunner>();
			}
			sPending.Add(request);
		}

		void Update()
		{
			foreach (Request request in sPending.ToArray())
				if (request.Finish()) sPending.Remove(request);
		}

		void OnDestroy()
		{
			if (ReferenceEquals(sInstance, this))
			{
				sInstance = null;
				sPending.Clear();
			}
		}
	}
}
