/*
 * Reads files from a URL or from local disk and copies a file into a persistent directory,
 * spreading the byte work over several frames. Both are coroutines. CopyFileToPersistentDataPath
 * runs ReadFileAsync through CoroutineUtil and waits for its callback. It then writes the bytes in
 * chunks of byteOperationEveryFrame, yielding to the end of the frame after each chunk.
 */
using UnityEngine;
using System.Collections;
using System. IO;
using System;
using Telnenex.SailCraft.Common;
using Logger = LoggerSingleton<AppLogger>;

namespace Telnenex.SailCraft.Utils
{
	public class FileUtils
	{
		public static ThreadPriority threadPriority;

		/// <summary>
		/// 每帧最大读取的字节数
		/// </summary>
		public static int byteOperationEveryFrame = 128 * 1024;

		/// <summary>
		/// 从Streaming Assets Path读取磁盘上的文件并复制到Persistent Data Path指定的路径中
		/// </summary>
		/// <returns>The file to persistent data path.</returns>
		/// <param name="streamingAssetsPath">Streaming assets path.</param>
		/// <param name="persistentDataPath">Persistent data path.</param>
		/// <param name="onFinished">On finished.</param>
		public static IEnumerator CopyFileToPersistentDataPath (string streamingAssetsPath, string persistentDataPath, Action onFinished)
		{
			byte[] bytes = null;
			// The callback keeps the data only on success, so bytes stays null after any failed
			// read.
			yield return CoroutineUtil.Instance.StartCoroutine (ReadFileAsync (streamingAssetsPath, (result, data) => {
				if (result) {
					bytes = data;
				} 
			}));

			if (bytes != null) {
				var filename = Path.GetFileName (streamingAssetsPath);
				// The target takes the source's file name inside persistentDataPath; File.Create
				// creates it or overwrites an existing one.
				using (FileStream fs =File.Create (Path.Combine (persistentDataPath, filename))) {
					if (fs != null) {
						var offset = 0;
						var length = 0;
						while (offset < bytes. Length) {
							length = bytes. Length - offset;
							// Chunks are capped at byteOperationEveryFrame: a 300 KB file at 128
							// KB takes three frames, writing 128, 128 and 44 KB.
							if (length > byteOperationEveryFrame) {
								length = byteOperationEveryFrame;
							}
							fs.Write (bytes, offset, length);
							offset += byteOperationEveryFrame;
							yield return new WaitForEndOfFrame ();
						}
						fs.Close ();
						Logger.Info("Copy file '{0}' success to '{1}", streamingAssetsPath, persistentDataPath);
					} else {
						Logger.Error ("Can not open file : " + streamingAssetsPath);
					}
				}
			} else {
				Logger.Error ("Can not read file:{0}", streamingAssetsPath);
			}

			// Runs after failure as well as success, so it does not signal that the copy worked.
			if (onFinished != null) {
				onFinished ();
			}
		}

		/// <summary>
		/// 非阻塞的方式读取文件
		/// </summary>
		/// <returns>The file async.</returns>
		/// <param name="url">URL.</param>
		/// <param name="onFinished">On finished.</param>
		public static IEnumerator ReadFileAsync(string url, Action<bool /* result */, byte[] /*file content */  > onFinished)
		{   
			byte[] content = null;
			bool readFileSuccess = false;

			// Any path containing "://" is fetched with WWW at low priority and polled once per
			// frame.
			if (url.Contains ("://")) {
				WWW www = new WWW(url);
				www. threadPriority = ThreadPriority. Low;

				while (!www. isDone) {
					yield return new WaitForEndOfFrame ();
				}

				// On a WWW error the callback receives false and null content.
				if (!string.IsNullOrEmpty (www.error)) {
					yield return null;
					readFileSuccess = false;
				} else {
					content = www.bytes;
					readFileSuccess = true;
				}
			} else if (File.Exists (url)) {
				// Existing local paths are read chunk by chunk into one buffer sized to the file;
				// a path that is neither a URL nor an existing file reaches the callback as false
				// and null.
				using (FileStream fs = File.OpenRead (url)) {
					if (fs != null) {
						int fileLength = Convert.ToInt32(fs.Length);
						content = new byte[fileLength];

						var offset = 0;
						var length = 0;
						// Reused chunk buffer, copied into content at the running offset.
						byte[] bytes = new byte[byteOperationEveryFrame];
						while (offset < fs. Length) {
							length = fileLength - offset;

							if (length > byteOperationEveryFrame) {
								length = byteOperationEveryFrame;
							}
							
							fs.Read (bytes, 0, length);
							Array. Copy (bytes, 0, content, offset, length);

							offset += byteOperationEveryFrame;
							yield return new WaitForEndOfFrame ();
						}
						fs.Dispose ();
						fs.Close ();
						readFileSuccess = true;
					} else {
						Logger.Error ("Can not open file : " + url);
					}
				}
			}

			// Reached once at the end of every branch.
			if (onFinished != null) {
				onFinished (readFileSuccess, content);
			}
		}
	}
}
