// Stands in for the web server's level upload script: a small HTTP server on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// POST to ScriptUrl with a multipart form stores the form's file part under its file name in
/// the folder; GET FileUrl + name serves it back (404 when missing). Give FileUploader these two
/// addresses.
/// </summary>
public class UploadServer : IDisposable
{
	public int Port { get; private set; }
	public string ScriptUrl { get { return "http://127.0.0.1:" + Port + "/upload"; } }
	public string FileUrl { get { return "http://127.0.0.1:" + Port + "/files/"; } }

	private readonly string m_folder;
	private readonly HttpListener m_listener = new HttpListener();

	/// <summary>
	/// Listens on a free port.
	/// </summary>
	public UploadServer(string _folder)
	{
		m_folder = _folder;
		Directory.CreateDirectory(_folder);
		Port = FreePort();
		m_listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
		m_listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	public void Dispose()
	{
		m_listener.Close();
	}

	private static int FreePort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint) probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	private void Serve()
	{
		while (m_listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = m_listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			byte[] reply = Handle(context.Request, context.Response);
			context.Response.OutputStream.Write(reply, 0, reply.Length);
			context.Response.Close();
		}
	}

	private byte[] Handle(HttpListenerRequest _request, HttpListenerResponse _response)
	{
		string path = _request.Url.AbsolutePath;
		if (_request.HttpMethod == "POST" && path == "/upload")
		{
			MemoryStream body = new MemoryStream();
			_request.InputStream.CopyTo(body);
			string fileName;
			byte[] data = ReadFilePart(_request.ContentType, body.ToArray(), out fileName);
			if (data != null)
			{
				File.WriteAllBytes(Path.Combine(m_folder, fileName), data);
				return Encoding.UTF8.GetBytes("stored " + fileName);
			}
			_response.StatusCode = 400;
			return Encoding.UTF8.GetBytes("no file");
		}
		if (_request.HttpMethod == "GET" && path.StartsWith("/files/"))
		{
			string file = Path.Combine(m_folder, Path.GetFileName(path.Substring("/files/".Length)));
			if (File.Exists(file))
			{
				return File.ReadAllBytes(file);
			}
		}
		_response.StatusCode = 404;
		return Encoding.UTF8.GetBytes("not found");
	}

	/// <summary>
	/// The content and file name of the first multipart part that carries a filename, or null.
	/// </summary>
	private static byte[] ReadFilePart(string _contentType, byte[] _body, out string _fileName)
	{
		_fileName = null;
		int boundaryAt = _contentType == null ? -1 : _contentType.IndexOf("boundary=", StringComparison.Ordinal);
		if (boundaryAt < 0)
		{
			return null;
		}
		string boundary = "--" + _contentType.Substring(boundaryAt + 9).Split(';')[0].Trim('"', ' ');
		// Latin-1 maps each byte to one char, so string indices are byte offsets.
		string text = Encoding.Latin1.GetString(_body);
		int start = text.IndexOf(boundary, StringComparison.Ordinal);
		while (start >= 0)
		{
			int headerStart = start + boundary.Length + 2;
			int headerEnd = text.IndexOf("\r\n\r\n", headerStart, StringComparison.Ordinal);
			int next = text.IndexOf("\r\n" + boundary, headerStart, StringComparison.Ordinal);
			if (headerEnd < 0 || next < 0)
			{
				return null;
			}
			string headers = text.Substring(headerStart, headerEnd - headerStart);
			int nameAt = headers.IndexOf("filename=", StringComparison.Ordinal);
			if (nameAt >= 0)
			{
				_fileName = Path.GetFileName(headers.Substring(nameAt + 9).Split(';', '\r')[0].Trim('"', ' '));
				byte[] data = new byte[next - headerEnd - 4];
				Array.Copy(_body, headerEnd + 4, data, 0, data.Length);
				return data;
			}
			start = next + 2;
		}
		return null;
	}
}
