/*
 * The SQLite row for a goods set; its goods are kept as GoodsSetRow rows carrying this Id.
 */
using System;
using SQLite;

namespace ElvoNex.Services.Db
{
    [Table("GoodsSet")]
    public class GoodsSetDb
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Name { get; set; }

        public DateTime Created { get; set; }

        public DateTime Updated { get; set; }

        public bool Sent { get; set; }
    }
}
