// Stand-in for Unity's engine (part MEDIA: web requests), written from the game's calls. Posts forms over HTTP without blocking the frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(CultureInfo.InvariantCulture)); }
	}

	public class WWW : IDisposable
	{
		static readonly HttpClient s_http = new HttpClient();

		readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
		volatile bool m_done;
		string m_text = string.Empty, m_error;

		public bool isDone { get { return m_done; } }
		public string text { get { return m_done ? m_text : string.Empty; } }
		public string error { get { return m_done ? m_error : null; } }

		// Posts the form url-encoded on a worker; isDone turns true when the answer (or failure) is in.
		public WWW(string url, WWWForm form)
		{
			var content = new FormUrlEncodedContent(form.fields);
			Task.Run(async () =>
			{
				try
				{
					using (HttpResponseMessage response = await s_http.PostAsync(url, content, m_cancel.Token))
					{
						m_text = await response.Content.ReadAsStringAsync(m_cancel.Token);
						if (!response.IsSuccessStatusCode)
							m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				catch (Exception e)
				{
					m_error = e.Message;
				}
				finally
				{
					content.Dispose();
					m_done = true;
				}
			});
		}

		public void Dispose() { m_cancel.Cancel(); }
	}
}
