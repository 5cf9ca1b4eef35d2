/*
 * Response subtype with no data; its explicit constructor does nothing beyond the default.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class ArchiveLogsResponse : Response
    {
        public ArchiveLogsResponse()
        {
        }
    }
}
