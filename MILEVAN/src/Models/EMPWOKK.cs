namespace MILEVAN.Models
{
    /// <summary>
    /// A work type in the work picker.
    /// </summary>
    public class EMPWOKK
    {
        public string Cname { get; set; }
    }
}
