/*
 * Holds the outcome of sending to one scale: a success flag, the trimmed reply and any exception
 * caught. ToString prints it as "endpoint => OK/FAIL (Response: …)".
 */
using System;

namespace DibalM525
{
    public sealed class DibalSendResult
    {
        public DibalScaleEndpoint Scale { get; }
        public bool Success { get; }
        public string Response { get; }
        public Exception? Exception { get; }

        public DibalSendResult(DibalScaleEndpoint scale, bool success, string response, Exception? exception = null)
        {
            Scale = scale;
            Success = success;
            Response = response;
            Exception = exception;
        }

        public override string ToString() => $"{Scale} => {(Success ? "OK" : "FAIL")} (Response: {Response})";
    }
}
