/*
 * Holds the Skype for Business fields of an audit record on top of AuditData, with each public
 * property wrapping a private auto-property. Two getters fill in missing values, so a caller
 * reading a record never gets null for the cmdlet version or the parameter list.
 */
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Timers;
using System.Security.Cryptography;
using O365Audit;
using System.Data.SQLite;
using System.Web.Security;
using System.Web.Script.Serialization;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Windows.Forms;
using System.Net.Http;
using System.Transactions;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Web;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace O365Audit
{
    public class SkypeAuditData : AuditData
    {
        public int SkypeForBusinessEventType
        {
            get
            {
                return _SkypeForBusinessEventType;
            }
            set
            {
                _SkypeForBusinessEventType = value;
            }
        }
        /// <summary>
        /// Backing store is a private auto-property rather than a field, so the public property
        /// only passes values through.
        /// </summary>
        private int _SkypeForBusinessEventType { get; set; }

        public bool ExternalAccess
        {
            get
            {
                return _ExternalAccess;
            }

            set
            {
                _ExternalAccess = value;
            }
        }
        private bool _ExternalAccess { get; set; }

        public string CmdletVersion
        {
            get
            {
                // Null and empty both read back as string.Empty, so a record with no cmdlet
                // version still yields a usable string.
                if (string.IsNullOrEmpty(_CmdletVersion))
                {
                    return string.Empty;
                }
                else
                {
                    return _CmdletVersion;
                }
            }
            set
            {
                _CmdletVersion = value;
            }
        }
        private string _CmdletVersion { get; set; }

        public List<ExtendedProperty> Parameters
        {
            get
            {
                // Creates the list on the first read. If null is assigned through the setter, the
                // next read returns a new empty list, so callers can add to Parameters without a
                // null check.
                if (_Parameters == null)
                {
                    _Parameters = new List<ExtendedProperty>();
                }

                return _Parameters;
            }

            set
            {
                _Parameters = value;
            }
        }
        private List<ExtendedProperty> _Parameters { get; set; }
    }
}
