/*
 * Log query request in which every member is nullable or a string, so each can be left null; the
 * value types use Nullable, so an unset Id, Thread or date differs from zero.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class GetLicenseServerLogsCommand : Command
    {
        public Guid? Guid { get; set; }
        public long? Id { get; set; }
        public DateTime? MinDate { get; set; }
        public DateTime? MaxDate { get; set; }
        public int? Thread { get; set; }
        public string Level { get; set; }
        public string Logger { get; set; }
        public string Location { get; set; }
        public string Message { get; set; }
        public string OrigFile { get; set; }
    }
}
