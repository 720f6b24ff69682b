/*
 * The text of one excise mark with its checked flag.
 */
namespace ElvoNex.Models
{
    public class DutyMark
    {
        public string Id { get; set; }

        public string Mark { get; set; }

        public bool Checked { get; set; }
    }
}
