using System;
using System.IO;
using System.Text.Json.Nodes;
using Xunit;

namespace Tests.WelvoLia.PCPOS.Belrotor
{
    /// <summary>
    /// The part's settings file beside the assembly. Every test that runs a transaction reads it,
    /// so they share one collection and none runs while a test has it switched.
    /// </summary>
    [CollectionDefinition(Collection)]
    public static class PcPosSettings
    {
        public const string Collection = "PcPos settings";
        private static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "pcposconfig.json");

        /// <summary>Runs the action with one value of one scenario changed, then puts the file back.</summary>
        public static void With(string scenario, string name, bool value, Action action)
        {
            var shipped = File.ReadAllText(FilePath);
            var settings = JsonNode.Parse(shipped)!;
            settings[scenario]![name] = value;
            File.WriteAllText(FilePath, settings.ToJsonString());
            try { action(); }
            finally { File.WriteAllText(FilePath, shipped); }
        }
    }
}
