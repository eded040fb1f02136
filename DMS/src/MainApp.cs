/*
 * Tracks server IPs reported by beacons, each with a role and a countdown that a DispatcherTimer
 * ticks every 0.1 s. The constructor turns the lifetime in seconds into a number of ticks. Each
 * tick counts down every non-primary entry and removes it, with a log line, once it reaches zero.
 * AddOrRefreshIp resets an entry's countdown or adds a new entry, and it replaces the entry when
 * the role of a known IP changes. The getters read the list under the same lock. ProcessType just
 * groups a name, an id and a Process.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Diagnostics;

namespace DMS
{
    public class ProcessType
    {
        public string name { get; set; }
        public int id { get; set; }
        public Process app { get; set; }
    }

    //Switching control helper classes
    class ipType
    {
        public string ip;
        public int lifetime;
        public string ipRole;
    }

    public class AvailableServerList //available IP-s of servers with roles from Beacons
    {
        private List<ipType> ipList;
        /// <summary>
        /// The constructor overwrites this, and from then on it holds 0.1 s ticks, not seconds.
        /// </summary>
        int lifetime = 5; //lifetime in seconds
        private System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();

        public AvailableServerList(int lifetime)
        {
            // For example, lifetime 3 gives 30 ticks, so an entry with no refresh is dropped after
            // about 3 s.
            this.lifetime = lifetime * 10;
            ipList = new List<ipType>();
            timer.Tick += new EventHandler(timer_Tick);
            timer.Interval = TimeSpan.FromSeconds(0.1);
            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (ipList.Count == 0) return;

            lock (ipList)
            {
                // The loop runs backwards so that RemoveAt does not shift entries that have not
                // been visited yet.
                for (int i = ipList.Count - 1; i >= 0; i--)
                {
                    // Primary entries never expire here. Only RemoveIp, Clear or a role change
                    // removes them.
                    if (ipList[i].ipRole == (dmslib.RoleInSystem.PrimaryServer)) continue; //primary ip lifetime not include in this context
                    if (ipList[i].lifetime > 0) ipList[i].lifetime--;
                    // With a lifetime of 0, a non-primary entry is removed on the first tick. A
                    // negative lifetime is never counted down and never removed.
                    if (ipList[i].lifetime == 0)
                    {
                        MainWindow.Instance.myLog.Save(ipList[i].ipRole + ": " + ipList[i].ip + " has been lost");
                        ipList.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Adds ip with role or refreshes its lifetime
        /// </summary>
        public void AddOrRefreshIp(string ip, string role)
        {
            if (ip == "") return;

            lock (ipList)
            {
                try
                {
                    int index = ipList.FindIndex(x => x.ip == ip);
                    // When an IP shows up with a new role, its old entry is removed here and added
                    // again below, so the log shows "removed" and then "added".
                    if (index != -1 && ipList[index].ipRole != role)
                    {
                        MainWindow.Instance.myLog.Save(ipList[index].ipRole + ": " + ip + " has been removed");
                        ipList.RemoveAt(index);
                    }

                    // The search is repeated because the removal above may have made the first
                    // index invalid.
                    index = ipList.FindIndex(x => x.ip == ip);
                    if (index == -1)
                    {
                        ipList.Add(new ipType() { ip = ip, lifetime = lifetime, ipRole = role });
                        MainWindow.Instance.myLog.Save(role + ": " + ip + " has been added");
                    }
                    else ipList[index].lifetime = lifetime;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Removes ip from list
        /// </summary>
        public void RemoveIp(string ip)
        {
            lock (ipList)
            {
                int index = ipList.FindIndex(x => x.ip == ip);
                // Only the first match is removed. Entries are only added when no entry for that
                // IP exists, so each IP appears at most once.
                if (index != -1) ipList.RemoveAt(index);
            }
        }

        /// <summary>
        /// Returns all available ip-s
        /// </summary>
        public List<string> GetAvailableIpList()
        {
            List<string> result = new List<string>();
            lock (ipList)
            {
                // Callers get a copy, so they can enumerate it without holding the lock.
                foreach (ipType item in ipList) result.Add(item.ip);
            }
            return result;
        }

        /// <summary>
        /// Returns ip of primary server or empty string
        /// </summary>
        public string GetPrimaryIp()
        {
            lock (ipList)
            {
                // Uniqueness is kept per IP, not per role, so this returns the first of possibly
                // several primaries.
                int index = ipList.FindIndex(x => x.ipRole == dmslib.RoleInSystem.PrimaryServer);
                if (index != -1) return ipList[index].ip;
            }
            return "";
        }

        /// <summary>
        /// Returns ip of secondary server or empty string
        /// </summary>
        public string GetSecondaryIp()
        {
            lock (ipList)
            {
                int index = ipList.FindIndex(x => x.ipRole == dmslib.RoleInSystem.SecondaryServer);
                if (index != -1) return ipList[index].ip;
            }
            return "";
        }

        /// <summary>
        /// Clears ip list
        /// </summary>
        public void Clear()
        {
            lock (ipList)
            {
                ipList.Clear();
            }
        }
    }
}
