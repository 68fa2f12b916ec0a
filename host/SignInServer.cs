// The sign-in server AccountManager posts to, as a plain local stand-in on 127.0.0.1: one test account.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

public static class SignInServer
{
	public const string TestUser = "jb";
	public const string TestPassword = "beat";

	static HttpListener listener;

	/// The base address the host gives AccountManager as its authenticationURI.
	public static string Address { get; private set; }

	/// Starts the server once, on a free port; later calls hand back the same address.
	public static string Start()
	{
		if (listener != null)
		{
			return Address;
		}
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Address = "http://127.0.0.1:" + port + "/";
		listener = new HttpListener();
		listener.Prefixes.Add(Address);
		listener.Start();
		Task.Run(Serve);
		return Address;
	}

	static async Task Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = await listener.GetContextAsync();
			}
			catch (Exception)
			{
				return;
			}
			Answer(context);
		}
	}

	// POST .../oauth/token with a password grant: 200 and a token for the test account, else 401.
	static void Answer(HttpListenerContext context)
	{
		int status = 404;
		string body = "{\"error\":\"not_found\"}";
		if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath.EndsWith("/oauth/token"))
		{
			status = 401;
			body = "{\"error\":\"invalid_grant\"}";
			try
			{
				string text = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
				JsonElement login = JsonDocument.Parse(text).RootElement;
				if (Field(login, "grant_type") == "password" && Field(login, "username") == TestUser && Field(login, "password") == TestPassword)
				{
					status = 200;
					body = "{\"access_token\":\"" + Guid.NewGuid().ToString("N") + "\",\"token_type\":\"bearer\"}";
				}
			}
			catch (JsonException)
			{
				status = 400;
				body = "{\"error\":\"invalid_request\"}";
			}
		}
		byte[] bytes = Encoding.UTF8.GetBytes(body);
		context.Response.StatusCode = status;
		context.Response.ContentType = "application/json";
		context.Response.ContentLength64 = bytes.Length;
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
	}

	static string Field(JsonElement o, string name)
	{
		JsonElement v;
		return o.ValueKind == JsonValueKind.Object && o.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
	}
}
