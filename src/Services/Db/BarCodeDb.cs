/*
 * A row of the SQLite BarCode table, keyed by Code, holding the barcode text and its good code.
 */
using SQLite;

namespace ElvoNex.Services.Db
{
    [Table("BarCode")]
    public class BarCodeDb
    {
        [PrimaryKey]
        public int Code { get; set; }

        /// <summary>
        /// The barcode text.
        /// </summary>
        public string Name { get; set; }

        public int GoodCode { get; set; }
    }
}
