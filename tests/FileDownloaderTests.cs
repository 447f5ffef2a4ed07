/*
 * Tests FileDownloader against a local HttpListener that answers exactly one request on a free
 * loopback port. One test sends a chunked body of unknown length and expects Succeeded with the
 * whole text. The other announces a longer body than it sends, then holds the response open until
 * a 3000 ms timeout yields Timeout. Two events connect the threads: done is set by the
 * downloader's callback, and release lets the stalled server callback return.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Simbox.Client;
using Xunit;

public class FileDownloaderTests
{
    private static string FreePrefix()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        // Port 0 makes the system choose a free port. The probe is stopped so that HttpListener
        // can bind the same number.
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // HttpListener requires its prefixes to end in a slash.
        return "http://localhost:" + port + "/";
    }

    // Serves one request: the body is sent in chunks, with no Content-Length; with stall set, a
    // longer body is announced, its start is sent and the rest never comes.
    private static FileDownloader.Result Download(bool stall, out byte[] content)
    {
        string prefix = FreePrefix();
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        var release = new ManualResetEvent(false);
        var done = new ManualResetEvent(false);
        FileDownloader.Result result = FileDownloader.Result.Unknown;
        byte[] received = null;
        try
        {
            listener.BeginGetContext(ar =>
            {
                HttpListenerResponse response = listener.EndGetContext(ar).Response;
                // The announced 1000 bytes exceed the 12 bytes of "tracker data", so 988 bytes
                // never arrive.
                if (stall)
                    response.ContentLength64 = 1000;
                else
                    response.SendChunked = true;
                response.ContentType = "text/plain";
                byte[] body = System.Text.Encoding.ASCII.GetBytes("tracker data");
                response.OutputStream.Write(body, 0, body.Length);
                // The flush sends the start of the body to the client before the stall begins.
                response.OutputStream.Flush();
                if (stall)
                    release.WaitOne(10000);
                else
                    response.Close();
            }, null);

            var task = new FileDownloader.DownloadTask { url = prefix + "file.txt" };
            // The callback uses only the result and the content. It sets done so the test thread
            // can continue.
            var downloader = new FileDownloader(null, task, (state, r, e, c, type, code) =>
            {
                result = r;
                received = c;
                done.Set();
            });
            if (stall)
                downloader.Timeout = 3000;
            downloader.Start();
            // The 10-second bound keeps a hung download from blocking the test forever.
            Assert.True(done.WaitOne(10000), "no result reported");
        }
        finally
        {
            // The release is set before the listener closes, so a stalled server callback stops
            // waiting.
            release.Set();
            listener.Close();
        }
        // The content stays null if the callback never supplied any bytes.
        content = received;
        return result;
    }

    [Fact]
    public void BodyOfUnknownLengthIsDownloadedWhole()
    {
        byte[] content;
        Assert.Equal(FileDownloader.Result.Succeeded, Download(false, out content));
        Assert.Equal("tracker data", System.Text.Encoding.ASCII.GetString(content));
    }

    [Fact]
    public void StalledBodyTimesOut()
    {
        byte[] content;
        Assert.Equal(FileDownloader.Result.Timeout, Download(true, out content));
    }
}
