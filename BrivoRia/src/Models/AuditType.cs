namespace BrivoRia.Models
{
    /// <summary>
    /// The kind of action an audit log entry records.
    /// </summary>
    public enum AuditType
    {
        Create,
        Update,
        Delete
    }
}
