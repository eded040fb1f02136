using System.IO;

namespace dmslib
{
    // Licence-request file: company and user name, sent when a licence is bought.
    public class LIF
    {
        public class DataType
        {
            public string Company = "";
            public string Username = "";
        }

        public DataType Read(string path)
        {
            DataType data = new DataType();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.StartsWith("Company=")) data.Company = line.Substring(8);
                else if (line.StartsWith("Username=")) data.Username = line.Substring(9);
            }
            return data;
        }

        // header: text put before the data (the caller passes "").
        public void Create(string header, string path, string company, string username)
        {
            File.WriteAllText(path, (string.IsNullOrEmpty(header) ? "" : header + "\r\n") + "Company=" + company + "\r\nUsername=" + username + "\r\n");
        }
    }
}
