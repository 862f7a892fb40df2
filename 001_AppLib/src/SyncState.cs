/*
 * Table row type holding one sync configuration: interval, last run time, and paired plain and
 * Public values for source, sync token and index token.
 */
using System;

namespace AppLib
{
    public class SyncState : DortaZa.SQLiteTableBase
    {
        public int SyncIntervalInSec { get; set; }
        public DateTime LastSyncAt { get; set; }
        public string Source { get; set; }
        public string PublicSource { get; set; }
        public string LastSyncToken { get; set; }
        public string PublicLastSyncToken { get; set; }
        /// <summary>
        /// New instances start unflagged.
        /// </summary>
        public bool IsMarkedToSync { get; set; } = false;
        public string IndexToken { get; set; }
        public string PublicIndexToken { get; set; }

    }
}
