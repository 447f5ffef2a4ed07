/*
 * Runs a list of download tasks one after another, each on a thread-pool thread through its own
 * FileDownloader. The constructor starts the first task. DownloadCallback records a DownloadResult
 * only for the task whose index matches currentTaskIndex, writes a successful 200 body to the
 * task's fileName when one is given, and optionally traces it to temp files. It then advances the
 * index and starts the next task. currentTaskIndex reaching tasks.Count marks the queue finished
 * for GetProgress and GetResults, and Abort jumps it straight there.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Threading;
using System.Xml;

namespace Simbox.Client
{
	/// <summary>
	/// Download a list of files in a queue
	/// </summary>
	internal sealed class FileDownloaderQueue
	{
		/// <summary>
		/// State is an index to the current queued task
		/// </summary>
		private class StateIndex
		{
			public int index;
			public StateIndex(int index)
			{
				this.index = index;
			}
		}

		public struct DownloadTaskQueue
		{
			public FileDownloader.DownloadTask task;
			public string taskName;
			/// <summary>
			/// An empty or null fileName keeps the downloaded bytes in the result instead of
			/// writing them to disk.
			/// </summary>
			public string fileName;

			public void asXml(XmlWriter w)
			{
				w.WriteStartElement("DownloadTaskQueue");
				task.asXml(w);
				w.WriteElementString("taskName", taskName);
				w.WriteElementString("fileName", fileName);
				w.WriteEndElement();
			}
		}
		public struct DownloadResult
		{
			public DownloadTaskQueue task;
			public byte[] content;
			public FileDownloader.Result result;
			public Exception ex;
			public string contentType;
			public HttpStatusCode statusCode;

			public void asXml(XmlWriter w)
			{
				w.WriteStartElement("DownloadResult");
				task.asXml(w);
				w.WriteElementString("content", content == null ? "null" : content.Length.ToString());
				w.WriteElementString("result", result.ToString());
				// A null exception writes an empty element.
				w.WriteElementString("ex", ex == null ? null : ex.ToString());
				w.WriteElementString("contentType", contentType);
				w.WriteElementString("statusCode", statusCode.ToString());
				w.WriteEndElement();
			}
		}

		public delegate void FileDownloaded(object sender, FileDownloadEventArg e);

		public event FileDownloaded OnFileDownloaded;

		private FileDownloader fileDownloader;
		private List<DownloadTaskQueue> tasks;
		private int currentTaskIndex;
		private List<DownloadResult> results;

		/// <summary>
		/// An empty list starts nothing; the queue is finished at once, and GetResults returns an
		/// empty list.
		/// </summary>
		public FileDownloaderQueue(List<DownloadTaskQueue> tasks)
		{
			this.tasks = tasks;
			currentTaskIndex = 0;
			results = new List<DownloadResult>();
			if (currentTaskIndex != tasks.Count)
				Start();
		}

		/// <summary>
		/// The index is moved first, so the Aborted report from downloader.Abort fails the index
		/// check in DownloadCallback and adds no result. GetResults then returns only the tasks
		/// that completed.
		/// </summary>
		public void Abort()
		{
			currentTaskIndex = tasks.Count;
			FileDownloader downloader = fileDownloader;
			if (downloader != null)
				downloader.Abort();
		}

		/// <summary>
		/// Get download progress
		/// </summary>
		/// <param name="taskIndex">index of current task</param>
		/// <param name="currentTaskName">name of current task</param>
		/// <returns>true if finished</returns>
		public bool GetProgress(out int taskIndex, out string currentTaskName)
		{
			// Equals the number of tasks already recorded.
			taskIndex = currentTaskIndex;
			if (currentTaskIndex >= tasks.Count)
			{
				currentTaskName = "";
				return true;
			}
			currentTaskName = tasks[currentTaskIndex].taskName;
			return false;
		}
		
		/// <summary>
		/// Get download results
		/// </summary>
		/// <returns>all task results or null if not finished</returns>
		public List<DownloadResult> GetResults()
		{
			return currentTaskIndex >= tasks.Count ? results : null;
		}

		/// <summary>
		/// Start downloading next task
		/// </summary>
		private void Start()
		{
			DownloadTaskQueue currentTask = tasks[currentTaskIndex];
			// A new StateIndex for each task ties later reports to this index.
			fileDownloader = new FileDownloader(new StateIndex(currentTaskIndex), currentTask.task, DownloadCallback);
			// Seconds are converted to the milliseconds FileDownloader uses, so 60 becomes 60000.
			fileDownloader.Timeout = Config.DownloadTimeoutSeconds * 1000;
			// FileDownloader.Start writes the request body synchronously, so running it on the
			// pool keeps the constructor and DownloadCallback from blocking.
			ThreadPool.QueueUserWorkItem(ThreadStart, fileDownloader);
		}

		private static void ThreadStart(object fileDownloader)
		{
			((FileDownloader)fileDownloader).Start();
		}

		/// <summary>
		/// Called when file has been downloaded
		/// </summary>
		private void DownloadCallback(Object stateObject, FileDownloader.Result result, Exception ex, byte[] content, string contentType, HttpStatusCode statusCode)
		{
			StateIndex state = stateObject as StateIndex;
			if (state != null && state.index == currentTaskIndex)
			{
				DownloadResult taskResult;
				taskResult.task = tasks[currentTaskIndex];
				taskResult.result = result;
				taskResult.ex = ex;

				taskResult.content = null;
				taskResult.contentType = contentType;
				taskResult.statusCode = statusCode;

				String filename = taskResult.task.fileName;
				// Failures, including those with status 0, and success codes other than 200 keep
				// the body in memory. A body written to a file leaves content null in the result.
				if (String.IsNullOrEmpty(filename) || (statusCode != HttpStatusCode.OK))
				{
					taskResult.content = content;
				}
				else
				{
					if (result == FileDownloader.Result.Succeeded)
					{
						try
						{
							using (FileStream writer = new FileStream(filename, FileMode.Create))
							{
								// content is non-null here because Succeeded always carries the
								// received bytes.
								writer.Write(content, 0, content.Length);
							}

							if (OnFileDownloaded != null)
								OnFileDownloaded(this, new FileDownloadEventArg { Filename = filename, result = Result.Ok });

						}
						catch (Exception e)
						{
							taskResult.ex = new ApplicationException(String.Format("Failed writing to file '{0}'", filename), e);
							taskResult.result = FileDownloader.Result.Exception;

							if (OnFileDownloaded != null)
								OnFileDownloaded(this, new FileDownloadEventArg { Filename = filename, result = Result.DownloadFailed });

						}
					}
				}
				results.Add(taskResult);

				traceResult(taskResult);
				
				// The next task starts from inside this callback, on the thread of the completed
				// download.
				// An Abort that ran during this callback has already moved the index to the end,
				// so the increment can pass it.
				++currentTaskIndex;
				if (currentTaskIndex >= tasks.Count)
				{
					// We're done
					fileDownloader = null;
				}
				else
				{
					Start();
				}
			}
		}

		/// <summary>
		/// When tracing is on, writes the result description, any request body, and any in-memory
		/// response body to a "simbox" folder under the temp path. Each file name starts with the
		/// same UTC timestamp, so two results in the same millisecond overwrite each other. Bodies
		/// already saved to fileName have null content and are not traced.
		/// </summary>
		private void traceResult(DownloadResult result)
		{
			if (Config.TraceWebRequests)
			{
				string datetime = DateTime.Now.ToUniversalTime().ToString("yyyyMMdd-HHmmss-fff");
				String responseDirectory = Path.Combine(Path.GetTempPath(), "simbox");
				if (!Directory.Exists(responseDirectory))
					Directory.CreateDirectory(responseDirectory);

				//write out request
				using (var taskFile = new FileStream(Path.Combine(responseDirectory, datetime + "_task.xml"), FileMode.Create))
				{
					using (XmlWriter w = XmlWriter.Create(taskFile, Simbox.Util.DefaultXmlWriterSettings))
					{
						result.asXml(w);
					}
				}

				if (result.task.task.sendStream != null)
				{
					var ms = result.task.task.sendStream;
					using (var sendFile = new FileStream(Path.Combine(responseDirectory, datetime + "_request.xml.cy8"), FileMode.Create))
					{
						sendFile.Write(ms.GetBuffer(), 0, (int)ms.Length);
					}
				}

				if (result.content != null && result.content.Length > 0)
				{
					// Uses the task file's extension without its dot, so "data.zip" gives "zip";
					// without a file name a fixed default is used.
					String extension = String.IsNullOrEmpty(result.task.fileName)
						? "xml.cy8"
						: Path.GetExtension(result.task.fileName).TrimStart('.');
					using (var responseFile = new FileStream(Path.Combine(responseDirectory, datetime + "_resopnse." + extension), FileMode.Create))
					{
						responseFile.Write(result.content, 0, result.content.Length);
					}
				}
			}
		}
	}
}
