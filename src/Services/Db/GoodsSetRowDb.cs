/*
 * One good in a stored goods set: its barcode, its quantity and the good's code, keyed by its own
 * Id.
 */
using SQLite;

namespace ElvoNex.Services.Db
{
    [Table("GoodsSetRow")]
    public class GoodsSetRowDb
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string GoodsSetId { get; set; }

        public string BarCode { get; set; }

        public decimal Quantity { get; set; }

        public int GoodCode { get; set; }
    }
}
