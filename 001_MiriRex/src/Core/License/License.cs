using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.MvInterface.Database;

namespace LorleRen.MiriRex.Core.License
{
    /// <summary>
    /// A licence: an XML document whose root holds one element per member (LastModificationDate,
    /// ActivationDate, Expiration, Interval, Tolerance, Count, LastActivationCount, ActivationKey, Certificate,
    /// LicenseContentVersion) and ServerAdresses with Server host/port elements. It is saved where it was
    /// read from: the file license-client.key or the license column of SyncClients. An upgrade from the licence
    /// server comes as an XML snippet whose elements replace the licence's own (MergeData).
    /// </summary>
    class License
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        private XmlDocument document;
        private string fileName;
        private object syncClientId;

        public string xmlSnipet;

        public static License CreateLicenseFromFile(string fileName)
        {
            XmlDocument document = new XmlDocument();
            document.Load(fileName);
            return new License(document, fileName, null);
        }

        public static License CreateLicenseFromDatabase()
        {
            IDataReader reader = GS.DatabaseConnection.ExecuteReader("SELECT id, license FROM SyncClients");
            try
            {
                if (!reader.Read())
                    throw new Exception("There is no row in SyncClients");
                XmlDocument document = new XmlDocument();
                document.LoadXml(reader["license"].ToString());
                return new License(document, null, reader["id"]);
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>
        /// Reads every member once, so that a licence in a wrong format is refused when it is loaded.
        /// </summary>
        private License(XmlDocument document, string fileName, object syncClientId)
        {
            this.document = document;
            this.fileName = fileName;
            this.syncClientId = syncClientId;
            if (document.DocumentElement.Name != "license")
                throw new FormatException("Not a license");
            object check = new object[] { LastModificationDate, ActivationDate, Expiration, Interval, Tolerance, Count, LastActivationCount };
        }

        private string Get(string name)
        {
            XmlElement element = document.DocumentElement[name];
            if (element == null)
                throw new FormatException("The license has no " + name);
            return element.InnerText;
        }

        private string GetOptional(string name)
        {
            XmlElement element = document.DocumentElement[name];
            return element == null ? null : element.InnerText;
        }

        private void Set(string name, string value)
        {
            XmlElement element = document.DocumentElement[name];
            if (element == null)
                element = (XmlElement)document.DocumentElement.AppendChild(document.CreateElement(name));
            element.InnerText = value ?? "";
        }

        private DateTime GetDate(string name)
        {
            return DateTime.ParseExact(Get(name), DateFormat, CultureInfo.InvariantCulture);
        }

        private void SetDate(string name, DateTime value)
        {
            Set(name, value.ToString(DateFormat, CultureInfo.InvariantCulture));
        }

        public DateTime LastModificationDate
        {
            get { return GetDate("LastModificationDate"); }
            set { SetDate("LastModificationDate", value); }
        }

        public DateTime ActivationDate
        {
            get { return GetDate("ActivationDate"); }
            set { SetDate("ActivationDate", value); }
        }

        public DateTime Expiration
        {
            get { return GetDate("Expiration"); }
        }

        /// <summary>Days between two online activations.</summary>
        public int Interval
        {
            get { return int.Parse(Get("Interval"), CultureInfo.InvariantCulture); }
        }

        /// <summary>Days past the interval during which the application still runs without an activation.</summary>
        public int Tolerance
        {
            get { return int.Parse(Get("Tolerance"), CultureInfo.InvariantCulture); }
        }

        /// <summary>How many activations the licence allows (0: none needed).</summary>
        public int Count
        {
            get { return int.Parse(Get("Count"), CultureInfo.InvariantCulture); }
        }

        public int LastActivationCount
        {
            get { return int.Parse(Get("LastActivationCount"), CultureInfo.InvariantCulture); }
            set { Set("LastActivationCount", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public string ActivationKey
        {
            get { return GetOptional("ActivationKey"); }
            set { Set("ActivationKey", value); }
        }

        public string Certificate
        {
            get { return GetOptional("Certificate"); }
            set { Set("Certificate", value); }
        }

        public string LicenseContentVersion
        {
            get { return GetOptional("LicenseContentVersion"); }
            set { Set("LicenseContentVersion", value); }
        }

        /// <summary>The licence servers: host and port (empty: the default port).</summary>
        public IEnumerable<KeyValuePair<string, string>> ServerAdresses
        {
            get
            {
                List<KeyValuePair<string, string>> servers = new List<KeyValuePair<string, string>>();
                foreach (XmlElement server in document.DocumentElement.SelectNodes("ServerAdresses/Server"))
                    servers.Add(new KeyValuePair<string, string>(server.GetAttribute("host"), server.GetAttribute("port")));
                return servers;
            }
        }

        /// <summary>
        /// Takes the elements of the upgrade snippet (xmlSnipet, its root's children) in place of the licence's own.
        /// </summary>
        public void MergeData()
        {
            XmlDocument snippet = new XmlDocument();
            snippet.LoadXml(xmlSnipet);
            foreach (XmlNode node in snippet.DocumentElement.ChildNodes)
            {
                if (!(node is XmlElement))
                    continue;
                XmlNode imported = document.ImportNode(node, true);
                XmlElement old = document.DocumentElement[node.Name];
                if (old != null)
                    document.DocumentElement.ReplaceChild(imported, old);
                else
                    document.DocumentElement.AppendChild(imported);
            }
        }

        public void SaveLicense()
        {
            if (fileName != null)
                document.Save(fileName);
            else
                GS.DatabaseConnection.ExecuteNonQuery(string.Format("UPDATE SyncClients SET license = '{0}' WHERE id = {1}", document.OuterXml.Replace("'", "''"), syncClientId));
        }
    }
}
