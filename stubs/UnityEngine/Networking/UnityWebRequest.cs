// Stand-in for the engine's UnityEngine.Networking.UnityWebRequest (Unity): real HTTP through HttpClient, run on a
// background task while the caller polls isDone. The setting SIM_SERVER_REDIRECT="<from-prefix> <to-prefix>" sends
// every request whose URL starts with from-prefix to to-prefix plus the rest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

		public const string RedirectSetting = "SIM_SERVER_REDIRECT";

		static readonly CookieContainer cookies = new CookieContainer();
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = cookies, UseCookies = true })
		{
			Timeout = Timeout.InfiniteTimeSpan
		};

		readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		Dictionary<string, string> responseHeaders;
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		bool aborted;

		public string url { get; set; }
		public string method { get; set; }
		public int timeout { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public Result result { get; private set; } = Result.InProgress;
		public bool isDone => done;

		static UnityWebRequest() => EngineLoop.onReset += ClearCookieCache;

		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{
			this.url = url;
			this.method = method;
			this.downloadHandler = downloadHandler;
			this.uploadHandler = uploadHandler;
		}

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			var request = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
			foreach (var header in formData.headers) request.SetRequestHeader(header.Key, header.Value);
			return request;
		}

		public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

		public static void ClearCookieCache()
		{
			foreach (Cookie cookie in cookies.GetAllCookies()) cookie.Expired = true;
		}

		public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;

		public string GetResponseHeader(string name) =>
			responseHeaders != null && responseHeaders.TryGetValue(name, out var value) ? value : null;

		public Dictionary<string, string> GetResponseHeaders() => responseHeaders;

		/// <summary>
		/// Each call starts the request again in this stub, whereas Unity throws
		/// InvalidOperationException when a request is sent a second time.
		/// </summary>
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
			Task.Run(Run);
			return new UnityWebRequestAsyncOperation(this);
		}

		public void Abort()
		{
			if (done) return;
			aborted = true;
			cancel.Cancel();
		}

		public void Dispose() => Abort();

		async Task Run()
		{
			byte[] body = null;
			try
			{
				string target = Redirect(url);
				if (target.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
				{
					string path = new Uri(target).LocalPath;
					if (!File.Exists(path)) Fail("Cannot connect to destination host");
					else { body = await File.ReadAllBytesAsync(path, cancel.Token); responseCode = 200; result = Result.Success; }
				}
				else
				{
					using var message = new HttpRequestMessage(new HttpMethod(method), target);
					if (uploadHandler != null) message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
					foreach (var header in requestHeaders)
						if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
							message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
					using var response = await client.SendAsync(message, cancel.Token);
					body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
					responseCode = (long)response.StatusCode;
					responseHeaders = response.Headers.Concat(response.Content.Headers)
						.ToDictionary(h => h.Key, h => string.Join(", ", h.Value), StringComparer.OrdinalIgnoreCase);
					if (responseCode >= 400) { error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}"; result = Result.ProtocolError; }
					else result = Result.Success;
				}
			}
			catch (OperationCanceledException) { Fail(aborted ? "Request aborted" : "Request timeout"); }
			catch (Exception e) { Fail(e is HttpRequestException ? "Cannot connect to destination host" : e.Message); }
			downloadHandler?.Receive(body ?? new byte[0]);
			done = true;
		}

		void Fail(string message)
		{
			responseCode = 0;
			error = message;
			result = Result.ConnectionError;
		}

		static string Redirect(string url)
		{
			// The setting must split on spaces into exactly two parts; with the setting "A B" a
			// URL "Ax" is sent to "Bx", and a URL not starting with "A" goes out unchanged.
			string[] setting = Environment.GetEnvironmentVariable(RedirectSetting)?.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (setting == null || setting.Length != 2 || !url.StartsWith(setting[0], StringComparison.Ordinal)) return url;
			return setting[1] + url.Substring(setting[0].Length);
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; }

		internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

		public override bool isDone => webRequest.isDone;
	}

	public abstract class DownloadHandler
	{
		public byte[] data { get; private set; }
		public string text => data == null ? null : Encoding.UTF8.GetString(data);

		internal void Receive(byte[] bytes) => data = bytes;
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler { }

	public abstract class UploadHandler
	{
		public byte[] data { get; protected set; }
	}

	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}
}
