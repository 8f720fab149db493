namespace MILEVAN.Models
{
    /// <summary>
    /// A work type in the work picker.
    /// </summary>
    public class EMPWORK
    {
        public string Cname { get; set; }
    }
}
