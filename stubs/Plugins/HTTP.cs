// Stand-in for the HTTP request library: real requests through System.Net.Http, run in the background.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace HTTP
{
	public class Headers
	{
		internal readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

		public void Add(string name, string value)
		{
			entries.Add(new KeyValuePair<string, string>(name, value));
		}
	}

	public class Response
	{
		// The HTTP status code; 0 when no answer came (the connection failed).
		public int status;
		public string message;
		public string Text;
	}

	public class Request
	{
		static readonly HttpClient client = new HttpClient();

		readonly string _method;
		readonly string _uri;
		volatile bool _isDone;

		public Headers headers = new Headers();
		public string Text;
		public Response response;

		public Request(string method, string uri)
		{
			_method = method;
			_uri = uri;
		}

		public bool isDone
		{
			get { return _isDone; }
		}

		public void Send()
		{
			_isDone = false;
			response = null;
			Task.Run(async () =>
			{
				Response result;
				try
				{
					result = await Exchange();
				}
				catch (Exception e)
				{
					result = new Response { status = 0, message = e.Message, Text = "" };
				}
				response = result;
				_isDone = true;
			});
		}

		async Task<Response> Exchange()
		{
			using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(_method), _uri))
			{
				if (Text != null)
					message.Content = new ByteArrayContent(Encoding.UTF8.GetBytes(Text));
				foreach (KeyValuePair<string, string> h in headers.entries)
				{
					// Content headers (Content-Type...) belong to the body in System.Net.Http.
					if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
						message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
				using (HttpResponseMessage answer = await client.SendAsync(message))
				{
					return new Response
					{
						status = (int)answer.StatusCode,
						message = answer.ReasonPhrase ?? "",
						Text = await answer.Content.ReadAsStringAsync(),
					};
				}
			}
		}
	}
}
