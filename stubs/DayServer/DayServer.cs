// Stand-in for the game's day/score server: a plain HTTP listener on a loopback port that answers the
// forms GameManager posts (getDay, setScore) with "key=value;" day fields. Written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace DayServer
{
	public class Server
	{
		public readonly List<Dictionary<string, string>> m_records = new List<Dictionary<string, string>>();
		HttpListener m_listener;
		long m_daySeconds;

		public string url { get; private set; }

		/// <summary>Starts listening on a free loopback port and returns the server's URL.</summary>
		public static Server Start(long daySeconds = 0)
		{
			if (daySeconds < 1 && !long.TryParse(Environment.GetEnvironmentVariable("DAY_SECONDS"), out daySeconds))
				daySeconds = 86400;
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			var server = new Server { m_daySeconds = Math.Max(1, daySeconds), url = "http://127.0.0.1:" + port + "/" };
			server.m_listener = new HttpListener();
			server.m_listener.Prefixes.Add(server.url);
			server.m_listener.Start();
			Task.Run(server.Serve);
			return server;
		}

		public void Stop()
		{
			m_listener.Close();
		}

		public string DayFields()
		{
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			long dayID = now / m_daySeconds, dayStart = dayID * m_daySeconds;
			return "dayID=" + dayID + ";dayStart=" + dayStart + ";dayEnd=" + (dayStart + m_daySeconds) + ";";
		}

		async Task Serve()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await m_listener.GetContextAsync(); }
				catch (Exception) { return; }
				string body;
				using (var reader = new StreamReader(context.Request.InputStream))
					body = await reader.ReadToEndAsync();
				var form = new Dictionary<string, string>();
				foreach (var pair in (body + "&" + context.Request.Url.Query.TrimStart('?')).Split('&', StringSplitOptions.RemoveEmptyEntries))
				{
					int sep = pair.IndexOf('=');
					form[WebUtility.UrlDecode(sep < 0 ? pair : pair.Substring(0, sep))] = sep < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(sep + 1));
				}
				if (form.ContainsKey("setScore"))
				{
					lock (m_records) m_records.Add(form);
					Console.WriteLine("DAYSERVER: score " + form.GetValueOrDefault("score") + " by " + form.GetValueOrDefault("playerName") + " on day " + form.GetValueOrDefault("dayID"));
				}
				var answer = System.Text.Encoding.UTF8.GetBytes(form.ContainsKey("getDay") || form.ContainsKey("setScore") ? DayFields() : string.Empty);
				context.Response.ContentType = "text/plain";
				await context.Response.OutputStream.WriteAsync(answer);
				context.Response.Close();
			}
		}
	}
}
