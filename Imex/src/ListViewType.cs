/*
 * Plain holder for a unit name, channel name and channel unit string.
 */
namespace Imex
{
    public class ListViewType
    {
        public string unitName { get; set; }
        public string channelName { get; set; }
        public string channelUnit { get; set; }
    }
}
