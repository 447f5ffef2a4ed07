/*
 * Runs one HTTP request asynchronously and reports its outcome through the callback at most once.
 * Start sends any request body synchronously, begins getting the response, and registers a
 * thread-pool wait so TimeoutCallback runs if headers do not arrive within Timeout.
 * ResponseCallback opens the body, and BeginRead and ReadCallback then read it chunk by chunk into
 * a MemoryStream, each read again guarded by Timeout. Every entry point locks the instance, and
 * every path that reports sets callback to null, so completion, error, Abort and timeout race to
 * report and only the first one does.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;

namespace Simbox.Client
{
	internal sealed class FileDownloader
	{
		/// <summary>
		/// The whole body is sent from index 0 of the stream's buffer up to Length, whatever its
		/// Position is.
		/// </summary>
		public struct DownloadTask
		{
			public string url;
			public string httpMethod;
			public MemoryStream sendStream;
			public string sendContentType;

			/// <summary>
			/// Writes only the body length, or "null" when there is no body, not the body bytes.
			/// </summary>
			public void asXml(XmlWriter w)
			{
				w.WriteStartElement("DownloadTask");
				w.WriteElementString("url", url);
				w.WriteElementString("httpMethod", httpMethod);
				w.WriteElementString("sendStream", sendStream == null ? "null" : sendStream.Length.ToString());
				w.WriteElementString("sendContentType", sendContentType);
				w.WriteEndElement();
			}
		}

		public enum Result
		{
			Unknown, Succeeded, Aborted, LostBytes, Timeout, Exception
		}

		/// <summary>
		/// content and contentType are filled on Succeeded, or on Exception when the server
		/// answered with an error status and a body; statusCode is 0 whenever no response was read.
		/// </summary>
		public delegate void Callback(object state, Result result, Exception e, byte[] content, string contentType, HttpStatusCode statusCode);

		private Callback callback;
		private DownloadTask task;
		private HttpWebRequest request;
		private HttpWebResponse response;
		private Stream responseStream;
		
		private byte[] content;
		/// <summary>
		/// Taken from the Content-Length header; -1 when the header is absent.
		/// </summary>
		private int contentLength;
		/// <summary>
		/// Number of body bytes read so far; compared with contentLength when the stream ends.
		/// </summary>
		private int contentPos;
		private MemoryStream received;

		private object state;

		public int Timeout { get; set; }

		public FileDownloader(object state, DownloadTask task, Callback callback)
		{
			this.state = state;
			// Timeout is in milliseconds. Set it before Start, because each wait registration
			// reads it.
			Timeout = 180 * 1000; // default timeout: 3 minutes
			this.task = task;
			this.callback = callback;
		}

		public void Start()
		{
			lock (this)
			{
				try
				{
					// An invalid URL throws here and is reported below as Result.Exception.
					request = (HttpWebRequest)WebRequest.Create(task.url);
					if (!String.IsNullOrEmpty(task.httpMethod))
					{
						request.Method = task.httpMethod;
					}
					if (!String.IsNullOrEmpty(task.sendContentType))
					{
						request.ContentType = task.sendContentType;
					}

					if (task.sendStream != null)
					{
						// ContentLength must be set before the request stream is opened, and this
						// write blocks the calling thread.
						request.ContentLength = task.sendStream.Length;
						using (Stream requestStream = request.GetRequestStream())
							requestStream.Write(task.sendStream.GetBuffer(), 0, (int)task.sendStream.Length);
					}

					// The timeout covers the wait for response headers here, and the wait for each
					// read of the body in BeginRead.
					ThreadPool.RegisterWaitForSingleObject(
						request.BeginGetResponse(ResponseCallback, this).AsyncWaitHandle,
						TimeoutCallback, // If async operation times out, this function is called
						request,
						Timeout,
						true);
				}
				catch (Exception e)
				{
					SendExceptionCallback(e, String.Format("Download of file '{0}' failed while connecting", task.url));
				}
			}
		}

		/// <summary>
		/// Reports Aborted before calling request.Abort. The pending response or read then
		/// completes with an exception under the same lock, finds callback null, and reports
		/// nothing. Calling this before Start reports Aborted with no request to cancel.
		/// </summary>
		public void Abort()
		{
			lock (this)
			{
				if (callback != null)
				{
					callback(state, Result.Aborted, null, null, null, 0);
					callback = null;
				}
				if (request != null)
					request.Abort();
			}
		}

		/// <summary>
		/// timedOut is false when the operation finished first. The parameter named state carries
		/// the request and is not used; the caller's state is this.state.
		/// </summary>
		private void TimeoutCallback(object state, bool timedOut)
		{
			lock (this)
			{
				if (!timedOut)
					return;

				if (callback != null)
				{
					callback(this.state, Result.Timeout, null, null, null, 0);
					callback = null;
				}
				if (request != null)
					request.Abort();
			}
		}

		/// <summary>
		/// Called when connection established
		/// </summary>
		private void ResponseCallback(IAsyncResult asynchronousResult)
		{
			lock (this)
			{
				try
				{
					// An HTTP error status makes this throw a WebException, and
					// SendExceptionCallback then recovers that response's status and body.
					response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
					responseStream = response.GetResponseStream();
					contentLength = (int)response.ContentLength;
					// A single 8192-byte buffer serves every read; each chunk is copied into
					// received before the next read starts.
					content = new byte[8192];
					contentPos = 0;
					received = new MemoryStream();
					BeginRead();
				}
				catch (Exception e)
				{
					SendExceptionCallback(e, String.Format("Download of file '{0}' failed while getting response", task.url));
				}
			}
		}

		/// <summary>
		/// Called when some bytes have been read (or end of file)
		/// </summary>
		private void ReadCallback(IAsyncResult asyncResult)
		{
			lock (this)
			{
				try
				{
					int count = responseStream.EndRead(asyncResult);
					if (count > 0)
					{
						// Keep reading
						received.Write(content, 0, count);
						contentPos += count;
						BeginRead();
					}
					else
					{
						// We're done, call callback
						HttpStatusCode responseStatusCode = response.StatusCode;
						string contentType = response.ContentType;
						responseStream.Close();
						response.Close();
						request = null;

						// With an unknown length (-1), the end of the stream ends the download.
						if (contentLength >= 0 && contentPos != contentLength)
						{
							// If Abort or a timeout has already set callback to null, this call
							// throws NullReferenceException, and the catch then reports nothing
							// because callback is null.
							callback(state, Result.LostBytes, new ApplicationException(String.Format("Could only download {0} bytes out of {1}", contentPos, contentLength)), null, null, 0);
						}
						else
						{
							callback(state, Result.Succeeded, null, received.ToArray(), contentType, responseStatusCode);
						}
						callback = null;
					}
				}
				catch (Exception e)
				{
					if (response != null)
						response.Close();
					SendExceptionCallback(e, String.Format("Download of file '{0}' failed", task.url));
				}
			}
		}

		/// <summary>
		/// Reads the next part of the body; a read that takes longer than Timeout ends the download.
		/// </summary>
		private void BeginRead()
		{
			ThreadPool.RegisterWaitForSingleObject(
				responseStream.BeginRead(content, 0, NextReadSize(), ReadCallback, this).AsyncWaitHandle,
				TimeoutCallback, request, Timeout, true);
		}

		/// <summary>
		/// Limits each read to the bytes still expected. Example: contentLength 10000 with
		/// contentPos 8192 gives Min(8192, 1808) = 1808. With an unknown length the full 8192 is
		/// asked for. If more bytes arrived than were declared, Max returns 0, the zero-length read
		/// ends the loop, and the count check reports LostBytes.
		/// </summary>
		private int NextReadSize()
		{
			if (contentLength < 0)
				return content.Length;
			return Math.Max(0, Math.Min(content.Length, contentLength - contentPos));
		}

		/// <summary>
		/// Runs with the lock held by its caller and reports only if nothing has been reported yet.
		/// The error response's body is read out completely before the response is closed.
		/// </summary>
		private void SendExceptionCallback(Exception e, String message)
		{
			if (callback != null)
			{
				byte[] content = null;
				string contentType = null;
				HttpStatusCode code = 0;
				var we = e as WebException;
				if(we!=null && we.Status == WebExceptionStatus.ProtocolError)
				{
					var re = we.Response as HttpWebResponse;
					if (re != null)
					{
						code = re.StatusCode;
						contentType = re.ContentType;
						using (var body = new MemoryStream())
						{
							re.GetResponseStream().CopyTo(body);
							content = body.ToArray();
						}
						re.Close();
					}
				}
				callback(state, Result.Exception, new ApplicationException(message, e), content, contentType, code);
				callback = null;
			}
		}
	}
}
