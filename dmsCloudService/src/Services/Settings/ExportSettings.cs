/*
 * Models for the export settings file and for DMS units. ExportSettings lists, per unit
 * connection, whether none, all or listed channels go out. UnitSetting and ChannelSetting carry a
 * unit's channels and localised user names, falling back to the plain name.
 */
using System.Collections.Generic;
using System.Linq;
using dmsCloudService.Services.Enums;

namespace dmsCloudService.Services.Settings
{
    // What the export takes: per unit connection (or pseudo-unit such as "Events") none, all or listed channels.
    public class ExportSettings
    {
        public List<ExportUnitSettings> Units { get; set; } = new List<ExportUnitSettings>();
    }

    public class ExportUnitSettings
    {
        public string Connection { get; set; }
        public bool None { get; set; }
        /// <summary>
        /// Initializers give units that lack these keys in the file a non-null value after
        /// deserialisation.
        /// </summary>
        public AllChannelsSetting AllChannels { get; set; } = new AllChannelsSetting();
        public List<ChannelExportSetting> Channels { get; set; } = new List<ChannelExportSetting>();
    }

    public class AllChannelsSetting
    {
        public bool Selected { get; set; }
        public bool RequiresSpecialPrivileges { get; set; }
    }

    public class ChannelExportSetting
    {
        public string Name { get; set; }
        public bool RequiresSpecialPrivileges { get; set; }
    }

    // A DMS unit (or pseudo-unit) with its channels and user names per language.
    public class UnitSetting
    {
        public string Name { get; set; }
        public string Connection { get; set; }
        public bool IsBase { get; set; }
        /// <summary>
        /// Starts empty rather than null, so callers can enumerate it without a check.
        /// </summary>
        public IEnumerable<ChannelSetting> Channels { get; set; } = Enumerable.Empty<ChannelSetting>();
        public IDictionary<Language, string> NamesUser { get; set; } = new Dictionary<Language, string>();

        /// <summary>
        /// Example: NamesUser holds only English, so asking for another language returns Name.
        /// </summary>
        public string GetNameUserByLanguage(Language language) => NamesUser.TryGetValue(language, out var name) ? name : Name;
    }

    public class ChannelSetting
    {
        public string Name { get; set; }
        public string Unit { get; set; }
        public IDictionary<Language, string> NamesUser { get; set; } = new Dictionary<Language, string>();

        public string GetNameUserByLanguage(Language language) => NamesUser.TryGetValue(language, out var name) ? name : Name;
    }
}
