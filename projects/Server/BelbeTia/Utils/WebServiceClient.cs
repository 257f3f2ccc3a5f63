/*
 * Sends HTTP requests to the server URL joined with a caller's path and returns the answer. Send
 * reads the body as UTF-8 text, and GetDataAsStream copies it into a memory stream. CreateRequest
 * builds every request: it adds Digest credentials when a user name is set and writes any content
 * as a JSON body before the response is asked for.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace BelbeTia.Utils
{
	/// <summary>
	/// REST client of the game's servers. Each request goes to the server URL followed by the path
	/// the caller passes, with the credentials as HTTP Digest authentication (realm "torritro").
	/// An HTTP error surfaces as WebException, an InvalidOperationException.
	/// </summary>
	public class WebServiceClient
	{
		private readonly string _serverURL;
		private readonly string _userName;
		private readonly string _password;

		public WebServiceClient(string serverURL, string userName, string password)
		{
			_serverURL = serverURL;
			_userName = userName;
			_password = password;
		}

		public string GetData(string url)
		{
			return GetData(url, null);
		}

		public string GetData(string url, string content)
		{
			return Send("GET", url, null);
		}

		public string PostData(string url, string content)
		{
			return Send("POST", url, content);
		}

		public string PutData(string url, string content)
		{
			return Send("PUT", url, content);
		}

		public Stream GetDataAsStream(string url)
		{
			using (var response = CreateRequest("GET", url, null).GetResponse())
			using (var stream = response.GetResponseStream())
			{
				// Copying the body lets the caller read it after the response and its stream are
				// disposed; Position 0 lets reading start from the beginning.
				var copy = new MemoryStream();
				stream.CopyTo(copy);
				copy.Position = 0;
				return copy;
			}
		}

		private string Send(string method, string url, string content)
		{
			using (var response = CreateRequest(method, url, content).GetResponse())
			using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}

		private HttpWebRequest CreateRequest(string method, string url, string content)
		{
			var uri = new Uri(_serverURL + url);
			var request = (HttpWebRequest)WebRequest.Create(uri);
			request.Method = method;
			if (!string.IsNullOrEmpty(_userName))
			{
				var credentials = new CredentialCache();
				// GetLeftPart(UriPartial.Path) drops the query, so the credentials apply to the
				// path whatever query it carries.
				credentials.Add(new Uri(uri.GetLeftPart(UriPartial.Path)), "Digest", new NetworkCredential(_userName, _password, "torritro"));
				request.Credentials = credentials;
			}
			if (content != null)
			{
				byte[] body = Encoding.UTF8.GetBytes(content);
				request.ContentType = "application/json";
				// The length counts UTF-8 bytes, not characters, and it is set before the request
				// stream is opened.
				request.ContentLength = body.Length;
				using (var stream = request.GetRequestStream())
				{
					stream.Write(body, 0, body.Length);
				}
			}
			return request;
		}
	}
}
