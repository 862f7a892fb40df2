/*
 * Table row type for an update, with retry count, public flag and user id.
 */
using Newtonsoft.Json;
using DortaZa;

namespace AppLib
{
    public class SyncUpdate : SQLiteTableBase
    {
        public int RetryCount { get; set; } = 0;

        public bool IsPublic { get; set; } = false;
        public string UserId { get; set; }

    }
}
