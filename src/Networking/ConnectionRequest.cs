namespace Networking
{
	/// <summary>One asynchronous request to a server (ConnectionFactory makes them): started with a URL and,
	/// for a POST, its body; polled until done, then read.</summary>
	public interface ConnectionRequest
	{
		/// <summary>The body of the answer, once done without error.</summary>
		byte[] GetResponseBody();

		/// <summary>What went wrong, or null.</summary>
		string GetErrorMessage();

		/// <summary>The HTTP status of a refused request, -1 when the transport failed.</summary>
		int GetErrorCode();

		bool IsDone();

		void Start(string uri, byte[] data);

		void Start(string uri);
	}
}
