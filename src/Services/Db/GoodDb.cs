using SQLite;

namespace ElvoNex.Services.Db
{
    [Table("Good")]
    public class GoodDb
    {
        [PrimaryKey]
        public int Code { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The name in lower case, which the search by name looks in.
        /// </summary>
        public string SearchName { get; set; }

        public string Unit { get; set; }

        public decimal Price { get; set; }

        public decimal Rest { get; set; }
    }
}
