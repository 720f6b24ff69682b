/*
 * A good of a duty set, linked by DutySetId and GoodCode.
 */
using SQLite;

namespace ElvoNex.Services.Db
{
    [Table("DutySetGoodRow")]
    public class DutySetGoodRowDb
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string DutySetId { get; set; }

        public int GoodCode { get; set; }
    }
}
