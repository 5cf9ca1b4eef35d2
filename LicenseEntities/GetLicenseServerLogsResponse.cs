/*
 * Reply to a log query, returning its entries as an enumerable of LogItem.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
    [Serializable]
    public class GetLicenseServerLogsResponse : Response
    {
        public IEnumerable<LogItem> Result { get; set; }
    }
}
