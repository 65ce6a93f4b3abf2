/*
 * Builds named cloud requests from chained CoudRequestMethodParameters, sends them through
 * ICloud.Post, and turns the JSON replies into thumbnail URL maps, decoded file bytes or
 * DesignData. User-created files are addressed by their entry's "file_hash" variable, and
 * thumbnails by that hash with ".thumb" appended, for both upload and download. Purchased designs
 * come either as a stream from Constants.DownloadUrl, using the file type that GetDesignData
 * returns, or as base64 data from a named request. Each of those is signed with a SHA-1 over id,
 * email, CreatePw(0) and a fresh token. Large user files go up in chunks, and the server reports
 * which chunk indexes it has accepted. CloudUploadtem pairs an entry with its cache item for the
 * upload queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ValdaNex.Cache;

namespace ValdaNex
{
	public class CloudTasks : ICloudTasks
	{
		/// <summary>
		/// Appended to the file hash to address a thumbnail, and also accepted as the type argument
		/// of DownloadUserCreatedFile to select the thumbnail path.
		/// </summary>
		const string UserCreatedThumbnailType = ".thumb";

		/// <summary>
		/// Requests large images for the given ids and maps each key under "image_urls" to its URL
		/// after Cloud.AttemptUrlFix; returns null when Post returns null.
		/// </summary>
		public async Task<IDictionary<string, string>> DownloadThumbnails (ICloud cloud, IList<long> ids, System.Threading.CancellationToken cancellation)
		{
			CloudRequest request =
				new CloudRequest (
					"get_design_image_list",
					new CoudRequestMethodParameters ()
						.Add ("image_size", "lg")
						.Add ("design_ids", ids));

			JObject thumbnailResponse = await cloud.Post(request, cancellation);

			if (thumbnailResponse != null) {

				var thumbnails = new Dictionary<string, string> ();

				foreach (var entry in (JObject)thumbnailResponse["image_urls"]) {
					string thumbUrl = Cloud.AttemptUrlFix (entry.Value.Value<string> ());
					thumbnails.Add (entry.Key, thumbUrl);
				}

				return thumbnails;
			}

			return null;
		}

		public async Task<byte[]> DownloadUserCreatedThumbnail (ICloud cloud, CloudEntry entry, System.Threading.CancellationToken cancellation)
		{
			return await DownloadUserCreatedFile (cloud, entry, UserCreatedThumbnailType, cancellation);
		}

		/// <summary>
		/// When type is the thumbnail suffix, it is moved into the hash (e.g. "abc" becomes
		/// "abc.thumb") and no "type" parameter is sent. Bytes are returned only when the reply's
		/// "success" is true; otherwise the result is null.
		/// </summary>
		public async Task<byte[]> DownloadUserCreatedFile (ICloud cloud, CloudEntry entry, string type, System.Threading.CancellationToken cancellation)
		{
			bool thumb = UserCreatedThumbnailType == type;

			string fileHash = entry.GetVariable ("file_hash");

			if (thumb) {
				fileHash += UserCreatedThumbnailType;
				type = null;
			}

			CloudRequest request =
				new CloudRequest (
					"download_cloud_user_created_file",
					new CoudRequestMethodParameters ()
						.Add ("hash", fileHash));

			if (type != null) {
				request.method.parameters.Add ("type", type);
			}

			try {
				var downloadResponse = await cloud.Post (request, cancellation);
				if (downloadResponse != null && downloadResponse.HasValues && downloadResponse["success"].Value<bool> ()) {
					// Trailing NUL characters are removed before decoding, since the base64
					// decoder would reject them.
					return Convert.FromBase64String (downloadResponse["file_data"].Value<string> ().TrimEnd ('\0'));
				}
			}
			catch (Exception) {
				if (!thumb) {
					throw;
				}
			}

			return null;
		}

		/// <summary>
		/// Sends "order_id" only when the entry has a non-empty "orderid" variable, and copies that
		/// id and the reply's "file_type" into the DesignData used by the stream overload below.
		/// </summary>
		public async Task<DesignData> GetDesignData (ICloud cloud, CloudEntry entry, string email, System.Threading.CancellationToken cancellation)
		{
			CloudRequest dataRequest = new CloudRequest (
				"get_design_data",
				new CoudRequestMethodParameters () { Email = email }
					.Add ("design_id", entry.Id));

			string orderIdString = entry.GetVariable ("orderid");

			if (!String.IsNullOrEmpty (orderIdString))
			{
				dataRequest.method.parameters.Add ("order_id", orderIdString);
			}

			var dataResponse = await cloud.Post (dataRequest, cancellation);

			DesignData designData = new DesignData () {
				Id = entry.Id,
				FileType = dataResponse["file_type"].Value<string> ()
			};

			if (! String.IsNullOrEmpty (orderIdString))
			{
				designData.OrderId = orderIdString;
			}

			return designData;
		}

		public async Task<System.IO.Stream> DownloadPurchasedDesign (ICloud cloud, DesignData designData, string email, string password, System.Threading.CancellationToken cancellation)
		{
			string token = CloudUtils.GenerateDecimalUuid (30);

			// "override" is the hex SHA-1 of the concatenation id + email + CreatePw(0) + token,
			// so it changes with each fresh token.
			var requestMethod = new Dictionary<string, string> () {
				{ "designId", designData.Id },
				{ "override", CloudUtils.GetHexSha1 (designData.Id + email + CloudUtils.CreatePw(0) + token) },
				{ "fileRequested", designData.FileType },
				{ "email", email},
				{ "password", password },
				{ "token", token },
			};

			if (! String.IsNullOrEmpty (designData.OrderId)) {
				requestMethod.TryAdd ("orderId", designData.OrderId);
			}

			var downloadResponse = await cloud.Post (Constants.DownloadUrl, requestMethod, cancellation);

			return downloadResponse;
		}

		/// <summary>
		/// Same signing as the stream overload, but sent as the named request
		/// "download_cloud_purchased_file", with the reply's base64 "file_data" decoded to bytes.
		/// </summary>
		public async Task<byte[]> DownloadPurchasedDesign (ICloud cloud, CloudEntry entry, string type, string email, string password, System.Threading.CancellationToken cancellation)
		{
			string token = CloudUtils.GenerateDecimalUuid (30);

			CloudRequest request =
				new CloudRequest (
					"download_cloud_purchased_file",
					new CoudRequestMethodParameters () {
						Email = email,
						Password = password }
						.Add ("design_id", entry.Id)
						.Add ("override", CloudUtils.GetHexSha1 (entry.Id + email + CloudUtils.CreatePw (0) + token))
						.Add ("token", token), false);

			string orderId = entry.GetVariable ("orderid");

			if (orderId != null && !String.IsNullOrEmpty (orderId)) {
				request.method.parameters.Add ("order_id", orderId);
			}

			if (type != null) {
				request.method.parameters.Add ("type", type);
			}

			try {
				var downloadResponse = await cloud.Post (request, cancellation);
				if (downloadResponse != null && downloadResponse.HasValues && downloadResponse["success"].Value<bool> ()) {
					return Convert.FromBase64String (downloadResponse["file_data"].Value<string> ().TrimEnd ('\0'));
				}
			}
			catch (Exception) {
				throw;
			}

			return null;
		}

		/// <summary>
		/// An empty stream returns at once without any request. chunks is the dictionary handed to
		/// the request's "chunks" parameter; it maps chunk index to base64 text and is refilled and
		/// emptied between posts.
		/// </summary>
		public async Task UploadUserFileChunks(ICloud cloud, CloudEntry entry, System.IO.Stream stream, bool firstTime, System.Threading.CancellationToken cancellation)
		{
			if (stream.Length == 0)
			{
				return;
			}

			byte[] buffer = new byte[Constants.UploadChunkSize];

			var chunks = new Dictionary<int, string> ();

			CloudRequest request =
				new CloudRequest (
					"upload_cloud_user_created_file_chunks",
					new CoudRequestMethodParameters ()
						.Add ("hash", entry.GetVariable("file_hash"))
						.Add ("filesize", stream.Length)
						.Add ("chunks", chunks));

			// Ceiling division: 25000 bytes with chunks of 10000 gives (25000 + 9999) / 10000 = 3
			// chunks.
			int numOfChunks = (int)((stream.Length + Constants.UploadChunkSize - 1) / Constants.UploadChunkSize);

			Func<int, Task> prepareChunk = async (index) =>
				{
					// Only the last chunk is shorter, e.g. 25000 − 2 × 10000 = 5000 bytes. The
					// shared buffer can be reused because each chunk is encoded right after it is
					// read.
					int chunkLength = index == numOfChunks - 1 ? (int)(stream.Length - ((numOfChunks - 1) * Constants.UploadChunkSize)) : Constants.UploadChunkSize;
					stream.Seek(index * Constants.UploadChunkSize, System.IO.SeekOrigin.Begin);
					int bytesRead = await stream.ReadAsync(buffer, 0, chunkLength, cancellation);
					if (bytesRead == chunkLength) {
						chunks.Add(index, Convert.ToBase64String(buffer, 0, chunkLength));
					} else {
						throw new CloudException ("");
					}
				};

			// A first attempt loads chunks from the start, up to UploadMaxChunksPerRequest (300).
			// Otherwise only the last chunk is sent, and the server's status reply decides which
			// chunks follow.
			if (firstTime)
			{
				for (int index = 0; index < numOfChunks && index < Constants.UploadMaxChunksPerRequest; ++index)
				{
					await prepareChunk(index);
				}
			}
			else
			{
				await prepareChunk(numOfChunks - 1);
			}

			// "chunk_status" holds one character per chunk index: '1' drops that chunk from the
			// next post, and '0' re-reads it if there is room under the cap. For example, status
			// "101" with all three chunks sent leaves chunk 1 to resend. The loop ends once
			// nothing remains; a failed reply throws.
			while (chunks.Count > 0)
			{
				var response = await cloud.Post (request, cancellation);

				if (response != null && response.HasValues && response["success"].Value<bool>()) {
					var chunksStatus = response["chunk_status"].Value<string>();
					foreach (int chunksIndex in chunks.Keys.Where(e => chunksStatus[e] == '1').ToList()) {
						chunks.Remove(chunksIndex);
					}

					for (int index = 0; index < chunksStatus.Length && chunks.Count < Constants.UploadMaxChunksPerRequest; ++index) {
						if (chunksStatus[index] == '0' && !chunks.ContainsKey(index)) {
							await prepareChunk(index);
						}
					}
				} else {
					throw new CloudException ("");
				}
			}
		}

		/// <summary>
		/// Sends the whole payload as base64 in one request; a thumbnail uses the suffixed hash.
		/// Throws on a null reply or on success false, but a reply with no values passes.
		/// </summary>
		public async Task UploadUserFile(ICloud cloud, CloudEntry entry, byte[] data, bool thumbnail, System.Threading.CancellationToken cancellation)
		{
			string fileHash = entry.GetVariable ("file_hash");

			if (thumbnail) {
				fileHash += UserCreatedThumbnailType;
			}

			CloudRequest request =
				new CloudRequest (
					"upload_cloud_user_created_file",
					new CoudRequestMethodParameters ()
						.Add ("hash", fileHash)
						.Add ("file_data", Convert.ToBase64String (data)));

			var response = await cloud.Post (request, cancellation);

			if (response == null || (response.HasValues && ! response["success"].Value<bool> ())) {
				throw new CloudException ("");
			}
		}
	}

	/// <summary>
	/// Cancellation is marked by nulling CacheItem, so IsCancelled is true afterwards while Entry
	/// stays set.
	/// </summary>
	internal class CloudUploadtem
	{
		public CloudEntry Entry { get; }

		public NewLibEntry CacheItem { get; private set; }

		public CloudUploadtem (CloudEntry entry, NewLibEntry cacheItem)
		{
			Entry = entry;
			CacheItem = cacheItem;
		}

		public void Cancel () {
			CacheItem = null;
		}

		public bool IsCancelled { get { return CacheItem == null; } }
	}
}
