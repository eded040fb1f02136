using System;
using System.Collections.Generic;
using System.Linq;

namespace dmslib
{
    // One SQL server (ip, port = SQL instance name) and its jobs.
    public class DatabaseType
    {
        public string ip;
        public string port;
        public List<JobType> jobList = new List<JobType>();
    }

    // A row of JobList; units are loaded on demand.
    public class JobType
    {
        public int id;
        public string identifier;
        public string name;
        public DateTime startJob;
        public DateTime stopJob; // default = job still running
        public int jobType;
        public double dataSize;
        public List<UnitType> unitList = new List<UnitType>();
    }

    // A data source of a job.
    public class UnitType
    {
        public string connection;
        public string name;
        public string nameUser;
        public List<ChannelType> channelList = new List<ChannelType>();
    }

    // A channel of a unit as stored in SQL.
    public class ChannelType
    {
        public string name;
        public string nameUser;
        public string channelTranslations;
        public string unit;
        public string parameters;
        public bool isSelected;
    }

    // A channel chosen for a view.
    public class ChannelViewType
    {
        public string serverIp;
        public string identifier;
        public string jobName;
        public string unitConnection;
        public string unitName;
        public string unitNameUser;
        public string channelName;
        public string channelNameUser { get; set; }
        public string channelUnitName;
        public string channelUnitNameUser;
        public int decimalCount;
        public int orderIndex;
        public int yAxisId;
        public double rangeMin { get; set; }
        public double rangeMax { get; set; }
        // Calibration of the shown value against the stored one (UnitConverter.CalculateValue factors/offsets).
        public double A0 = 1;
        public double A1 = 1;
        public double B0;
        public double B1;
        public string Parameters;

        public static int GetNumberOfUnits(List<ChannelViewType> channels)
        {
            return channels.Select(c => c.unitConnection).Distinct().Count();
        }
    }

    // A channel definition in a unit's channel-list file.
    public class ChannelListType
    {
        public string name { get; set; }
        public string nameUser { get; set; }
        public string unit { get; set; }
    }

    // A unit definition in UnitList.txt.
    public class UnitListType
    {
        public string id;
        public string name;
        public string nameUser;
        public string manufacturer;
        public string connectionType;
        public string channelListFilename;
        public string ethIP;
        public bool isSelected;

        // The text a list shows: the user name, else the name.
        public override string ToString() { return string.IsNullOrEmpty(nameUser) ? name : nameUser; }
    }

    public class ServerIpAndPortType
    {
        public string ip;
        public string port;
    }

    // First/last Id and DateTime of a data table, and of its filtered range (-1 = none).
    public class DataTableInfoType
    {
        public int startID = -1;
        public int endID = -1;
        public int startFilteredID = -1;
        public int endFilteredID = -1;
        public DateTime startDateTime;
        public DateTime endDateTime;
        public DateTime startFilteredDateTime;
        public DateTime endFilteredDateTime;
    }
}
