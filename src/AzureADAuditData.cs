/*
 * Holds the fields of one directory audit record on top of the AuditData base. Every string
 * property reads back as an empty string and every list property as an empty list while its
 * backing member is null, so callers never have to null-check. The setters store whatever they are
 * given, null included, and the getter falls back again on the next read. The two integer
 * properties have no such handling and read 0 until they are set.
 */
using System;
using System.Collections.Generic;

namespace O365Audit
{
    [Serializable]
    public class AzureADAuditData : AuditData
    {
        /// <summary>
        /// Plain integer code with no mapping in this class; it reads 0 until set.
        /// </summary>
        public int AzureActiveDirectoryEventType { get; set; }
        /// <summary>
        /// Reads return the stored list, or an empty one while nothing is stored.
        /// </summary>
        public List<ExtendedProperty> ExtendedProperties
        {
            get
            {
                if (_ExtendedProperties == null)
                {
                    // While unset, each read builds a new empty list, so items added to that list
                    // are lost; assign a list through the setter to keep entries.
                    return new List<ExtendedProperty>();
                }
                else
                {
                    return _ExtendedProperties;
                }
            }

            set
            {
                // Storing null is allowed and only brings back the empty-list fallback.
                _ExtendedProperties = value;
            }
        }
        /// <summary>
        /// Private auto-properties act as the backing stores here, so the null checks above see the
        /// raw assigned value.
        /// </summary>
        private List<ExtendedProperty> _ExtendedProperties { get; set; }
        /// <summary>
        /// Same rule as ExtendedProperties: a new empty list on every read until a list is
        /// assigned.
        /// </summary>
        public List<IdentityTypeValuePair> Actor
        {
            get
            {
                if (_Actor == null)
                {
                    return new List<IdentityTypeValuePair>();
                }
                else
                {
                    return _Actor;
                }
            }

            set
            {
                _Actor = value;
            }
        }
        private List<IdentityTypeValuePair> _Actor { get; set; }
        /// <summary>
        /// Like every string property below, this maps a stored null to an empty string on read.
        /// </summary>
        public string ActorContextId
        {
            get
            {
                if (_ActorContextId == null)
                {
                    return "";
                }
                else
                {
                    return _ActorContextId;
                }
            }

            set
            {
                _ActorContextId = value;
            }
        }
        private string _ActorContextId { get; set; }
        public string ActorIpAddress
        {
            get
            {
                if (_ActorIpAddress == null)
                {
                    return "";
                }
                else
                {
                    return _ActorIpAddress;
                }
            }

            set
            {
                _ActorIpAddress = value;
            }
        }
        private string _ActorIpAddress { get; set; }
        public string InterSystemsId
        {
            get
            {
                if (_InterSystemsId == null)
                {
                    return "";
                }
                else
                {
                    return _InterSystemsId;
                }
            }

            set
            {
                _InterSystemsId = value;
            }
        }
        private string _InterSystemsId { get; set; }
        public string IntraSystemsId
        {
            get
            {
                if (_IntraSystemsId == null)
                {
                    return "";
                }
                else
                {
                    return _IntraSystemsId;
                }
            }

            set
            {
                _IntraSystemsId = value;
            }
        }
        private string _IntraSystemsId { get; set; }

        /// <summary>
        /// Same null-to-empty rule; the value is stored and returned unchanged otherwise.
        /// </summary>
        public string SupportTicketId
        {
            get
            {
                if (_SupportTicketId == null)
                {
                    return "";
                }
                else
                {
                    return _SupportTicketId;
                }
            }

            set
            {
                _SupportTicketId = value;
            }
        }
        private string _SupportTicketId { get; set; }
        /// <summary>
        /// Mirrors Actor: an unset Target yields a new empty list on each read, so appending to it
        /// has no lasting effect.
        /// </summary>
        public List<IdentityTypeValuePair> Target
        {
            get
            {
                if (_Target == null)
                {
                    return new List<IdentityTypeValuePair>();
                }
                else
                {
                    return _Target;
                }
            }

            set
            {
                _Target = value;
            }
        }
        private List<IdentityTypeValuePair> _Target { get; set; }
        public string TargetContextId
        {
            get
            {
                if (_TargetContextId == null)
                {
                    return "";
                }
                else
                {
                    return _TargetContextId;
                }
            }

            set
            {
                _TargetContextId = value;
            }
        }
        private string _TargetContextId { get; set; }
        /// <summary>
        /// Null-to-empty string, like the other text fields.
        /// </summary>
        public string Application
        {
            get
            {
                if (_Application == null)
                {
                    return "";
                }
                else
                {
                    return _Application;
                }
            }

            set
            {
                _Application = value;
            }
        }
        private string _Application { get; set; }
        public string Client
        {
            get
            {
                if (_Client == null)
                {
                    return "";
                }
                else
                {
                    return _Client;
                }
            }

            set
            {
                _Client = value;
            }
        }
        private string _Client { get; set; }
        /// <summary>
        /// Integer like AzureActiveDirectoryEventType, so there is no fallback and an unset value
        /// reads 0.
        /// </summary>
        public int LoginStatus { get; set; }
        public string UserDomain
        {
            get
            {
                if (_UserDomain == null)
                {
                    return "";
                }
                else
                {
                    return _UserDomain;
                }
            }

            set
            {
                _UserDomain = value;
            }
        }
        private string _UserDomain { get; set; }
        public string ApplicationId
        {
            get
            {
                if (_ApplicationId == null)
                {
                    return "";
                }
                else
                {
                    return _ApplicationId;
                }
            }

            set
            {
                _ApplicationId = value;
            }
        }
        private string _ApplicationId { get; set; }
        /// <summary>
        /// The last string property, with the same rule: a null setter value later reads back as an
        /// empty string.
        /// </summary>
        public string LogonError
        {
            get
            {
                if (_LogonError == null)
                {
                    return "";
                }
                else
                {
                    return _LogonError;
                }
            }

            set
            {
                _LogonError = value;
            }
        }
        private string _LogonError { get; set; }
    }

    
}
