/*
 * Holds the OneDrive-specific fields of one audit record on top of the AuditData base, as a
 * property bag with no behavior of its own. Each string value is kept in a private auto-property
 * and exposed through a public property whose getter turns null into an empty string. Readers can
 * therefore concatenate, compare or measure any field without a null check. The setters store
 * whatever they receive, so the null-to-empty mapping happens only on read. Site is a Guid and is
 * returned exactly as stored.
 */
namespace O365Audit
{
    using System;

    /// <summary>
    /// Field-based serializers store the private backing values, so an unset string is saved as
    /// null and becomes "" only when read through its public property after loading.
    /// </summary>
    [Serializable()]
    public class OneDriveAuditData : AuditData
    {
        /// <summary>
        /// Backing store for Site; as a private auto-property it is reached only through the public
        /// Site property below.
        /// </summary>
        private Guid _Site { get; set; }
        /// <summary>
        /// Site has no fallback, unlike the string properties: a Guid is a value type, so the
        /// getter returns the last value assigned, or the type's default if none was assigned.
        /// </summary>
        public Guid Site
        {
            get
            {
                var _ = _Site; return _Site;
            }
            set { this._Site = value; }
        }

        /// <summary>
        /// Every string field follows this pair: a private auto-property holds the raw value, and a
        /// public property filters it on read.
        /// </summary>
        private string _ItemType { get; set; }
        public string ItemType
        {
            get
            {
                // A record built without setting ItemType reads back "", and so does one where
                // null was assigned explicitly, so ItemType.Length or ItemType.Trim() never
                // throws.
                if (_ItemType == null)
                    return "";
                return _ItemType;
            }
            // The value is kept as given, with no trimming or validation, so "  " reads back as "
            // "; only null is replaced, and only in the getter.
            set { this._ItemType = value; }
        }

        private string _EventSource { get; set; }
        public string EventSource
        {
            get
            {
                if (_EventSource == null)
                    return "";
                return _EventSource;
            }
            set { this._EventSource = value; }
        }

        private string _SourceName { get; set; }
        public string SourceName
        {
            get
            {
                if (_SourceName == null)
                    return "";
                return _SourceName;
            }
            set { this._SourceName = value; }
        }

        private string _UserAgent { get; set; }
        public string UserAgent
        {
            get
            {
                if (_UserAgent == null)
                    return "";
                return _UserAgent;
            }
            set { this._UserAgent = value; }
        }

        private string _MachineDomainInfo { get; set; }
        public string MachineDomainInfo
        {
            get
            {
                if (_MachineDomainInfo == null)
                    return "";
                return _MachineDomainInfo;
            }
            set { this._MachineDomainInfo = value; }
        }

        private string _MachineId { get; set; }
        public string MachineId
        {
            get
            {
                if (_MachineId == null)
                    return "";
                return _MachineId;
            }
            set { this._MachineId = value; }
        }

        /// <summary>
        /// SiteUrl is stored apart from Site and nothing ties the two together, so setting one
        /// leaves the other unchanged.
        /// </summary>
        private string _SiteUrl { get; set; }
        public string SiteUrl
        {
            get
            {
                if (_SiteUrl == null)
                    return "";
                return _SiteUrl;
            }
            set { this._SiteUrl = value; }
        }

        /// <summary>
        /// The source and destination properties are independent: setting SourceFileName does not
        /// fill SourceFileExtension or any destination field, so each has to be assigned on its
        /// own.
        /// </summary>
        private string _SourceRelativeUrl { get; set; }
        public string SourceRelativeUrl
        {
            get
            {
                if (_SourceRelativeUrl == null)
                    return "";
                return _SourceRelativeUrl;
            }
            set { this._SourceRelativeUrl = value; }
        }

        private string _SourceFileName { get; set; }
        public string SourceFileName
        {
            get
            {
                if (_SourceFileName == null)
                    return "";
                return _SourceFileName;
            }
            set { this._SourceFileName = value; }
        }

        private string _SourceFileExtension { get; set; }
        public string SourceFileExtension
        {
            get
            {
                if (_SourceFileExtension == null)
                    return "";
                return _SourceFileExtension;
            }
            set { this._SourceFileExtension = value; }
        }

        /// <summary>
        /// A record with no destination reads "" from each destination property, so
        /// DestinationFileName == "" covers both the unset case and the explicitly empty case.
        /// </summary>
        private string _DestinationRelativeUrl { get; set; }
        public string DestinationRelativeUrl
        {
            get
            {
                if (_DestinationRelativeUrl == null)
                    return "";
                return _DestinationRelativeUrl;
            }
            set { this._DestinationRelativeUrl = value; }
        }

        private string _DestinationFileName { get; set; }
        public string DestinationFileName
        {
            get
            {
                if (_DestinationFileName == null)
                    return "";
                return _DestinationFileName;
            }
            set { this._DestinationFileName = value; }
        }

        private string _DestinationFileExtension { get; set; }
        public string DestinationFileExtension
        {
            get
            {
                if (_DestinationFileExtension == null)
                    return "";
                return _DestinationFileExtension;
            }
            set { this._DestinationFileExtension = value; }
        }

        /// <summary>
        /// SharingType and TargetUserOrGroupType are not checked against any fixed set of values,
        /// so any text that is assigned is returned unchanged.
        /// </summary>
        private string _UserSharedWith { get; set; }
        public string UserSharedWith
        {
            get
            {
                if (_UserSharedWith == null)
                    return "";
                return _UserSharedWith;
            }
            set { this._UserSharedWith = value; }
        }

        private string _SharingType { get; set; }
        public string SharingType
        {
            get
            {
                if (_SharingType == null)
                    return "";
                return _SharingType;
            }
            set { this._SharingType = value; }
        }
        
        private string _TargetUserOrGroupName { get; set; }
        public string TargetUserOrGroupName
        {
            get
            {
                if (_TargetUserOrGroupName == null)
                    return "";
                return _TargetUserOrGroupName;
            }
            set { this._TargetUserOrGroupName = value; }
        }

        private string _TargetUserOrGroupType { get; set; }
        public string TargetUserOrGroupType
        {
            get
            {
                if (_TargetUserOrGroupType == null)
                    return "";
                return _TargetUserOrGroupType;
            }
            set { this._TargetUserOrGroupType = value; }
        }

        /// <summary>
        /// EventData is kept as one opaque string and is never parsed here, so any structure inside
        /// it is left to whoever reads the property.
        /// </summary>
        private string _EventData { get; set; }
        public string EventData
        {
            get
            {
                if (_EventData == null)
                    return "";
                return _EventData;
            }
            set { this._EventData = value; }
        }

        private string _CustomEvent { get; set; }
        public string CustomEvent
        {
            get
            {
                if (_CustomEvent == null)
                    return "";
                return _CustomEvent;
            }
            set { this._CustomEvent = value; }
        }
        private string _ModifiedObjectResolvedName { get; set; }
        public string ModifiedObjectResolvedName
        {
            get
            {
                if (_ModifiedObjectResolvedName == null)
                    return "";
                return _ModifiedObjectResolvedName;
            }
            set { this._ModifiedObjectResolvedName = value; }
        }
        private string _Parameters { get; set; }
        public string Parameters
        {
            get
            {
                if (_Parameters == null)
                    return "";
                return _Parameters;
            }
            set { this._Parameters = value; }
        }

        /// <summary>
        /// ExternalAccess is a string rather than a bool, so it returns exactly what was assigned
        /// and reads "" when unset instead of false.
        /// </summary>
        private string _ExternalAccess { get; set; }
        public string ExternalAccess
        {
            get
            {
                if (_ExternalAccess == null)
                    return "";
                return _ExternalAccess;
            }
            set { this._ExternalAccess = value; }
        }
        private string _OriginatingServer { get; set; }
        public string OriginatingServer
        {
            get
            {
                if (_OriginatingServer == null)
                    return "";
                return _OriginatingServer;
            }
            set { this._OriginatingServer = value; }
        }

        /// <summary>
        /// A field added after this one keeps reads null-free only if it copies the same private
        /// store and null-to-empty getter.
        /// </summary>
        private string _OrganizationName { get; set; }
        public string OrganizationName
        {
            get
            {
                if (_OrganizationName == null)
                    return "";
                return _OrganizationName;
            }
            set { this._OrganizationName = value; }
        }
    }
}
