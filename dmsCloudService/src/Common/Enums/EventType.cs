namespace dmsCloudService.Common.Enums
{
    // Event kinds stored with each DMS event; the names are the channel names of the "Events" settings unit.
    public enum EventType { None, Info, Warning, Alarm, Alert }
}
