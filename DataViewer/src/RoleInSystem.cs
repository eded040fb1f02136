/*
 * Roles an instance can hold: primary server, secondary server or client.
 */
namespace DataViewer
{
    public enum RoleInSystem { PrimaryServer,SecondaryServer,Client }
}
