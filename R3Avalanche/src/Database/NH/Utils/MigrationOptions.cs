/*
 * Settable implementation of FluentMigrator processor options: preview-only mode, provider
 * switches and an optional command timeout.
 */
using FluentMigrator;

namespace R3.Avalanche.Database.NH.Utils
{
    public class MigrationOptions : IMigrationProcessorOptions
    {
        public bool PreviewOnly { get; set; }
        public string ProviderSwitches { get; set; }
        public int? Timeout { get; set; }
    }
}
