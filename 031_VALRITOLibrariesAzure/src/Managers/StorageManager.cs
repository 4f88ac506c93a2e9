/*
 * Wraps Azure Storage for one subscription and one storage-account connection string.
 * Storage-account lookups go through the base resource manager's Get/GetList helpers with a
 * management API path, while file shares, blob containers and queues are reached by building a new
 * SDK client from the connection string on each call. Most data operations first resolve their
 * client through a Try/Get helper that checks the share, container or queue exists and throws if
 * not, then log any failure and rethrow it wrapped in a new Exception naming the target. Batch
 * deletes catch per-item failures and report per-item outcomes in a dictionary instead of
 * stopping. The pagination methods fetch the full listing, report its size through an out
 * parameter, and then cut one page in memory with Skip/Take.
 */
using Azure.Identity;

using VALRITO.Libraries.Api;
using VALRITO.Libraries.Common;
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using VALRITO.Libraries.Azure.Models.Storage;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Files.Shares;
using Azure.Storage.Files.Shares.Models;
using Azure.Storage.Queues;
using Azure.Storage.Queues.Models;

using Flurl;

using log4net;

namespace VALRITO.Libraries.Azure.Managers
{
	public class StorageManager : _BaseResourceManager, IStorageManager
	{
		/// <summary>
		/// Static so the static helpers below can log through it; all instances share one logger
		/// name.
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger("Storage Manager");
		/// <summary>
		/// Every share, blob and queue client in this class is built from this string, so one
		/// instance serves only that account's data.
		/// </summary>
		private string connectionString;

        /// <summary>
        /// subscriptionId goes to the base class for the account-listing calls; connectionString is
        /// kept for the data operations.
        /// </summary>
        public StorageManager(IAzureApiConnection azureConnectionManager, string subscriptionId, string connectionString) : base(azureConnectionManager, subscriptionId)
		{
			this.connectionString = connectionString;
		}

		/// <summary>
		/// Get a list of Storage Accounts
		/// </summary>
		/// <returns></returns>
		public List<StorageAccount> GetAllStorageAccounts()
		{
			// _subscriptionId comes from the base constructor; the path and the pinned API version
			// are all that GetList receives.
			string apiPath = $"subscriptions/{_subscriptionId}/providers/Microsoft.Storage/storageAccounts";

			return GetList<StorageAccount>(apiPath, ApiVersion.V_2019_06_01);
		}

		/// <summary>
		/// Get all Storge Accounts
		/// </summary>
		/// <param name="resourceGroupName"></param>
		/// <returns></returns>
		public List<StorageAccount> GetAllStorageAccountsForResourceGroup(string resourceGroupName)
		{
			string apiPath = $"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Storage/storageAccounts";

			return GetList<StorageAccount>(apiPath, ApiVersion.V_2019_06_01);
		}

		/// <summary>
		/// Get a Storage Account Object
		/// </summary>
		/// <param name="resourceGroupName"></param>
		/// <param name="accountName"></param>
		/// <returns></returns>
		public StorageAccount GetStorageAccount(string resourceGroupName, string accountName)
		{
			// Same provider path narrowed to one account; Get returns a single StorageAccount
			// rather than a list.
			string apiPath = $"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Storage/storageAccounts/{accountName}";

            return Get<StorageAccount>(apiPath, ApiVersion.V_2019_06_01);
		}

		#region Azure File Shares

		/// <summary>
		/// Returns every file under the given directory, walking sub-directories recursively, as
		/// one flat list. Any failure, including a missing share or directory, is logged and
		/// rethrown wrapped with the share and path.
		/// </summary>
		public List<StorageFile> ListFiles(string shareName, string directoryPath)
		{
			var fileList = new List<StorageFile>();

			try
			{
				var share = GetShareClient(shareName);
				var rootDir = TryGetRootDirectory(shareName, share);

				//Use Recursion to get the file names in all sub directories

				// If the Dir Path is "/" then use the root directory, otherwise get the sub dir that was
				//specified in the name
				if (!string.IsNullOrWhiteSpace(directoryPath) && directoryPath == "/")
				{
					// The share name is lowercased here because GetDirectoryFiles builds
					// ShareFileClients straight from it and skips GetShareClient's lowercasing.
					fileList = GetDirectoryFiles(shareName.ToLower(), rootDir);
				}
				else
				{
					var dir = rootDir.GetSubdirectoryClient(directoryPath);
					fileList = GetDirectoryFiles(shareName.ToLower(), dir);
				}
			}
			catch (Exception ex)
			{
				string msg = $"Failed to List Files for Share: {shareName}  Path: {directoryPath}";
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}

			return fileList;
		}

        /// <summary>
        /// The full recursive listing is built first, so the cost does not shrink with the page
        /// size. Any negative numberOfItems, including the default -1, returns everything.
        /// Otherwise page is 1-based: numberOfItems 10 with page 3 skips 20 and takes 10.
        /// totalNumberOfItems is always the unpaged count.
        /// </summary>
        public List<StorageFile> ListFilesWithPagination(string shareName, string directoryName, out int totalNumberOfItems, int numberOfItems = -1, int page = 1)
        {
            var files = ListFiles(shareName, directoryName);

            totalNumberOfItems = files.Count();

            if (numberOfItems > -1)
                files = files.Skip(numberOfItems * (page - 1)).Take(numberOfItems).ToList();

            return files;
        }

		/// <summary>
		/// This is to download file from the File Shares container using stream
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="shareName"></param>
		/// <param name="filePath"></param>
		/// <returns></returns>
		/// <exception cref="Exception">throw exception when unable to get file </exception>
		public async Task DownloadFileAsync(Stream stream, string shareName, string filePath)
		{
			try
			{
				var share = GetShareClient(shareName);
				var rootDir = TryGetRootDirectory(shareName, share);

				// filePath is resolved against the share root, so it may include directories.
				var file = rootDir.GetFileClient(filePath);
				// Checked up front so a missing file gets a readable message; the throw is caught
				// below and wrapped again, so callers find this text in the inner exception.
				if (!file.Exists())
				{
					throw new Exception($"File: {filePath} does not exist within the shares: {shareName}");
				}

				// The caller owns the stream; it is written from its current position and is
				// neither rewound nor closed here.
				var response = await file.DownloadAsync();
				await response.Value.Content.CopyToAsync(stream);

			}
			catch (Exception ex)
			{
				string msg = $"Failed to get/download file from FileShare: {shareName} File: {filePath}";
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}
		}

		/// <summary>
		/// This is to download file from the File Shares container using stream.
		/// It uses async call under the hood but it blocks until the downloading is complete
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="shareName"></param>
		/// <param name="filePath"></param>
		/// <returns></returns>
		/// <exception cref="Exception">throw exception when unable to get file </exception>
		[Obsolete("This DownloadFile( ) is Deprecated, please use GetDownloadFileInfo( ) instead.")]
		public void DownloadFile(Stream stream, string shareName, string filePath)
		{
			try
			{
				// Existence checks and the download are shared with GetDownloadFileInfo through
				// GetShareFileDownloadInfo; the copy here blocks until the whole content has been
				// read.
				var response = GetShareFileDownloadInfo(shareName, filePath);

				// Loads the stream with the content
				response.Content.CopyTo(stream);
			}
			catch (Exception ex)
			{
				string msg = $"Failed to Download file from FileShare: {shareName} File: {filePath}";
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}
		}

		/// <summary>
		/// Hands back the SDK download result instead of copying it, so the caller reads its
		/// Content stream. Lookup errors, including a missing file, are logged and rethrown
		/// wrapped.
		/// </summary>
		public ShareFileDownloadInfo GetDownloadFileInfo(string shareName, string filePath)
		{
			try
			{
				return GetShareFileDownloadInfo(shareName, filePath);
			}
			catch (Exception ex)
			{
				string errMsg = $"Failed to get GetDownloadFileInfo. FileShare: {shareName} File: {filePath}";
				_log.Error(errMsg, ex);
				throw new Exception(errMsg, ex);
			}
		}

		/// <summary>
		/// Deletes each path relative to the share root and maps it to whether a file was actually
		/// removed. A missing file is logged and recorded as false, because DeleteIfExists still
		/// runs and returns false. A per-file exception is logged and leaves that path out of the
		/// result; a duplicate path makes Add throw, so only its first outcome is kept. Only share
		/// or root failures escape, wrapped with the last path tried.
		/// </summary>
		public Dictionary<string, bool> DeleteFiles(string shareName, List<string> listOfFileFullPath)
		{
			// Tracks the current path only so the outer error message can name it; it stays empty
			// if the share lookup fails.
			string path = "";
			var results = new Dictionary<string, bool>();

			try
			{
				var share = GetShareClient(shareName);
				var rootDir = TryGetRootDirectory(shareName, share);

				foreach (var filepath in listOfFileFullPath)
				{
					try
					{
						path = filepath;
						var file = rootDir.GetFileClient(filepath);
						if (!file.Exists())
						{
							_log.Error($"Failed to Delete File from FileShares: {shareName} File fullpath {filepath} does not exists");
						}
						results.Add(filepath, file.DeleteIfExists());
					}
					catch (Exception fileEx)
					{
						_log.Error($"Failed to Delete File from FileShares: {shareName} File fullpath {filepath}", fileEx);
					}
				}

				return results;
			}
			catch (Exception ex)
			{
				string msg = $"Failed to Delete File from FileShares: {shareName}  File fullpath: {path}";
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}
		}

		/// <summary>
		/// Same contract as DeleteFiles, but the delete call is awaited; the existence check before
		/// it still runs synchronously.
		/// </summary>
		public async Task<Dictionary<string, bool>> DeleteFilesAsync(string shareName, List<string> listOfFileFullPath)
		{
			string filepath = "";
			var results = new Dictionary<string, bool>();

			try
			{
				var share = GetShareClient(shareName);
				var rootDir = TryGetRootDirectory(shareName, share);

				foreach (var path in listOfFileFullPath)
				{
					try
					{
						filepath = path;
						var file = rootDir.GetFileClient(path);
						if (!file.Exists())
						{
							_log.Error($"Failed to Delete File Async from Azure File Shares. File Share: {shareName} File fullpath {path} does not exists");
						}
						var response = await file.DeleteIfExistsAsync();
						results.Add(path, response.Value);
					}
					catch (Exception fileEx)
					{
						_log.Error($"Failed to Delete File Async from Azure File Shares. File Share: {shareName} File {path}", fileEx);
					}
				}

				return results;
			}
			catch (Exception ex)
			{
				string msg = $"failed to delete file from fileshare: {shareName}  fullpath: {filepath}";
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}
		}

		#endregion

		#region Azure Blob Containers

		/// <summary>
		/// Get a list of blobs in an Azure Blob Container
		/// </summary>
		/// <param name="blobContainerName">Azure Storage Account Blob Container</param>
		/// <param name="prefix">path to a blob</param>
		/// <returns></returns>
		public List<StorageBlob> ListBlobs(string blobContainerName, string prefix = null)
		{
			// Throws before any listing if the container does not exist.
			var blobContainmer = TryGetBlobContainer(blobContainerName);

			// Null, blank or "/" all mean the whole container. GetBlobs lists flat, so blobs in
			// every virtual folder under the prefix are returned.
			if (string.IsNullOrWhiteSpace(prefix) || prefix == "/")
			{
				prefix = "";
			}

			// ToList on the next line enumerates the whole pageable, so every matching blob is
			// fetched in this call.
			var blobList = blobContainmer.GetBlobs(prefix: prefix);

			return GetBlobsFromContainer(blobContainmer.Uri.AbsoluteUri, blobList.ToList());
		}

        /// <summary>
        /// Get a list of blobs in an Azure Blob Container
        /// </summary>
        /// <param name="blobContainerName">Azure Storage Account Blob Container</param>
        /// <param name="prefix">path to a blob</param>
        /// <returns></returns>
        public List<StorageBlob> ListBlobsWithPagination(string blobContainerName, string prefix, out int totalNumberOfItems, int numberOfItems = -1, int page = 1)
        {
            var blobContainmer = TryGetBlobContainer(blobContainerName);

            if (string.IsNullOrWhiteSpace(prefix) || prefix == "/")
            {
                prefix = "";
            }

            // All matching blobs are fetched before paging so totalNumberOfItems is exact; the
            // paging itself happens in memory.
            var blobsList = blobContainmer.GetBlobs(prefix: prefix).ToList();

            totalNumberOfItems = blobsList.Count();

            // Same rule as ListFilesWithPagination: any negative size returns everything,
            // otherwise page is 1-based, so size 25 with page 2 skips 25 and takes 25.
            if (numberOfItems > -1)
                blobsList = blobsList.Skip((page - 1) * numberOfItems).Take(numberOfItems).ToList();

            return GetBlobsFromContainer(blobContainmer.Uri.AbsoluteUri, blobsList);
        }

        /// <summary>
        /// Writes the blob's content into the caller's stream. A missing container or blob surfaces
        /// as the inner message of the wrapped exception.
        /// </summary>
        public void DownloadBlob(Stream stream, string blobContainerName, string path)
		{
			try
			{
				var blobClient = TryGetBlobContainer(blobContainerName).GetBlobClient(path);

                // An explicit check, so a missing blob fails with a message that names both the
                // blob and the container.
                if (!blobClient.Exists())
                {
                    throw new Exception("Blob: " + path + " does not exist within the Blob Container: " + blobContainerName);
                }

                blobClient.DownloadTo(stream);
			}
			catch (Exception ex)
			{
                string msg = $"Failed to get/download blob from BlobContainer: {blobContainerName} Path: {path}";
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}
		}

		/// <summary>
		/// Same flow as DownloadBlob, but the download is awaited; the existence checks still run
		/// synchronously.
		/// </summary>
		public async Task DownloadBlobAsync(Stream stream, string blobContainerName, string path)
		{
			try
			{
				var blobClient = TryGetBlobContainer(blobContainerName).GetBlobClient(path);

				if (!blobClient.Exists())
				{
					throw new Exception("Blob: " + path + " does not exist within the Blob Container: " + blobContainerName);
				}

				await blobClient.DownloadToAsync(stream);
			}
			catch (Exception ex)
			{
				string msg = $"Failed to get/download blob from BlobContainer: {blobContainerName} Path: {path}";
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}
		}

		/// <summary>
		/// Unlike DeleteFiles, a missing blob throws inside the per-item try, so it is logged and
		/// left out of the results rather than recorded as false. True means DeleteIfExists removed
		/// the blob. A duplicate path throws on Add and is logged, and only container lookup
		/// failures escape.
		/// </summary>
		public Dictionary<string, bool> DeleteBlobs(string blobContainerName, List<string> listOfPath)
		{
			string path = "";
			var results = new Dictionary<string, bool>();

			try
			{
				var blobContainer = TryGetBlobContainer(blobContainerName);

				foreach (var p in listOfPath)
				{
					path = p;
					try
					{
						var blobClient = blobContainer.GetBlobClient(p);

						if (!blobClient.Exists())
						{
							throw new Exception("Blob: " + p + " does not exist within the Blob Container: " + blobContainerName);
						}

						var response = blobClient.DeleteIfExists();

						results.Add(p, response);
					}
					catch (Exception execEx)
					{
                        _log.Error($"Failed to Delete blob from Blob Container: {blobContainerName} path {p}", execEx);
					}
				}

				return results;
			}
			catch (Exception ex)
			{
				string msg = $"Failed to delete blob from Blob Container: {blobContainerName} Path: {path}";
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}
		}

		#endregion


		#region Queue
		#region Queue Get Methods

		/// <summary>
		/// Lists every queue in the account and builds a separate client for each one to read its
		/// properties and peek its first message, so each queue costs several requests. A queue
		/// that fails is logged and skipped; only a failure to enumerate at all is rethrown.
		/// queueMessageEncoding selects Base64 for the per-queue clients.
		/// </summary>
		public List<Queue> GetQueues(bool queueMessageEncoding = false)
		{
			var queues = new List<Queue>();

			try
			{
				var client = new QueueServiceClient(connectionString);
				Pageable<QueueItem> queueItems = client.GetQueues();

				foreach (QueueItem queueItem in queueItems)
				{
					try
					{
						queues.Add(CreateLocalQueueFromQueueItem(queueMessageEncoding, queueItem));
					}
					catch (Exception queueEx)
					{
                        _log.Error($"Failed to Get Queue: {queueItem.Name}", queueEx);
					}
				}

				return queues;
			}
			catch (Exception ex)
			{
				string msg = "Failed to get queues.";
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}
		}

		/// <summary>
		/// Enumeration is asynchronous, but the per-queue work in CreateLocalQueueFromQueueItem
		/// still blocks.
		/// </summary>
		public async Task<List<Queue>> GetQueuesAsync(bool queueMessageEncoding = false)
		{
			var queues = new List<Queue>();

			try
			{
				var client = new QueueServiceClient(connectionString);
				AsyncPageable<QueueItem> queueItems = client.GetQueuesAsync();

				// The manual MoveNextAsync loop walks every page of queue items, as await foreach
				// would.
				var queueItemsEnumerator = queueItems.GetAsyncEnumerator();

				while (await queueItemsEnumerator.MoveNextAsync())
				{
					var queueItem = queueItemsEnumerator.Current;

					try
					{
						queues.Add(CreateLocalQueueFromQueueItem(queueMessageEncoding, queueItem));
					}
					catch (Exception queueEx)
					{
						_log.Error($"Failed to Get Queue: {queueItem.Name}", queueEx);
					}
				}

				return queues;
			}
			catch (Exception ex)
			{
				string msg = "Failed to get Queues Async.";
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}
		}

		public Queue GetQueue(string queueName, bool queueMessageEncoding = false)
		{
			Queue queue;

			try
			{
				// The client uses the lowercased name, but Name below keeps the caller's string,
				// so the two can differ in case.
				var queueClient = TryGetQueueClientWithMessageEncodingOption(queueName, out int maxMessagesCountToPeekOrReceive, queueMessageEncoding);

				var queueProperties = GetQueuePropertiesValue(queueClient);

				queue = new Queue
				{
					Name = queueName,
					Length = queueProperties.ApproximateMessagesCount,
					EncodeMessage = queueMessageEncoding,
					Metadata = queueProperties.Metadata,
					Uri = queueClient.Uri
				};

				// Peeks only when the approximate count is positive; for an empty queue the
				// first-message times stay unset.
				SetFirstMessageInQueueDateTimeOffsetDetails(queue, queueClient, queueProperties.ApproximateMessagesCount);

			}
			catch (Exception ex)
			{
				string msg = $"Failed to get Queue: {queueName}";
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}

			return queue;
		}

		/// <summary>
		/// Peeks without changing message visibility, at most 32 messages. A requested count below
		/// 32 lowers the batch (5 peeks 5), while a null or larger count stays at 32 (50 peeks 32).
		/// An approximate count of zero skips the call and returns an empty list.
		/// </summary>
		public List<Message> PeekQueueMessages(string queueName, int? messagesCountToPeek = null)
		{
			var messages = new List<Message>();

			try
			{
				var queueClient = TryGetQueueClient(queueName.ToLower(), out int maxMessagesCountToPeekOrReceive);

				var queueProperties = GetQueuePropertiesValue(queueClient);
				if (queueProperties.ApproximateMessagesCount > 0)
				{
					if (messagesCountToPeek != null && messagesCountToPeek < maxMessagesCountToPeekOrReceive)
					{
						maxMessagesCountToPeekOrReceive = (int)messagesCountToPeek;
					}

					var peekedMessages = queueClient.PeekMessages(maxMessagesCountToPeekOrReceive);

					messages = ConvertQueuePeekedMessagesToLocalMessages(peekedMessages.Value.ToList());
				}
			}
			catch (Exception ex)
			{
				string msg = "Failed to Peek Queue messages for " + queueName;
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}

			return messages;
		}

		/// <summary>
		/// Receives rather than peeks, so the returned messages become invisible to other consumers
		/// for the service's default visibility timeout; they are not deleted here. Counts are
		/// capped and clamped as in PeekQueueMessages.
		/// </summary>
		public List<ReceivedMessage> ReceiveQueueMessages(string queueName, int? messagesCountToReceive = null)
		{
			var receivedMessages = new List<ReceivedMessage>();

			try
			{
				var queueClient = TryGetQueueClient(queueName.ToLower(), out int maxMessagesCountToPeekOrReceive);

				var queueProperties = GetQueuePropertiesValue(queueClient);
				if (queueProperties.ApproximateMessagesCount > 0)
				{
					if (messagesCountToReceive != null && messagesCountToReceive < maxMessagesCountToPeekOrReceive)
					{
						maxMessagesCountToPeekOrReceive = (int)messagesCountToReceive;
					}

					var receiveMessages = queueClient.ReceiveMessages(maxMessagesCountToPeekOrReceive);

					receivedMessages = ConvertQueueReceivedMessagesToLocalReceivedMessages(receiveMessages.Value.ToList());
				}
			}
			catch (Exception ex)
			{
				var msg = "Failed to Peek Queue messages for " + queueName;
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}

			return receivedMessages;
		}

		/// <summary>
		/// Paging can only reach the first 32 messages, because at most 32 are peeked and Skip/Take
		/// work on that batch. With size 10, page 1 gives items 0-9, page 4 gives 30-31, and page 5
		/// is empty. totalNumberOfItems is the approximate count and may be larger than what paging
		/// can return. A size or page of zero or less returns the whole peeked batch.
		/// </summary>
		public List<Message> PeekQueueMessagesWithPagination(string queueName, out int totalNumberOfItems, int numberOfItems = -1, int page = 1)
		{
			var messages = new List<Message>();

			try
			{
				var queueClient = TryGetQueueClient(queueName.ToLower(), out int maxMessagesCountToPeekOrReceive);

				var queueProperties = GetQueuePropertiesValue(queueClient);

				totalNumberOfItems = queueProperties.ApproximateMessagesCount;

				if (totalNumberOfItems > 0)
				{

					// Lowers the peek size to the approximate count when fewer than 32 messages
					// are reported.
					if (totalNumberOfItems < maxMessagesCountToPeekOrReceive)
					{
						maxMessagesCountToPeekOrReceive = totalNumberOfItems;
					}

					if (numberOfItems > 0 && page > 0)
					{
						messages = ConvertQueuePeekedMessagesToLocalMessages(queueClient.PeekMessages(maxMessagesCountToPeekOrReceive).Value.Skip(numberOfItems * (page - 1)).Take(numberOfItems).ToList());
					}
					else
					{
						messages = ConvertQueuePeekedMessagesToLocalMessages(queueClient.PeekMessages(maxMessagesCountToPeekOrReceive).Value.ToList());
					}
				}

			}
			catch (Exception ex)
			{
				var msg = "Failed to Peek queue messages with Pagination for " + queueName;
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}

			return messages;
		}

		/// <summary>
		/// Searches only the first 32 peeked messages, matching ids with Generic.Strings.Compare,
		/// so a message further back is reported as not found. Peeking leaves the message in the
		/// queue.
		/// </summary>
		public void DownloadQueueMessage(Stream stream, string queueName, string messageId)
		{
			try
			{
				var queueClient = TryGetQueueClient(queueName.ToLower(), out int maxMessagesCountToPeekOrReceive);

				var allPeekedMessages = queueClient.PeekMessages(maxMessagesCountToPeekOrReceive);

				var message = allPeekedMessages.Value.FirstOrDefault(msg => Generic.Strings.Compare(msg.MessageId, messageId));

				// Thrown inside the try, so the caller gets this text again as the inner exception
				// of an outer one with the same message.
				if (message == null)
				{
					var msg = $"Failed to Download message from Queue: {queueName}  MessageId: {messageId}";
					_log.Error(msg);
					throw new Exception(msg);
				}

				// The body bytes are copied as the client returns them; this client uses default
				// options, so no Base64 decoding is applied.
				var temp = new MemoryStream(message.Body.ToArray());

				temp.CopyTo(stream);

			}
			catch (Exception ex)
			{
				var msg = $"Failed to Download message from Queue: {queueName}  MessageId: {messageId}";
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}
		}

		#endregion

		#region Queue Delete Methods

		/// <summary>
		/// Single-id convenience over DeleteQueueMessages, with the same result shape.
		/// </summary>
		public Dictionary<string, bool> DeleteQueueMessage(string queueName, string messageId)
		{
			return DeleteQueueMessages(queueName, new List<string> { messageId });
		}

		/// <summary>
		/// Deleting needs a pop receipt, which only receiving supplies, so this receives one batch
		/// of up to 32 messages and deletes those whose ids match. Ids not in that batch map to
		/// false.
		/// </summary>
		public Dictionary<string, bool> DeleteQueueMessages(string queueName, List<string> listOfMessagsIds)
		{
			var messageId = "";
			var results = new Dictionary<string, bool>();

			try
			{
				var queueClient = TryGetQueueClient(queueName.ToLower(), out int maxMessagesCountToPeekOrReceive);

				// The 1-second visibility timeout makes received but unmatched messages visible
				// again almost at once.
				var receiveMessages = queueClient.ReceiveMessages(maxMessagesCountToPeekOrReceive, TimeSpan.FromSeconds(1)).Value;

				foreach (var msgId in listOfMessagsIds)
				{
					messageId = msgId;
					try
					{
						var message = receiveMessages.FirstOrDefault(msg => Generic.Strings.Compare(msg.MessageId, msgId));

						if (message != null)
						{
							queueClient.DeleteMessage(message.MessageId, message.PopReceipt);
							results.Add(msgId, true);
						}
						else
						{
							results.Add(msgId, false);
						}

					}
					catch (Exception exe)
					{
						// A failed delete or a duplicate id is logged and left out of the results.
						_log.Error($"Failed to delete messages from Queue: {queueName} MessageId: {messageId}", exe);
					}
				}
			}

			catch (Exception ex)
			{
				var msg = $"Failed to delete messages from Queue: {queueName}.";
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}

			return results;
		}

		#endregion Queue Delete Methods


		#region Queue Create & Update Methods

		/// <summary>
		/// When options is given it replaces the default client options, for example to
		/// Base64-encode the text. A null visibilityTimeout or timeToLive leaves the service
		/// defaults in place.
		/// </summary>
		public SendReceipt SendMessageToQueue(string queueName, string message, TimeSpan? visibilityTimeout = null, TimeSpan? timeToLive = null, QueueClientOptions options = null)
		{
			try
			{
				var queueClient = TryGetQueueClient(queueName.ToLower(), out int maxMessagesCountToPeekOrReceive, options);

				var results = queueClient.SendMessage(message, visibilityTimeout, timeToLive);

				return results;
			}
			catch (Exception ex)
			{
				var msg = $"Failed to Post messages to Queue: {queueName}.";
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}
		}

		/// <summary>
		/// Same as SendMessageToQueue, but the send is awaited; the queue existence check still
		/// blocks.
		/// </summary>
		public async Task<SendReceipt> SendMessageToQueueAsync(string queueName, string message, TimeSpan? visibilityTimeout = null, TimeSpan? timeToLive = null, QueueClientOptions options = null)
		{
			try
			{
				var queueClient = TryGetQueueClient(queueName.ToLower(), out int maxMessagesCountToPeekOrReceive, options);

				var results = await queueClient.SendMessageAsync(message, visibilityTimeout, timeToLive);

				return results;
			}
			catch (Exception ex)
			{
				var msg = $"Failed to Post messages to Queue: {queueName}.";
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}
		}

		/// <summary>
		/// Removes every message in the queue and returns the raw service response.
		/// </summary>
		public Response ClearMessagesFromQueue(string queueName)
		{
			try
			{
				var queueClient = TryGetQueueClient(queueName.ToLower(), out int maxMessagesCountToPeekOrReceive);

				var results = queueClient.ClearMessages();

				return results;
			}
			catch (Exception ex)
			{
				var msg = $"Failed to Clear messages from Queue: {queueName}.";
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}
		}

		public async Task<Response> ClearMessagesFromQueueAsync(string queueName)
		{
			try
			{
				var queueClient = TryGetQueueClient(queueName.ToLower(), out int maxMessagesCountToPeekOrReceive);

				var results = await queueClient.ClearMessagesAsync();

				return results;
			}
			catch (Exception ex)
			{
				var msg = $"Failed to Clear messages async from Queue: {queueName}.";
				_log.Error(msg, ex);
				throw new Exception(msg, ex);
			}
		}	
		#endregion Queue Create & Update Methods
		#endregion Queue

		#region Azure Storage Account Helper Methods


		/// <summary>
		/// Shared by DownloadFile and GetDownloadFileInfo. It does no logging or wrapping itself,
		/// so direct callers get the raw exception.
		/// </summary>
		public ShareFileDownloadInfo GetShareFileDownloadInfo(string shareName, string filePath)
		{
			var share = GetShareClient(shareName);
			var rootDir = TryGetRootDirectory(shareName, share);

			var file = rootDir.GetFileClient(filePath);
			if (!file.Exists())
			{
				throw new Exception($"File: {filePath} does not exist within the File share: {shareName}");
			}

			return file.Download();
		}

		/// <summary>
		/// Share names are lowercased here, so callers may pass any case.
		/// </summary>
		private ShareClient GetShareClient(string shareName)
		{
			return new ShareClient(connectionString, shareName.ToLower());
		}

		/// <summary>
		/// This is how the file-share methods detect a missing share before touching any path.
		/// </summary>
		private static ShareDirectoryClient TryGetRootDirectory(string shareName, ShareClient shareClient)
		{
			var directory = shareClient.GetRootDirectoryClient();

			if (!directory.Exists())
			{
				throw new Exception($"Root File Shares: {shareName} does not exist.");
			}

			return directory;
		}

		/// <summary>
		/// Depth-first walk: files in this directory are added in listing order, and each
		/// sub-directory's files are spliced in where that sub-directory appears. shareName must
		/// already be lowercased, because it is passed straight to ShareFileClient.
		/// </summary>
		private List<StorageFile> GetDirectoryFiles(string shareName, ShareDirectoryClient directory)
		{
			var folderList = new List<StorageFile>();

			if (directory.Exists())
			{
				foreach (var file in directory.GetFilesAndDirectories())
				{

					if (!file.IsDirectory)
					{
						try
						{
							// One properties request per file, so large trees make many round
							// trips.
							var sharefileClient = new ShareFileClient(connectionString, shareName, $"{directory.Path}/{file.Name}");
							var shareFileProperties = sharefileClient.GetProperties();

							// These MinValue defaults and the empty metadata remain when the
							// properties carry nothing better.
							DateTimeOffset? lastModified = DateTimeOffset.MinValue;
							DateTimeOffset? createDate = DateTimeOffset.MinValue;
							Dictionary<string, string> metaData = new Dictionary<string, string>();

							if (shareFileProperties != null)
							{
								lastModified = shareFileProperties.Value.LastModified;

								if (shareFileProperties.Value.Metadata != null)
								{
									metaData = shareFileProperties.Value.Metadata.ToDictionary(x => x.Key, x => x.Value);
								}
							}

							// When SMB properties are present, their last-written and creation
							// times override LastModified and CreateDate.
							FileSmbProperties smbProperties = shareFileProperties.Value.SmbProperties;
							if (smbProperties != null)
							{
								lastModified = smbProperties.FileLastWrittenOn;
								createDate = smbProperties.FileCreatedOn;
							}
							else
							{
								_log.Warn("SmbProperties is null");
							}

							var folder = new StorageFile()
							{
								Name = file.Name,
								Uri = sharefileClient.Uri,
								LastModifiedDate = lastModified.Value,
								CreateDate = createDate.HasValue ? createDate.Value : DateTimeOffset.MinValue,
								MetaData = metaData,
								ShareName = sharefileClient.ShareName,
								Path = sharefileClient.Path,
								Length = file.FileSize ?? 0
							};

							folderList.Add(folder);
						}
						catch
						{
							// A file whose properties cannot be read is logged as a warning and
							// left out, so the rest of the listing still completes.
							_log.Warn($"Failed to get File properties from share: {shareName} File {file.Name}");
						}
					}
					else
					{
						// Recurses with a client for the child directory and appends its files to
						// this level's list.
						folderList.AddRange(GetDirectoryFiles(shareName, directory.GetSubdirectoryClient(file.Name)));
					}
				}
			}
			else
			{
				// Reached when the requested directory is missing; the message names the share
				// only.
				throw new Exception("FileShares: " + shareName + " does not exist.");
			}

			return folderList;
		}

		/// <summary>
		/// Container names are used as given, not lowercased the way share and queue names are.
		/// </summary>
		private BlobContainerClient TryGetBlobContainer(string blobContainerName)
		{
			var blobContainerClient = new BlobContainerClient(connectionString, blobContainerName);
			if (!blobContainerClient.Exists())
			{
				throw new Exception("Blob Container: " + blobContainerName + " does not exist.");
			}

			return blobContainerClient;
		}

		private List<StorageBlob> GetBlobsFromContainer(string containerUri, List<BlobItem> blobResults)
		{
			var blobList = new List<StorageBlob>();

			// Null or empty input returns an empty list rather than throwing.
			if (blobResults == null || blobResults.Count() == 0)
			{
				return blobList;
			}

			foreach (var blob in blobResults)
			{
				var blobLength = new long?(0);
				DateTimeOffset? lastModified = DateTimeOffset.MinValue;
				DateTimeOffset? createDate = DateTimeOffset.MinValue;
				string blobType = "";

				// Without properties, the length stays 0, the dates stay MinValue and the type
				// stays empty.
				if (blob.Properties != null)
				{
					blobLength = blob.Properties.ContentLength;
					lastModified = blob.Properties.LastModified;
					createDate = blob.Properties.CreatedOn;
					blobType = blob.Properties.BlobType.ToString();
				}

				// Keeps the text after the last slash, so "reports/q1/a.csv" gives "a.csv" and a
				// name without slashes comes back whole. ${1} is the filename group, the only
				// capturing group.
				string name = Regex.Match(blob.Name, @"(?:.*\/)?(?<filename>.*)").Result("${1}");

				blobList.Add(new StorageBlob()
				{
					FullName = blob.Name,
					Name = name,
					Uri = GetBlobUrl(containerUri, blob),
					LastModifiedDate = lastModified.Value,
					CreateDate = createDate.Value,
					Type = blobType,
					Length = blobLength.Value
				});

			}

			return blobList;
		}

		private Uri GetBlobUrl(string containerUri, BlobItem blob)
		{
			// Url.Combine joins with exactly one slash, so a trailing slash on the container URI
			// does not matter; slashes in the blob name stay in the path.
			return new Uri(Url.Combine(containerUri, blob.Name));
		}

		#endregion
		#region Queue Helper Methods
		
		/// <summary>
		/// Pins the service version and picks Base64 or no message encoding; with Base64 the client
		/// encodes sent text and decodes received text.
		/// </summary>
		private QueueClient TryGetQueueClientWithMessageEncodingOption(string queueName, out int maxMessagesCountToPeekOrReceive, bool queueMessageEncoding = false)
		{
			maxMessagesCountToPeekOrReceive = 32; //32 is the maximum number of messages that can be peeked or received at a time

			var options = new QueueClientOptions((QueueClientOptions.ServiceVersion.V2023_11_03))
			{
				MessageEncoding = queueMessageEncoding ? QueueMessageEncoding.Base64
				: QueueMessageEncoding.None
			};

			var queueClient = new QueueClient(connectionString, queueName.ToLower(), options);

			if (!queueClient.Exists())
			{
				throw new Exception("Queue: " + queueName + " does not exist.");
			}

			return queueClient;
		}

		/// <summary>
		/// Builds the model through a second, encoding-aware client because a QueueItem by itself
		/// carries no count, metadata or message times.
		/// </summary>
		private Queue CreateLocalQueueFromQueueItem(bool queueMessageEncoding, QueueItem queueItem)
		{
			var queueClient = TryGetQueueClientWithMessageEncodingOption(queueItem.Name, out int maxMessagesCountToPeekOrReceive, queueMessageEncoding);

			var queueProperties = GetQueuePropertiesValue(queueClient);

			int approximateMessagesCount = 0;
			Dictionary<string, string> metadata = new Dictionary<string, string>();
			// A null properties value leaves the length at 0 and the metadata empty.
			if (queueProperties != null)
			{
				approximateMessagesCount = queueProperties.ApproximateMessagesCount;
				if (queueProperties.Metadata != null)
				{
					metadata = queueProperties.Metadata.ToDictionary(x => x.Key, x => x.Value);
				}
			}

			var queue = new Queue()
			{
				Name = queueClient.Name,
				Length = approximateMessagesCount,
				EncodeMessage = queueMessageEncoding,
				Metadata = metadata,
				Uri = queueClient.Uri
			};

			SetFirstMessageInQueueDateTimeOffsetDetails(queue, queueClient, queueProperties.ApproximateMessagesCount);

			return queue;
		}

		/// <summary>
		/// A null options value keeps the SDK defaults. The name is lowercased again here, so the
		/// result is the same whether or not callers already lowercased it.
		/// </summary>
		private QueueClient TryGetQueueClient(string queueName, out int maxMessagesCountToPeekOrReceive, QueueClientOptions options = null)
		{
			maxMessagesCountToPeekOrReceive = 32; //32 is the maximum number of messages that can be peeked or received at a time

			QueueClient queueClient;
			if (options == null)
			{
				queueClient = new QueueClient(connectionString, queueName.ToLower());
			}
			else
			{
				queueClient = new QueueClient(connectionString, queueName.ToLower(), options);
			}			

			if (!queueClient.Exists())
			{
				throw new Exception("Queue: " + queueName + " does not exist.");
			}

			return queueClient;
		}

		/// <summary>
		/// A blocking call. ApproximateMessagesCount is the service's estimate, so a later peek can
		/// still find nothing.
		/// </summary>
		private static QueueProperties GetQueuePropertiesValue(QueueClient queueClient)
		{
			return queueClient.GetProperties().Value;
		}

		/// <summary>
		/// The peek can return no message if the queue drained after the count was read, hence the
		/// null-conditional reads.
		/// </summary>
		private static void SetFirstMessageInQueueDateTimeOffsetDetails(Queue queue, QueueClient queueClient, int approximateMessagesCount)
		{
			if (approximateMessagesCount > 0)
			{
				var peekMessageResponse = queueClient.PeekMessage();

				if (peekMessageResponse != null)
				{
					queue.FirstMessageInsertionTime = peekMessageResponse.Value?.InsertedOn;
					queue.FirstMessageExpirationTime = peekMessageResponse.Value?.ExpiresOn;
				}
			}
		}

		/// <summary>
		/// Length is the body size in bytes, and 0 for a null body. A message that fails to convert
		/// is logged and dropped, and the rest are kept.
		/// </summary>
		private static List<Message> ConvertQueuePeekedMessagesToLocalMessages(List<PeekedMessage> queueMessages)
		{
			var messages = new List<Message>();

			foreach (var msg in queueMessages)
			{
				try
				{
					int length = 0;
					if (msg.Body != null)
					{
						length = msg.Body.ToArray().Length;
					}
					messages.Add(new Message()
					{
						Id = msg.MessageId,
						Length = length,
						FirstMessageExpirationTime = msg.ExpiresOn,
						FirstMessageInsertionTime = msg.InsertedOn
					});
				}
				catch (Exception ex)
				{
					_log.Error($"Failed to Peek message {msg.MessageId} from Queue.", ex);
				}
			}

			return messages;
		}

		/// <summary>
		/// Same conversion as for peeked messages, but it also carries MessageText as Body, which
		/// the peek model has no field for.
		/// </summary>
		private List<ReceivedMessage> ConvertQueueReceivedMessagesToLocalReceivedMessages(List<QueueMessage> receivedMessages)
		{
			var messages = new List<ReceivedMessage>();

			foreach (var msg in receivedMessages)
			{
				try
				{
					int length = 0;
					if (msg.Body != null)
					{
						length = msg.Body.ToArray().Length;
					}
					messages.Add(new ReceivedMessage()
					{
						Id = msg.MessageId,
						Length = length,
						FirstMessageExpirationTime = msg.ExpiresOn,
						FirstMessageInsertionTime = msg.InsertedOn,
						Body = msg.MessageText
					});
				}
				catch (Exception ex)
				{
					_log.Error($"Failed to Received message {msg.MessageId} from Queue.", ex);
				}
			}
			return messages;
		}

		

		#endregion
	}
}
