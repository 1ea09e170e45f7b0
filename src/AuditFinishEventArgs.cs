/*
 * Carries an audit run's outcome to handlers: the collected JSON records, the success and partial
 * flags, and the error text.
 */
using System;
using System.Collections.Generic;

namespace O365Audit
{
    public class AuditFinishEventArgs : EventArgs
    {
        public List<string> AuditDataJSONCollection { get; set; }
        public bool Success { get; set; }
        public bool IsPartial { get; set; }
        public string ErrorString { get; set; }
    }
}
