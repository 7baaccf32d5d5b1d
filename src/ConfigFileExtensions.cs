/*
 * Reads a config file's layout back from its Keys: the distinct section names, and for one section
 * the entries under it, each fetched again through the file's indexer by its definition.
 */
using BepInEx.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace ModConfigManager
{
    public static class ConfigFileExtensions
    {
        // Section names in the order their first entry was bound.
        public static List<string> GetConfigSections(this ConfigFile config)
        {
            return config.Keys.Select(k => k.Section).Distinct().ToList();
        }

        public static IEnumerable<ConfigEntryBase> GetConfigEntriesInSection(this ConfigFile config, string section)
        {
            return config.Keys.Where(k => k.Section == section).Select(k => config[k]);
        }
    }
}
