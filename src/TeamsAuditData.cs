/*
 * Holds the Teams-specific fields of an audit record on top of the fields inherited from
 * AuditData, along with the member and key/value entry types that its lists carry. Each public
 * property wraps a private auto-property, and its getter turns a missing value into a default:
 * text getters return string.Empty and list getters return a fresh empty list. Readers can
 * therefore format or iterate any field without null checks. The backing value itself stays null
 * until a setter assigns it. The int and Guid fields need no guard and read 0 or default(Guid)
 * when unset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace O365Audit
{
    internal class TeamsAuditData : AuditData
    {
        /// <summary>
        /// Only null is replaced here; an empty string passes through unchanged, so callers still
        /// get the same string.Empty that the other getters return.
        /// </summary>
        public string AddOnGuid
        {
            get
            {
                if (_AddOnGuid == null)
                {
                    return string.Empty;
                }
                return _AddOnGuid;
            }
            set
            {
                _AddOnGuid = value;
            }
        }
        /// <summary>
        /// Private auto-property used as the backing store; it stays null until the public setter
        /// runs.
        /// </summary>
        private string _AddOnGuid { get; set; }

        /// <summary>
        /// Plain int pass-through; an unset value reads as 0, so 0 cannot be told apart from a
        /// value that was never set.
        /// </summary>
        public int AddOnType
        {
            get
            {
                return _AddOnType;
            }
            set
            {
                _AddOnType = value;
            }
        }

        private int _AddOnType { get; set; }

        public string TeamGuid
        {
            get
            {
                if (_TeamGuid == null)
                {
                    return string.Empty;
                }
                return _TeamGuid;
            }
            set
            {
                _TeamGuid = value;
            }
        }
        private string _TeamGuid { get; set; }

        public string AddOnName
        {
            get
            {
                // IsNullOrEmpty here and in the getters below gives the same outcome as the null
                // check in AddOnGuid: both null and "" come out as string.Empty.
                if (string.IsNullOrEmpty(_AddOnName))
                {
                    return string.Empty;
                }
                return _AddOnName;
            }
            set
            {
                _AddOnName = value;
            }
        }
        private string _AddOnName { get; set; }

        public string TeamName
        {
            get
            {
                if (string.IsNullOrEmpty(_TeamName))
                {
                    return string.Empty;
                }
                return _TeamName;
            }
            set
            {
                _TeamName = value;
            }
        }
        private string _TeamName { get; set; }

        /// <summary>
        /// No guard is needed because Guid is a value type; an unset field reads as default(Guid).
        /// </summary>
        public Guid AADGroupId
        {
            get
            {
                return _AADGroupId;
            }
            set
            {
                _AADGroupId = value;
            }
        }
        private Guid _AADGroupId { get; set; }

        public string ItemName
        {
            get
            {
                if (string.IsNullOrEmpty(_ItemName))
                {
                    return string.Empty;
                }
                return _ItemName;
            }
            set
            {
                _ItemName = value;
            }
        }
        private string _ItemName { get; set; }

        public string CommunicationType
        {
            get
            {
                if (string.IsNullOrEmpty(_CommunicationType))
                {
                    return string.Empty;
                }
                return _CommunicationType;
            }
            set
            {
                _CommunicationType = value;
            }
        }
        private string _CommunicationType { get; set; }

        public string ChannelGuid
        {
            get
            {
                if (string.IsNullOrEmpty(_ChannelGuid))
                {
                    return string.Empty;
                }
                return _ChannelGuid;
            }
            set
            {
                _ChannelGuid = value;
            }
        }
        private string _ChannelGuid { get; set; }

        public string ChannelName
        {
            get
            {
                if (string.IsNullOrEmpty(_ChannelName))
                {
                    return string.Empty;
                }
                return _ChannelName;
            }
            set
            {
                _ChannelName = value;
            }
        }
        private string _ChannelName { get; set; }

        public string ChannelType
        {
            get
            {
                if (string.IsNullOrEmpty(_ChannelType))
                {
                    return string.Empty;
                }
                return _ChannelType;
            }
            set
            {
                _ChannelType = value;
            }
        }
        private string _ChannelType { get; set; }

        public string TabType
        {
            get
            {
                if (string.IsNullOrEmpty(_TabType))
                {
                    return string.Empty;
                }
                return _TabType;
            }
            set
            {
                _TabType = value;
            }
        }
        private string _TabType { get; set; }

        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(_Name))
                {
                    return string.Empty;
                }
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }
        private string _Name { get; set; }

        public string NewValue
        {
            get
            {
                if (string.IsNullOrEmpty(_NewValue))
                {
                    return string.Empty;
                }
                return _NewValue;
            }
            set
            {
                _NewValue = value;
            }
        }
        private string _NewValue { get; set; }

        public string OldValue
        {
            get
            {
                if (string.IsNullOrEmpty(_OldValue))
                {
                    return string.Empty;
                }
                return _OldValue;
            }
            set
            {
                _OldValue = value;
            }
        }
        private string _OldValue { get; set; }

        /// <summary>
        /// The empty list returned for a null backing value is not stored, so each read builds a
        /// new list and items added to it are lost. Assign a list through the setter before adding
        /// entries.
        /// </summary>
        public List<Members> Members
        {
            get
            {
                if (_Members == null)
                {
                    return new List<Members>();
                }
                return _Members;
            }
            set
            {
                _Members = value;
            }
        }
        private List<Members> _Members { get; set; }

        /// <summary>
        /// Same rule as Members: the fallback list is discarded, so assign a list before adding
        /// key/value entries.
        /// </summary>
        public List<ExtraProperties> ExtraProperties
        {
            get
            {
                if (_ExtraProperties == null)
                {
                    return new List<ExtraProperties>();
                }
                return _ExtraProperties;
            }
            set
            {
                _ExtraProperties = value;
            }
        }
        private List<ExtraProperties> _ExtraProperties { get; set; }
    }


    /// <summary>
    /// One entry of the Members list; these are plain auto-properties with no null handling, so
    /// DisplayName and UPN can read null.
    /// </summary>
    [Serializable]
    public class Members
    {
        public string DisplayName
        {
            get;
            set;
        }

        public MemberRole Role
        {
            get;
            set;
        }

        public string UPN
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Untyped key/value pair; both sides are object, so callers must cast and check for null
    /// themselves.
    /// </summary>
    [Serializable]
    public class ExtraProperties
    {
        public object Key
        {
            get;
            set;
        }
        public object Value
        {
            get;
            set;
        }
    }

}
