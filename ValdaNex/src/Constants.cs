namespace ValdaNex
{
	public class Constants
	{
		public Constants()
		{

		}

		// The service's address comes from the setting DRAVEBEX_CLOUD_URL (default: a service on this machine).
		static string BaseUrl => (System.Environment.GetEnvironmentVariable("DRAVEBEX_CLOUD_URL") is string url && url != "" ? url : "http://127.0.0.1:5080").TrimEnd('/');
		public static string ApiUrl => BaseUrl + "/api";
		public static string DownloadUrl => BaseUrl + "/webservice/download";
		// the store's pages, where a design is bought
		public static string StoreUrl => BaseUrl + "/store";

		public static int UploadChunkSize = 10000;
		public static int UploadMaxChunksPerRequest = 300;
	}
}
