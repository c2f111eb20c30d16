// Stands in for Unity's WWW and WWWForm (UnityEngine): real HTTP through System.Net.Http; a coroutine that yields a WWW resumes once the reply is in.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Fields and binary data are posted as multipart/form-data.
	/// </summary>
	public class WWWForm
	{
		internal readonly MultipartFormDataContent Content = new MultipartFormDataContent();

		public void AddField(string _fieldName, string _value)
		{
			Content.Add(new StringContent(_value), _fieldName);
		}

		public void AddBinaryData(string _fieldName, byte[] _contents, string _fileName, string _mimeType)
		{
			ByteArrayContent part = new ByteArrayContent(_contents);
			part.Headers.ContentType = MediaTypeHeaderValue.Parse(_mimeType);
			Content.Add(part, _fieldName, _fileName);
		}
	}

	/// <summary>
	/// The request runs on the thread pool. A coroutine that yields it resumes on the next frame: that
	/// frame waits for the reply (or the 30 s time-out), as the frame loop never waits on the wall
	/// clock otherwise.
	/// </summary>
	public class WWW : CustomYieldInstruction
	{
		private static readonly HttpClient m_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		private readonly Task m_request;
		private byte[] m_bytes = new byte[0];
		private string m_error;
		private float m_uploadProgress;
		private bool m_waited;

		public WWW(string _url) : this(_url, null)
		{
		}

		public WWW(string _url, WWWForm _form)
		{
			m_request = Task.Run(() => Send(_url, _form));
		}

		public bool isDone { get { return m_request.IsCompleted; } }
		public float uploadProgress { get { return isDone ? m_uploadProgress : 0f; } }
		public string error { get { return isDone ? m_error : null; } }
		public byte[] bytes { get { return isDone ? m_bytes : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public override bool keepWaiting
		{
			get
			{
				if (m_waited)
				{
					m_request.Wait();
				}
				m_waited = true;
				return !m_request.IsCompleted;
			}
		}

		private async Task Send(string _url, WWWForm _form)
		{
			try
			{
				using (HttpResponseMessage response = _form == null ? await m_client.GetAsync(_url).ConfigureAwait(false) : await m_client.PostAsync(_url, _form.Content).ConfigureAwait(false))
				{
					m_uploadProgress = 1f;
					m_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode)
					{
						m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				m_error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
		}
	}
}
