/*
 * Reads the customer list from Customers.xml in the config folder under the main directory. The
 * path is fixed in the constructor. GetCustomerList deserializes the file again on each call, so
 * edits to the file show up without rebuilding this object.
 */
using System.Collections.Generic;
using System.IO;

namespace dmslib
{
    public class ContactPerson
    {
        public string fullName;
        public string emailAddress;
    }

    public class Customer
    {
        public string CompanyName;
        public string Address;
        /// <summary>
        /// Starts as an empty list, so a new Customer has no null Contacts.
        /// </summary>
        public List<ContactPerson> Contacts = new List<ContactPerson>();
    }

    // Customer list kept in <main>\<config folder>\Customers.xml.
    public class Customers
    {
        public const string FILENAME = "Customers.xml";
        private readonly string filepath;

        public Customers(MainData mainData)
        {
            filepath = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, FILENAME);
        }

        public List<Customer> GetCustomerList()
        {
            // A null result from Serialization becomes an empty list, so callers never get null.
            return Serialization.DeserializeObject<List<Customer>>(filepath) ?? new List<Customer>();
        }
    }
}
