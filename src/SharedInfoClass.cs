/*
 * Holds the data for audit records. AuditData is one record: its string properties never return
 * null, and the [Serializable] attribute lets it and ModifiedProperties go through runtime
 * serialization. ModifiedProperties stores each changed field as untyped old and new values.
 * AuditFinishData pairs a SourceDomainInfo with a list of strings, and Dispose clears both
 * references and requests a garbage collection.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Web;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Dynamic;

using System.Net.Http;
using System.Net.Http.Headers;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

using System.Runtime.InteropServices;




namespace O365Audit
{
    /// <summary>
    /// Each string getter returns "" when its backing value is null, so callers can compare or
    /// concatenate without null checks. The DateTime and Guid properties are value types and read
    /// as DateTime.MinValue or Guid.Empty until set.
    /// </summary>
    [Serializable]
    public class AuditData : IAuditData
    {

        public DateTime CreationTime { get { return _CreationTime; } set { _CreationTime = value; } }

        private DateTime _CreationTime { get; set; }


        public string DomainName { get { if (_DomainName == null) { return ""; } else { return _DomainName; } } set { _DomainName = value; } }

        private string _DomainName { get; set; }


        public string ItemType { get { if (_ItemType == null) { return ""; } else { return _ItemType; } } set { _ItemType = value; } }

        private string _ItemType { get; set; }



        public Guid OrganizationId { get { return _OrganizationId; } set { _OrganizationId = value; } }

        private Guid _OrganizationId { get; set; }


        public string Operation { get { if (_Operation == null) { return ""; } else { return _Operation; } } set { _Operation = value; } }

        private string _Operation { get; set; }


        public string RecordType { get { if (_RecordType == null) { return ""; } else { return _RecordType; } } set { _RecordType = value; } }

        private string _RecordType { get; set; }


        public string UserKey { get { if (_UserKey == null) { return ""; } else { return _UserKey; } } set { _UserKey = value; } }

        private string _UserKey { get; set; }



        public string UserType { get { if (_UserType == null) { return ""; } else { return _UserType; } } set { _UserType = value; } }

        private string _UserType { get; set; }



        public string Version { get { if (_Version == null) { return ""; } else { return _Version; } } set { _Version = value; } }

        private string _Version { get; set; }

        public string ClientIP { get { if (_ClientIP == null) { return ""; } else { return _ClientIP; } } set { _ClientIP = value; } }

        private string _ClientIP { get; set; }

        /// <summary>
        /// Scope and ModifiedProperties have no such fallback and return their default value when
        /// unset.
        /// </summary>
        public AuditLogScope Scope { get; set; }

        public string ObjectId { get { if (_ObjectId == null) { return ""; } else { return _ObjectId; } } set { _ObjectId = value; } }
        public string _ObjectId { get; set; }

        public string UserId { get { if (_UserId == null) { return ""; } else { return _UserId; } } set { _UserId = value; } }

        private string _UserId { get; set; }


        /// <summary>
        /// Null unless a caller assigned an array; each element describes one changed property.
        /// </summary>
        public ModifiedProperties[] ModifiedProperties { get; set; }


        public Guid Id { get { return _id; } set { _id = value; } }

        private Guid _id { get; set; }


        public string Workload { get { if (_Workload == null) { return ""; } else { return _Workload; } } set { _Workload = value; } }

        private string _Workload { get; set; }


        public string ResultStatus { get { if (_ResultStatus == null) { return ""; } else { return _ResultStatus; } } set { _ResultStatus = value; } }

        private string _ResultStatus { get; set; }


    }

    /// <summary>
    /// Name, NewValue and OldValue are typed object, so values of any shape can be held without
    /// conversion.
    /// </summary>
    [Serializable]
    public class ModifiedProperties
    {

        public object Name { get; set; }

        public object NewValue { get; set; }

        public object OldValue { get; set; }

    }

    public class AuditFinishData : IDisposable
    {

        /// <summary>
        /// The finalizer runs Dispose, so the references are cleared even without an explicit call.
        /// Dispose does not suppress finalization, so it can run twice; the second run only clears
        /// references that are already null.
        /// </summary>
        ~AuditFinishData() => Dispose();

        public SourceDomainInfo SourceDomainInfo { get; set; }

        public List<string> AuditData { get; set; }


        public void Dispose()
        {
            this.SourceDomainInfo = null;
            this.AuditData = null;
            // Forces a collection right after the list is dropped, so its strings can be reclaimed
            // if nothing else refers to them.
            GC.Collect();
        }


    }

}
