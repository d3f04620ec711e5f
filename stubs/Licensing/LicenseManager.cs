// Stand-in for the licence server's client library (Zalbemex.Licensing), which no registry
// serves. It always refuses: it holds no property, makes no key, and every uploads request
// answers with an error. Nothing can pass it.
using System;
using System.Data;

namespace Zalbemex.Licensing
{
    public static class LicenseManager
    {
        private static DataSet _uploads = new DataSet();

        public static bool ReadOnly { get; set; }

        public static bool DisableUI { get; set; }

        public static Guid InstanceIdentity { get; set; }

        public static DataSet UploadsDataSet
        {
            get { return _uploads; }
        }

        public static void Initialize(bool reload)
        {
        }

        /// <summary>
        /// No licence property is held here.
        /// </summary>
        public static object GetProperty(object license, string name)
        {
            return null;
        }

        /// <summary>
        /// The licence server is out of reach: the "Requests" table gets an "Error" column and the
        /// refusal.
        /// </summary>
        public static void GetUploadsInternal(string uploadType)
        {
            DataTable requests = new DataTable("Requests");
            requests.Columns.Add("Error", typeof(string));
            requests.Rows.Add("The licence server refused the request for " + uploadType + ".");
            _uploads = new DataSet();
            _uploads.Tables.Add(requests);
        }
    }

    /// <summary>
    /// The result of a licence check; the stand-in never grants one.
    /// </summary>
    public class LicenseInfo
    {
    }
}
