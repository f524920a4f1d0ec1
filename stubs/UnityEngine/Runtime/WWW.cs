// Stand-in for the Unity engine's WWW: a GET/POST sent through HttpClient in the background (file:// read from disk); errors become text.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		private static HttpClient sClient = new HttpClient();

		private readonly string mUrl;
		private volatile bool mDone;
		private byte[] mBytes = new byte[0];
		private string mError;
		private Texture2D mTexture;

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			mUrl = url;
			Task.Run(() => Fetch(postData, headers));
		}

		private async Task Fetch(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (mUrl.StartsWith("file://", System.StringComparison.OrdinalIgnoreCase))
				{
					mBytes = System.IO.File.ReadAllBytes(new System.Uri(mUrl).LocalPath);
					return;
				}
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, mUrl);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
				}
				if (headers != null)
				{
					foreach (KeyValuePair<string, string> header in headers)
					{
						if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
						{
							request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
						}
					}
				}
				using (HttpResponseMessage response = await sClient.SendAsync(request))
				{
					mBytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode)
					{
						mError = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (System.Exception e)
			{
				mError = e.Message;
			}
			finally
			{
				mDone = true;
			}
		}

		public string url
		{
			get { return mUrl; }
		}

		public bool isDone
		{
			get { return mDone; }
		}

		public string error
		{
			get { return mDone ? mError : null; }
		}

		public byte[] bytes
		{
			get { return mDone ? mBytes : new byte[0]; }
		}

		public string text
		{
			// Text is always decoded as UTF-8 here; Unity uses the charset named in the response's
			// Content-Type header and falls back to UTF-8.
			get { return System.Text.Encoding.UTF8.GetString(bytes); }
		}

		public Texture2D textureNonReadable
		{
			get
			{
				if (!mDone)
				{
					return new Texture2D(2, 2);
				}
				if (mTexture == null)
				{
					mTexture = new Texture2D(2, 2);
					mTexture.LoadImage(mBytes);
				}
				return mTexture;
			}
		}
	}
}
