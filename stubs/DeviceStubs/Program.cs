using System;

namespace DeviceStubs
{
    /// <summary>
    /// Starts one device stand-in by name: dotnet run --project stubs/DeviceStubs -- &lt;device&gt; &lt;options&gt;.
    /// The tests start the same classes in-process.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "scale": return ScaleStub.Run(args[1..]);
                case "tlv-terminal": return TlvTerminalStub.Run(args[1..]);
                case "json-terminal": return JsonTerminalStub.Run(args[1..]);
                case "midefen": return MideFenTerminalStub.Run(args[1..]);
                case "pcpos-announce": return PcPosAnnouncerStub.Run(args[1..]);
                case "pcpos-terminal": return PcPosTerminalStub.Run(args[1..]);
                case "iban-service": return PcPosIbanServiceStub.Run(args[1..]);
                default:
                    Console.Error.WriteLine("usage: DeviceStubs tlv-terminal|json-terminal|pcpos-announce|pcpos-terminal|iban-service|midefen|scale <options>");
                    return 1;
            }
        }
    }
}
