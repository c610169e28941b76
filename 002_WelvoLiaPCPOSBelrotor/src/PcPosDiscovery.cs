/*
 * Finds POS devices on the local network by listening for UDP datagrams on a port for a bounded
 * time. A search runs as a job. ExecuteSearch starts SearchPos, which binds a UdpClient and loops
 * receiving messages. Each colon-separated payload becomes a PosDevice, added by IP to a list that
 * is locked while shared. After the wait, a snapshot of that list is filtered (for the filtered
 * searches), de-duplicated and raised through OnSearchPcPos, and the socket and token source are
 * released. In Async mode callers get an empty list at once and must rely on the event.
 * _cancelSearch and _searchClient are per-instance fields that each new search replaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using WelvoLia.PCPOS.Belrotor.Jobs;

namespace WelvoLia.PCPOS.Belrotor
{
    public class PcPosDiscovery : IDisposable
    {
        /// <summary>
        /// Set once by Dispose(bool) so a second Dispose call does nothing.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Token source of the current search, owned by this instance; CleanSearchOperation
        /// disposes it and sets it to null when a search finishes.
        /// </summary>
        private JobCancellationTokenSource _cancelSearch;
        private UdpClient _searchClient;

        public event EventHandler<DiscoveryResult> OnSearchPcPos;

        /// <summary>
        /// Only cancels; the receive loop in SearchPos ends when its wait observes the
        /// cancellation.
        /// </summary>
        public void AborSearchOperation()
        {
            _cancelSearch?.Cancel();
        }

        /// <summary>
        /// A caller-supplied token source is adopted as _cancelSearch, so FinalizeSearch disposes
        /// it when the search completes. Without one, the previous source is disposed and replaced.
        /// </summary>
        public List<PosDevice> SearchPcPos(int port, int timeOut, PcPosOperationMode asyncType, JobCancellationTokenSource cancelSearch = null)
        {
            if (cancelSearch == null)
            {
                _cancelSearch?.Dispose();
                _cancelSearch = new JobCancellationTokenSource();
            }
            else
            {
                _cancelSearch = cancelSearch;
            }

            var job = Job.Run(() =>
            {
                var result = ExecuteSearch(port, timeOut, _cancelSearch);
                return FinalizeSearch(result);
            }, nameof(SearchPcPos));

            // The job keeps running in the background; its results arrive only through
            // OnSearchPcPos.
            if (asyncType == PcPosOperationMode.Async)
            {
                return new List<PosDevice>();
            }

            job.Wait();
            return job.Result.ToList();
        }

        public List<PosDevice> SearchPcPosByMerchantName(int port, int timeOut, string merchantName, PcPosOperationMode asyncType)
        {
            // Matching is exact, so ASCII digits in the name are converted first to match the
            // stored digit form.
            var convertedName = ConvertEnToFaString(merchantName);
            return SearchWithFilter(port, timeOut, asyncType, device => device.MerchantName == convertedName, nameof(SearchPcPosByMerchantName));
        }

        public List<PosDevice> SearchPcPosByIp(int port, int timeOut, string ip, PcPosOperationMode asyncType)
        {
            return SearchWithFilter(port, timeOut, asyncType, device => device.IpAddress == ip, nameof(SearchPcPosByIp));
        }

        public List<PosDevice> SearchPcPosByTerminalId(int port, int timeOut, string terminalId, PcPosOperationMode asyncType)
        {
            return SearchWithFilter(port, timeOut, asyncType, device => device.TerminalId == terminalId, nameof(SearchPcPosByTerminalId));
        }

        public List<PosDevice> SearchPcPosByMerchantId(int port, int timeOut, string merchantId, PcPosOperationMode asyncType)
        {
            return SearchWithFilter(port, timeOut, asyncType, device => device.MerchantId == merchantId, nameof(SearchPcPosByMerchantId));
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed cleanup runs only when disposing is true; either way the instance is then marked
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                CleanSearchOperation();
                _cancelSearch?.Dispose();
            }

            _disposed = true;
        }

        /// <summary>
        /// Returns whatever was collected before the wait ended, possibly a partial or empty list.
        /// Cancellation and socket errors are only logged. Any other error also cancels the token
        /// so the listener loop stops.
        /// </summary>
        private List<PosDevice> ExecuteSearch(int port, int timeOut, JobCancellationTokenSource cancelToken)
        {
            var result = new List<PosDevice>();
            try
            {
                // Whether the wait timed out is ignored, so the listener job is not stopped here.
                SearchPos(port, result, cancelToken).Wait(timeOut);
            }
            catch (Exception exception) when (exception is OperationCanceledException || exception is SocketException)
            {
                Utility.LogPcPos(exception);
            }
            catch (Exception exception)
            {
                cancelToken.Cancel();
                Utility.LogPcPos(exception);
            }

            // The listener may still be adding after the wait, so the caller gets a copy.
            lock (result)
            {
                return result.ToList();
            }
        }

        /// <summary>
        /// Unlike SearchPcPos, this always replaces the token source and takes no caller token. The
        /// filter runs on the snapshot before de-duplication, so the event carries only matching
        /// devices.
        /// </summary>
        private List<PosDevice> SearchWithFilter(
            int port,
            int timeOut,
            PcPosOperationMode asyncType,
            Func<PosDevice, bool> filter,
            string jobName)
        {
            _cancelSearch?.Dispose();
            _cancelSearch = new JobCancellationTokenSource();

            var job = Job.Run(() =>
            {
                var result = ExecuteSearch(port, timeOut, _cancelSearch)
                    .Where(filter)
                    .ToList();
                return FinalizeSearch(result);
            }, jobName);

            if (asyncType == PcPosOperationMode.Async)
            {
                return new List<PosDevice>();
            }

            job.Wait();
            return job.Result.ToList();
        }

        /// <summary>
        /// Binds to all interfaces on port. Each blocking Receive runs as its own job tied to the
        /// token. A false wait result ends the loop, and any exception, including one from binding,
        /// is logged and ends it too.
        /// </summary>
        private Job<List<PosDevice>> SearchPos(int port, List<PosDevice> searchResult, JobCancellationTokenSource cancelToken)
        {
            return Job.Run(() =>
            {
                try
                {
                    _searchClient = new UdpClient(new IPEndPoint(IPAddress.Any, port));

                    while (true)
                    {
                        var remoteEndPoint = new IPEndPoint(IPAddress.Any, port);
                        var receiveJob = Job.Run(() => _searchClient.Receive(ref remoteEndPoint), "searchClient.Receive", cancelToken);
                        if (!receiveJob.Wait(cancelToken))
                        {
                            break;
                        }

                        var message = Encoding.UTF8.GetString(receiveJob.Result ?? Array.Empty<byte>());
                        Logger.Info("A device is Found:");
                        Logger.Info(message);

                        var device = ParseDevice(message);
                        // Same lock object as ExecuteSearch's snapshot, so copying never races
                        // with an add.
                        lock (searchResult)
                        {
                            AddIfMissing(searchResult, device);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Utility.LogPcPos(exception);
                }

                return searchResult;
            }, nameof(SearchPos));
        }

        private IEnumerable<PosDevice> FinalizeSearch(IEnumerable<PosDevice> devices)
        {
            // Null input is treated as empty. The event is raised on the job's thread before
            // cleanup, so handlers run while the socket is still open.
            var distinctDevices = Utility.Distinct(devices ?? Array.Empty<PosDevice>()).ToList();
            OnSearchPcPos?.Invoke(this, new DiscoveryResult(distinctDevices));
            CleanSearchOperation();
            return distinctDevices;
        }

        /// <summary>
        /// Can run more than once: both fields are set to null, so later calls find nothing to
        /// release.
        /// </summary>
        private void CleanSearchOperation()
        {
            _cancelSearch?.Dispose();
            _cancelSearch = null;
            if (_searchClient == null)
            {
                return;
            }

            _searchClient.Close();
            _searchClient.Dispose();
            _searchClient = null;
        }

        private static PosDevice ParseDevice(string message)
        {
            var properties = typeof(PosDevice).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            var segments = message.Split(':');
            var device = new PosDevice();

            for (var index = 0; index < properties.Length; index++)
            {
                if (!properties[index].CanWrite)
                {
                    continue;
                }

                // Missing segments count as blank.
                var value = index < segments.Length ? segments[index] : string.Empty;
                var normalized = string.IsNullOrWhiteSpace(value) ? "127.0.0.1" : value.Trim();
                properties[index].SetValue(device, normalized, null);
            }

            return device;
        }

        private static void AddIfMissing(ICollection<PosDevice> collection, PosDevice device)
        {
            // A device with an IpAddress already in the list is dropped, so the first datagram
            // from an address wins.
            if (collection.Any(existing => existing.IpAddress == device.IpAddress))
            {
                return;
            }

            // Stores a copy of the parsed device.
            collection.Add(new PosDevice
            {
                Header = device.Header,
                IpAddress = device.IpAddress,
                MerchantId = device.MerchantId,
                MerchantName = device.MerchantName,
                Port = device.Port,
                TerminalId = device.TerminalId,
                BrandModel = device.BrandModel
            });
        }

        private static string ConvertEnToFaString(string merchantName)
        {
            // Custom conversion between en and fa digits
            char[] faNumbers = { '۰', '۱', '۲', '۳', '۴', '۵', '۶', '۷', '۸', '۹' };
            // Must stay index-aligned with faNumbers, since the replacement pairs them by
            // position.
            char[] enNumbers = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            var output = merchantName ?? string.Empty;
            // Each ASCII digit is replaced by the character at the same index of faNumbers, so
            // "Shop 12" is compared in that digit form. A null name becomes empty.
            for (var index = 0; index < enNumbers.Length; index++)
            {
                output = output.Replace(enNumbers[index], faNumbers[index]);
            }

            return output;
        }
    }
}
