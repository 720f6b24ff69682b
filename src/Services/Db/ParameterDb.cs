/*
 * A named setting stored as text, one row per name.
 */
using SQLite;

namespace ElvoNex.Services.Db
{
    [Table("Parameter")]
    public class ParameterDb
    {
        [PrimaryKey]
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
