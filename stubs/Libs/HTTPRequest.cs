// Stand-in for UnityHTTP's HTTP.Request and HTTP.Response: the request is sent in the background with HttpClient.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace HTTP
{
	public class Response
	{
		public Response( int status, byte[] bytes )
		{
			this.status = status;
			Bytes = bytes;
		}

		public int status { get; private set; }
		public byte[] Bytes { get; private set; }
	}

	public class Request
	{
		protected static readonly HttpClient msClient = new HttpClient();

		protected string mMethod;
		protected string mUri;
		protected volatile bool mIsDone;
		protected Response mResponse;
		protected Exception mException;

		public Request( string method, string uri )
		{
			mMethod = method;
			mUri = uri;
		}

		public bool isDone { get { return mIsDone; } }
		public Response response { get { return mResponse; } }
		public Exception exception { get { return mException; } }

		public void Send()
		{
			mIsDone = false;
			mResponse = null;
			mException = null;
			Task.Run( SendAsync );
		}

		protected async Task SendAsync()
		{
			try
			{
				using ( HttpRequestMessage message = new HttpRequestMessage( new HttpMethod( mMethod ), mUri ) )
				using ( HttpResponseMessage answer = await msClient.SendAsync( message ) )
				{
					byte[] bytes = await answer.Content.ReadAsByteArrayAsync();
					mResponse = new Response( (int)answer.StatusCode, bytes );
				}
			}
			catch ( Exception e )
			{
				mException = e;
			}
			mIsDone = true;
		}
	}
}
