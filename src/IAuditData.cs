using System;

namespace O365Audit
{
    /// <summary>
    /// Interface for AuditData class
    /// </summary>
    public interface IAuditData
    {
        /// <summary>
        /// Gets or sets DomainName of the CreationTime
        /// </summary>
        string DomainName { get; set; }
        /// <summary>
        /// Gets or set current DateTime
        /// </summary>
        DateTime CreationTime { get; set; }
        /// <summary>
        /// Gets or sets GUID of Organizational Id
        /// </summary>
        Guid OrganizationId { get; set; }
        /// <summary>
        /// Gets/Sets the operation name
        /// </summary>
        String Operation { get; set; }
        /// <summary>
        /// Gets/Sets version number
        /// </summary>
        string Version { get; set; }
        /// <summary>
        /// Gets/Sets Record Type
        /// </summary>
        string RecordType { get; set; }
        /// <summary>
        /// Gets/Sets User key (AD-FS User's only)
        /// </summary>
        string UserKey { get; set; }
        /// <summary>
        /// Gets/Sets user type (Admin/Regular)
        /// </summary>
        string UserType { get; set; }
        /// <summary>
        /// Gets/Sets Client's IP address
        /// </summary>
        string ClientIP { get; set; }
        /// <summary>
        /// Gets/Sets item type
        /// </summary>
        string ItemType { get; set; }
        /// <summary>
        /// Gets/Sets audit scope
        /// </summary>
        AuditLogScope Scope { get; set; }
        /// <summary>
        /// Gets/Sets object Id (Mainly file path)
        /// </summary>
        string ObjectId { get; set; }
        /// <summary>
        /// Gets/Sets user Id (Mainly email address of users)
        /// </summary>
        string UserId { get; set; }
        /// <summary>
        /// Gets/Sets modified properties
        /// </summary>
        ModifiedProperties[] ModifiedProperties { get; set; }
        /// <summary>
        /// Gets/Sets the specific Guid for each AuditData entry
        /// </summary>
        Guid Id { get; set; }
        /// <summary>
        /// Gets/Sets the workload (Exchange/SharePoint/OneDrive etc.)
        /// </summary>
        string Workload { get; set; }
        /// <summary>
        /// Gets/Sets Result status
        /// </summary>
        string ResultStatus { get; set; }

    }
}
