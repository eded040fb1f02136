/*
 * Collects the channels that saved window settings refer to, either from every file in a folder or
 * from a list of paths, keeping each distinct channel once.
 */
using System.Collections.Generic;
using System.IO;

namespace dmslib
{
    // Channels used by saved window settings (LDData files).
    public static class WindowTemplates
    {
        public static List<ChannelViewType> GetAllChannels(string path)
        {
            // Takes every file directly in the folder, whatever its extension, without searching
            // subfolders.
            return GetAllChannels(new List<string>(Directory.GetFiles(path)));
        }

        // Each channel once (same job, unit and channel name).
        public static List<ChannelViewType> GetAllChannels(List<string> paths)
        {
            List<ChannelViewType> channels = new List<ChannelViewType>();
            foreach (string path in paths)
            {
                LDData data = Serialization.DeserializeObject<LDData>(path);
                // A file that deserializes to null or has no channel list is skipped.
                if (data == null || data.channelList == null) continue;
                // The first occurrence is kept, so the result follows file order and then list
                // order within each file.
                foreach (ChannelViewType ch in data.channelList)
                    if (!channels.Exists(x => x.identifier == ch.identifier && x.unitConnection == ch.unitConnection && x.channelName == ch.channelName))
                        channels.Add(ch);
            }
            return channels;
        }
    }
}
