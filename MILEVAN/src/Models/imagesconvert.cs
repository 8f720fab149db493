/*
 * A plain data holder of string fields and one Xamarin.Forms ImageSource, settable by any caller,
 * with no checks or logic of its own.
 */
using Xamarin.Forms;

namespace MILEVAN.Models
{
    /// <summary>
    /// One row of a subject list.
    /// </summary>
    public class imagesconvert
    {
        public string Id { get; set; }
        public string ContractNumber { get; set; }
        public string Vehicleno { get; set; }
        public ImageSource image { get; set; }
        public string dates { get; set; }
        public string Cname { get; set; }
        public string IN_TIME { get; set; }
    }
}
