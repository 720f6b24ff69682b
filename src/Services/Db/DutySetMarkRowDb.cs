/*
 * One mark row, tied both to its duty set and to the good row within it, with a checked flag.
 */
using SQLite;

namespace ElvoNex.Services.Db
{
    [Table("DutySetMarkRow")]
    public class DutySetMarkRowDb
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string DutySetId { get; set; }

        public string DutySetGoodRowId { get; set; }

        public string Mark { get; set; }

        public bool Checked { get; set; }
    }
}
