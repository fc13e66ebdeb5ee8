/*
 * Event data holding the caller's DataTable object itself, not a copy, as Language_table.
 */
using System.Data;

namespace Server.Events
{
    public class LanguageTableEvent : BaseEventArgs
    {
        public DataTable Language_table;
        public LanguageTableEvent(DataTable language_table)
        {
            Language_table = language_table;
        }
    }
}
