// Stand-in for Unity's web requests (UnityEngine.Networking). There is no network here: a request for a
// file: URL or a path reads the file, any other fails with a connection error.
using System;
using System.IO;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError }

		public string url;
		public Result result { get; private set; }
		public readonly DownloadHandler downloadHandler = new DownloadHandler();

		public static UnityWebRequest Get(string url) => new UnityWebRequest { url = url };

		/// <summary>
		/// An iterator, so nothing is read until it is enumerated; Unity's request starts sending
		/// on the call.
		/// </summary>
		public System.Collections.IEnumerator SendWebRequest()
		{
			string path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
			if (File.Exists(path))
			{
				downloadHandler.text = File.ReadAllText(path);
				result = Result.Success;
			}
			else
			{
				result = Result.ConnectionError;
			}
			yield break;
		}

		public void Dispose() { }
	}

	public class DownloadHandler
	{
		public string text;
	}
}
