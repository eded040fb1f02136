/*
 * Reads and writes the name/value properties of one job, picked by its identifier. The constructor
 * fixes the connection string for the given server address and the fully qualified table name, and
 * every statement filters on that identifier or on a row ID, always passed as parameters. Reading
 * and writing catch all errors and report them only through the bool result; DeleteProperty
 * reports nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace dmslib
{
    // Name/value properties of a job: rows of the table JobProperties (dmslib.sql) on the job's server.
    public class JobProperties
    {
        public class PropertyType
        {
            /// <summary>
            /// A value of 0 or less marks a property that is not stored yet; WriteJobProperties
            /// then matches it by name instead of by ID.
            /// </summary>
            public int ID;
            public string PropertyName;
            public string PropertyValue;
            public string PropertyKey;
        }

        private string identifier;
        private string connectionString;
        private string table;

        public JobProperties(string identifier, MainData mainData, string ip)
        {
            this.identifier = identifier;
            connectionString = DB.GetConnectionString(ip, mainData);
            table = DB.T(mainData.SQLDatabaseName, "JobProperties");
        }

        /// <summary>
        /// Convert.ToString turns a database NULL into "", so a missing value or key comes back as
        /// an empty string, not null.
        /// </summary>
        internal static List<PropertyType> ToProperties(DataTable dt)
        {
            return dt.Rows.Cast<DataRow>().Select(r => new PropertyType
            {
                ID = Convert.ToInt32(r["ID"]),
                PropertyName = Convert.ToString(r["PropertyName"]),
                PropertyValue = Convert.ToString(r["PropertyValue"]),
                PropertyKey = Convert.ToString(r["PropertyKey"])
            }).ToList();
        }

        public bool TryReadJobProperties(out List<PropertyType> properties)
        {
            try
            {
                // Rows come back in ID order, which is insertion order for the IDs the table
                // assigns.
                properties = ToProperties(DB.Select(connectionString, "SELECT ID, PropertyName, PropertyValue, PropertyKey FROM " + table +
                    " WHERE Identifier = @id ORDER BY ID", "@id", identifier));
                return true;
            }
            catch { properties = new List<PropertyType>(); return false; }
        }

        // ID > 0: update that row; otherwise update the row of the same name, or insert one.
        public bool WriteJobProperties(List<PropertyType> properties)
        {
            try
            {
                foreach (PropertyType p in properties)
                {
                    // One argument array serves both statements; each statement uses only the
                    // parameters it names.
                    object[] args = { "@id", identifier, "@n", p.PropertyName, "@v", p.PropertyValue, "@k", p.PropertyKey, "@pid", p.ID };
                    if (p.ID > 0)
                        DB.Execute(connectionString, "UPDATE " + table + " SET PropertyName = @n, PropertyValue = @v, PropertyKey = @k, ModificationDateTimeUTC = GETUTCDATE() WHERE ID = @pid", args);
                    else
                        DB.Execute(connectionString, "UPDATE " + table + " SET PropertyValue = @v, PropertyKey = ISNULL(@k, PropertyKey), ModificationDateTimeUTC = GETUTCDATE() WHERE Identifier = @id AND PropertyName = @n; " +
                            "IF @@ROWCOUNT = 0 INSERT INTO " + table + " (Identifier, PropertyName, PropertyValue, PropertyKey) VALUES (@id, @n, @v, @k)", args);
                }
                // Statements run one by one, so an error partway leaves the earlier properties
                // written and returns false.
                return true;
            }
            catch { return false; }
        }

        public void DeleteProperty(int propertyId)
        {
            // A failed delete is ignored silently.
            try { DB.Execute(connectionString, "DELETE FROM " + table + " WHERE ID = @pid", "@pid", propertyId); }
            catch { }
        }
    }
}
