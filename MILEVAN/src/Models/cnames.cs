namespace MILEVAN.Models
{
    /// <summary>
    /// A name in a picker or radio list; shown and stored as its Cname.
    /// </summary>
    public class cnames
    {
        public string Cname { get; set; }
    }
}
