namespace ValdaNex
{
	class Constants
	{
		public Constants()
		{

		}

		public static string ApiUrl = "https://api.vendor.example";
		public static string DownloadUrl = "https://www.vendor.example/webservice/download";

		public static int UploadChunkSize = 10000;
		public static int UploadMaxChunksPerRequest = 300;
	}
}
