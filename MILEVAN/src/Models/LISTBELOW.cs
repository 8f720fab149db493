namespace MILEVAN.Models
{
    /// <summary>
    /// An employee and the work given; callers read them as columns 0 and 1, in this order.
    /// </summary>
    public class LISTBELOW
    {
        public string employeename { get; set; }
        public string employeenameWORK { get; set; }
    }
}
