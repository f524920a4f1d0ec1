/*
 * Runs one download on its own persistent GameObject, either from a local cached file through WWW
 * or from the network through an HTTP GET Request. A coroutine started in Create waits for
 * completion, raises Failed or Succeeded, optionally hands the bytes to
 * FDownloadManager.SaveToCache, and then destroys the GameObject. Handlers should therefore be
 * attached right after Create returns. FromCache selects which of the two downloader fields backs
 * Bytes and MakeTexture2D.
 */
using HTTP;
using System.Collections;
using UnityEngine;

public class FDownloadEntry : MonoBehaviour
{
	/// <summary>
	/// The return value decides whether a successful network result may be written to the cache.
	/// </summary>
	public delegate bool SuccessHandler(FDownloadEntry downloadEntry);
	public delegate void FailedHandler(FDownloadEntry downloadEntry, string errorMessage);

	public event SuccessHandler Succeeded;
	public event FailedHandler Failed;

	public string OriginalURL
	{
		get { return mOriginalURL; }
	}

	public string URL
	{
		get { return mDownloader.url; }
	}

	public float CacheTTL { get; set; }
	public bool FromCache { get; set; }

	public byte[] Bytes
	{
		get
		{
			if (FromCache)
			{
				return mDownloader.bytes;
			}
			else
			{
				if (mHTTPRequest.response == null)
				{
					return null;
				}

				return mHTTPRequest.response.Bytes;
			}
		}
	}

	public Texture2D MakeTexture2D()
	{
		if (FromCache)
		{
			return mDownloader.textureNonReadable;
		}
		else
		{
			if (mHTTPRequest.response == null)
			{
				return null;
			}

			// The 4x4 size is only a placeholder: LoadImage resizes the texture to the decoded
			// image.
			Texture2D result = new Texture2D(4, 4, TextureFormat.ARGB32, false);
			result.LoadImage(this.Bytes);
			return result;
		}
	}

	public static FDownloadEntry Create(string url, string originalURL, bool saveToCache, float cacheTTL, bool fromCache)
	{
		GameObject obj = new GameObject("zDownloadEntry(" + url + ")");
		// Keeps the entry alive across scene loads until InternalWait or Cancel destroys it.
		GameObject.DontDestroyOnLoad(obj);
		FDownloadEntry result = obj.AddComponent<FDownloadEntry>();
		if (fromCache)
		{
			result.mDownloader = new WWW(url);
		}
		else
		{
			result.mHTTPRequest = new Request("GET", url);
			result.mHTTPRequest.Send();
		}
		result.mOriginalURL = originalURL;
		result.CacheTTL = cacheTTL;
		result.FromCache = fromCache;
		result.StartCoroutine(result.InternalWait(saveToCache));

		return result;
	}

	protected IEnumerator InternalWait(bool saveToCache)
	{
		string error = null;

		if (FromCache)
		{
			yield return mDownloader;

			error = mDownloader.error;
		}
		else
		{
			while (!mHTTPRequest.isDone)
			{
				yield return null;
			}
			
			if (mHTTPRequest.exception != null)
			{
				error = mHTTPRequest.exception.ToString();
			}
			else if (mHTTPRequest.response.status != 200)
			{
				error = mHTTPRequest.response.status.ToString();
			}
		}

		bool successful = (error == null);
		if (!successful)
		{
			if (Failed != null)
			{
				Failed(this, error);
			}
		}
		else
		{
			// Without a Succeeded handler the result is cached whenever saveToCache is set.
			bool allowCache = true;
			if (Succeeded != null)
			{
				allowCache = Succeeded(this);
			}

			if (saveToCache && allowCache)
			{
				FDownloadManager.SaveToCache(mOriginalURL, Bytes, CacheTTL);
			}
		}

		GameObject.Destroy(this.gameObject);
	}

	public void Cancel()
	{
		// Stopping the coroutine first means neither event fires and nothing is cached.
		StopAllCoroutines();
		GameObject.Destroy(this.gameObject);
	}

	protected WWW mDownloader;
	protected Request mHTTPRequest;
	protected string mOriginalURL;
}
