namespace O365Audit
{
    /// <summary>
    /// Audit rules to follow while searching audit logs
    /// </summary>
    public enum AuditSelectionRule
    {
        /// <summary>
        /// Controls how a selection is applied: all items, only the selected ones, or every item
        /// except the selected ones.
        /// </summary>
        All,
        SelectedOnly,
        AllButExcludingSelected,
    }
}
