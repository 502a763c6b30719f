/*
 * Static, process-wide state: current user name, role and nullable user ID, plus a shared
 * string-keyed dictionary of DataTable drafts.
 */
using System.Collections.Generic;
using System.Data;

namespace ZaltaLio.Classes
{
    class Variables
    {
        public static string CurUser { set; get; }
        public static string usrRole { set; get; }

        /// <summary>
        /// Starts empty and is shared by all callers.
        /// </summary>
        public static Dictionary<string, DataTable> _draftCartStore = new();

        public static int? userID { get; set; }
    }
}
