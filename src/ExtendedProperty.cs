/*
 * Holds one serializable name and value pair.
 */
using System;

namespace O365Audit
{
    [Serializable]
    public class ExtendedProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
