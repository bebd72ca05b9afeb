/*
 * Loads min/max limit lists from JSON files in the current directory and looks up entries by key,
 * optionally per type.
 */
using System.Text.Json;

namespace Prinetro.FlashLed2.Servicetool.UI.Helpers
{
    public class LimitsHandler
    {
        private Dictionary<string, List<MinMaxEntry>> _entries = new Dictionary<string, List<MinMaxEntry>>(StringComparer.OrdinalIgnoreCase);

        public async Task InitAsync()
        {
            // Each file ending in limits.json becomes one list. Plain limits.json is the default
            // set under the empty key, and "Abc.limits.json" is stored under "abc". Keys ignore
            // case, and a later file with the same key replaces an earlier one.
            var files = Directory.GetFiles(".", "*limits.json");
            foreach (var file in files)
            {
                var content = File.ReadAllText(file);
                var jsonDeserializeOptions = new JsonSerializerOptions()
                {
                    PropertyNameCaseInsensitive = true
                };

                var fileName = Path.GetFileName(file).ToLower();
                _entries[fileName == "limits.json" ? string.Empty : fileName.Split('.')[0]] = JsonSerializer.Deserialize<List<MinMaxEntry>>(content, jsonDeserializeOptions);
            }
        }

        public MinMaxEntry GetValue(string key, string? type = null)
        {
            List<MinMaxEntry>? entries;

            // An unknown or null type falls back to the default set, and if that is absent too the
            // result is null. Within the set, Key must match exactly, including case.
            if (!_entries.ContainsKey(type ?? string.Empty))
                entries = _entries.ContainsKey(string.Empty) ? _entries[string.Empty] : null;
            else
                entries = _entries[type ?? string.Empty];

            return entries?.FirstOrDefault(e => e.Key == key);
        }

    }

    public class MinMaxEntry
    {
        public string Key { get; set; }

        public double? Min { get; set; }

        public double? Max { get; set; }
    }
}
