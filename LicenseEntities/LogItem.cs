/*
 * A serializable data holder for one log entry, with plain get/set properties and no behaviour;
 * Guid is nullable, the other value types are not.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class LogItem
    {
        public long Id { get; set; }
        public Guid? Guid { get; set; }
        public DateTime Date { get; set; }
        public int Thread { get; set; }
        public string Level { get; set; }
        public string Logger { get; set; }
        public string Location { get; set; }
        public string Message { get; set; }
        public string OrigFile { get; set; }
    }
}
