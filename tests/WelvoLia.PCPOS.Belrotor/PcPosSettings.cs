using System;
using System.IO;
using System.Text.Json.Nodes;
using WelvoLia.PCPOS.Belrotor.Models.Configurations;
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

        /// <summary>Runs the action with one value of one scenario changed, then puts the file back.</summary>
        public static void With(TransactionScenario scenario, ConfigValueName name, bool value, Action action)
        {
            var shipped = File.ReadAllText(Config.FilePath);
            var settings = JsonNode.Parse(shipped)!;
            settings[scenario.ToString()]![name.ToString()] = value;
            File.WriteAllText(Config.FilePath, settings.ToJsonString());
            try { action(); }
            finally { File.WriteAllText(Config.FilePath, shipped); }
        }
    }
}
