/*
 * Downloads one URL into the local file described by DownloadItemData and reports progress through
 * DownloadItemState. Each attempt first sends a HEAD request to learn the size and whether byte
 * ranges are accepted. It compares that size with the local partial or finished file, then sends a
 * GET, ranged from the bytes already on disk when the server allows. The body is streamed into the
 * .part file, which is renamed to its final name once enough bytes have arrived. Download retries
 * while the state is Error and the error count is below MaxErrors, and raises the host's
 * connection limit for the length of each attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using DraneRia.Data;
using DraneRia.Core;
using DraneRia.FileHandler;
using System.IO;

namespace DraneRia.ProtocolHandler
{
    public class HttpHandler
    {
        /// <summary>
        /// Static because the service point for a host is shared by every handler.
        /// </summary>
        private static readonly object _increaseConnectionLimitMonitor = new object();
        private HttpHandlerSettings _settings = HttpHandlerSettings.Instance;

        private static void AddToConnectionLimit(Uri uri, int numConnections)
        {
            lock (_increaseConnectionLimitMonitor)
            {
                var sp = ServicePointManager.FindServicePoint(uri);
                var newLimit = sp.ConnectionLimit + numConnections;
                // The limit never drops below 2. For example, a limit of 2 becomes 3 at the start
                // of an attempt and returns to 2 when it ends.
                sp.ConnectionLimit = Math.Max(2, newLimit);
            }
        }

        private bool IsSameFile(DownloadItemState state, HttpWebResponse response)
        {
            // same size
            var responseLength = response.ContentLength;
            // Only lengths are compared. The state's ContentSize still holds the length from the
            // previous run.
            if (state.ContentSize == responseLength)
            {
                return true;
            }

            return false;
        }

        public void Download(DownloadItemData downloadData, DownloadItemState state, CancellationToken cancelToken)
        {
            state.State = DownloadState.Connecting;
            HttpWebResponse response = null;
            var currentRetry = 0;
            do
            {
                // Raises the host connection limit for this attempt; the finally block lowers it
                // again.
                AddToConnectionLimit(downloadData.DownloadLocation, 1);

                try
                {
                    response = CreateResponseAndSyncStateAndDownloadFileHandler(downloadData, state);
                    // A finished file makes the helper return null, so DownloadFile must be
                    // skipped.
                    if(state.State == DownloadState.Finished) // file was already downloaded
                        break;

                    DownloadFile(response, state, downloadData.CreateFileHandler(), cancelToken);
                }
                catch (WebException ex)
                {
                    // Closing the error response frees its connection.
                    ex.Response?.Close();
                    if ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
                    {
                        state.State = DownloadState.NotFound;
                        break;
                    }
                    // A cancelled attempt becomes Stopped, which ends the loop. Any other network
                    // error is Error and is retried; with MaxErrors at 2 this allows two attempts
                    // in total.
                    state.State = (cancelToken.IsCancellationRequested ? DownloadState.Stopped : DownloadState.Error);
                    state.LastError = ex.Status;
                    currentRetry++;
                }
                catch (FileNotFoundException)
                {
                    // Thrown for HTML or 404 responses after the state has already been set to
                    // NotFound, so there is no retry.
                    break;
                }
                catch(Exception)
                {
                    // Any other failure ends the loop without a retry.
                    state.State = DownloadState.Error;
                    break;
                }
                finally
                {
                    if (response != null)
                        response.Close();
                    // Reverses the raise made at the start of this attempt.
                    AddToConnectionLimit(downloadData.DownloadLocation, -1);
                }
            } while (currentRetry < _settings.MaxErrors && state.State == DownloadState.Error);
        }

        private string GetFileName(HttpWebResponse response)
        {
            return Path.GetFileName(response.Headers["Location"]);
        }

        /// <summary>
        /// Returns null when no transfer is needed and the state is Finished. Otherwise returns an
        /// open GET response that the caller must close.
        /// </summary>
        private HttpWebResponse CreateResponseAndSyncStateAndDownloadFileHandler(DownloadItemData downloadData, DownloadItemState state, bool isHtmlResponseValid = false)
        {
            state.State = DownloadState.Connecting;

            // get info about file
            var infoRequest = _settings.CreateInfoWebRequest(downloadData.DownloadLocation);
            var response = (HttpWebResponse)infoRequest.GetResponse();
            // True only when Accept-Ranges equals "bytes", ignoring case. A missing header gives
            // false.
            state.Resumable = (string.Compare(response.Headers["Accept-Ranges"], "bytes", true) == 0);

            var downloadFileHandler = downloadData.CreateFileHandler();
            try
            {
                // Taken from the finished file if it exists, otherwise from the .part file,
                // otherwise 0.
                state.DownloadedBytes = downloadFileHandler.GetAlreadyDownloadedSize();

                // delete and create local file, if remote file is different 
                if (downloadFileHandler.IsAlreadyStarted())
                {
                    // State.ContentSize is still the size the local data was downloaded with, so the
                    // comparison is with the fresh remote length.
                    if (IsSameFile(state, response))
                    {
                        // first check if download is already finished, because whileDownload file exists
                        if (downloadFileHandler.IsFinished(state))
                        {
                            // Finished when the final file already exists or the byte count equals
                            // the size.
                            state.State = DownloadState.Finished;
                            state.DownloadedBytes = downloadFileHandler.FileSize;
                            // nothing more to do
                            response.Close();
                            return null;
                        }
                    }
                    else // not same file
                    {
                        // ResetFile deletes both files and creates an empty .part, so the size
                        // read back is 0.
                        downloadFileHandler.ResetFile();
                        state.DownloadedBytes = downloadFileHandler.GetAlreadyDownloadedSize();
                    }
                }
            }
            catch (Exception)
            {
                response.Close();
                throw;
            }
            // Stored after the comparison, so the next run compares against this length. It is -1
            // when the server sends no Content-Length.
            state.ContentSize = response.ContentLength;

            // close connection, if we are here
            response.Close();
            infoRequest.Abort();
            infoRequest = null;

            // create new request and response
            var request = _settings.CreateWebRequest(downloadData.DownloadLocation);

            if (state.Resumable)
            {
                // Asks for bytes from the current count to the end. For example, 4096 bytes
                // already on disk gives "bytes=4096-".
                request.AddRange(state.DownloadedBytes);

                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex)
                {
                    // Strange bug: Sometimes there is a 416 error - Requested Range Not Satisfiable - but the file is valid.
                    var errorResponse = ex.Response as HttpWebResponse;
                    if (errorResponse != null && errorResponse.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable && state.DownloadedBytes > 0)
                    {
                        // A 416 error after some bytes were received is treated as a complete
                        // file, and the .part file is renamed.
                        FinishDownload(downloadFileHandler, state);
                        request.Abort();
                        response.Close();
                        // nothing more to do
                        return null;
                    }
                    throw;
                }
            }
            else // for non resumable files
            {
                // A file that cannot resume restarts from zero and gets the longer read/write
                // timeout (30000 ms instead of 10000).
                downloadFileHandler.ResetFile();
                state.DownloadedBytes = 0;
                request.ReadWriteTimeout = _settings.TimeoutOnNonResumable;
                response = (HttpWebResponse)request.GetResponse();
            }

            // Unless HTML is allowed, an HTML body is taken as a page in place of the file and
            // reported as not found.
            if( (!isHtmlResponseValid && response.ContentType.Contains("text/html")) || response.StatusCode == HttpStatusCode.NotFound )
            {
                state.State = DownloadState.NotFound;
                response.Close();
                request.Abort();
                throw new FileNotFoundException();
            }

            return response;
        }

        private void FinishDownload(DownloadFileHandler downloadFileHandler, DownloadItemState state)
        {
            // Finishing covers the rename. FinishDownloadFile also waits up to about 2 seconds for
            // the final file to appear.
            state.State = DownloadState.Finishing;
            // move file
            downloadFileHandler.FinishDownloadFile();
            state.State = DownloadState.Finished;
        }

        private void DownloadFile(HttpWebResponse response, DownloadItemState state, DownloadFileHandler downloadFileHandler, CancellationToken cancelToken)
        {
            // Download file and observe change in file state
            using (var stream = response.GetResponseStream())
            {
                int bytesReceived = -1;
                // BufferSize is 1,024,000 bytes per read.
                var downBuffer = new byte[_settings.BufferSize];

                // The writer is disposed by the end of this block, before FinishDownload, which
                // throws while a writer is open.
                using(var fileWriter = downloadFileHandler.CreateFileWriter())
                {
                    state.State = DownloadState.Downloading;
                    while ((bytesReceived = stream.Read(downBuffer, 0, downBuffer.Length)) > 0)
                    {
                        // Checked after Read returns, so a stop takes effect only when the next
                        // chunk arrives. That chunk is neither written nor counted, which keeps
                        // the byte count equal to the file length for a later ranged resume.
                        if (cancelToken.IsCancellationRequested)
                        {
                            state.State = DownloadState.Stopped;
                            return;
                        }

                        fileWriter.Write(downBuffer, bytesReceived);

                        // update
                        try
                        {
                            state.DownloadedBytes += bytesReceived;
                        }
                        catch(Exception)
                        {
                            // rare event that bytes received gets -1 after state changed to stopped
                        }
                    }
                }

                // Complete when enough bytes have arrived, or when the stream ended and the size
                // was unknown (-1) or 0.
                if (state.DownloadedBytes >= state.ContentSize
                    || (bytesReceived == 0 && state.ContentSize <= 0) )
                {
                    FinishDownload(downloadFileHandler, state);
                    return;
                }

                // A stream that ended short is an Error, which Download retries, unless a stop was
                // requested.
                state.State = (cancelToken.IsCancellationRequested ? DownloadState.Stopped : DownloadState.Error);
            }
        }
    }
}
