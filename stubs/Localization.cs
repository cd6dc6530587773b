// Stand-in for Unity's Localization string tables: Localization/TABLE.json beside the program, one
// flat JSON object of key to text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        public static StringDatabase StringDatabase { get; } = new StringDatabase();
    }

    public class StringDatabase
    {
        private readonly Dictionary<string, Dictionary<string, string>> _tables = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// This reads tables from JSON files beside the program and has no locale choice; Unity
        /// looks the entry up in the selected locale's table.
        /// </summary>
        public string GetLocalizedString(string tableReference, string tableEntryReference)
        {
            if (!_tables.TryGetValue(tableReference, out var table))
            {
                var path = Path.Combine(AppContext.BaseDirectory, "Localization", tableReference + ".json");
                table = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                    : new Dictionary<string, string>();
                _tables[tableReference] = table;
            }
            return table.TryGetValue(tableEntryReference, out var text)
                ? text
                : $"No translation found for '{tableEntryReference}' in {tableReference}";
        }
    }
}
