/*
 * Holds one list row's vehicle number, contract number, id and image, and tells any bound view
 * about each change through PropertyChanged, with every setter storing its value and then naming
 * the public property that changed.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Diagnostics.CodeAnalysis;


namespace MILEVAN
{
    /// <summary>
    /// Keeps all members from being stripped by the linker, since data bindings reach these
    /// properties only by reflection.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ListViewContactsInfo : INotifyPropertyChanged
    {
        string Vehicleno;
        string ContractNumber;

        ImageSource image;
        string Id;


        public ListViewContactsInfo()
        {

        }

        public string vehicleno
        {
            get
            {
                return Vehicleno;
            }
            set
            {
                Vehicleno = value;
                // Fires on every assignment, even when the value is unchanged; the string must
                // match the public property name exactly or bound views won't refresh.
                RaisePropertyChanged("vehicleno");

            }
        }
        public string contractNumber
        {
            get
            {
                return ContractNumber;
            }
            set
            {
                ContractNumber = value;
                RaisePropertyChanged("contractNumber");

            }
        }
        public string id
        {
            get
            {
                return Id;
            }
            set
            {
                Id = value;
                RaisePropertyChanged("id");
            }
        }
        public ImageSource images
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
                RaisePropertyChanged("images");

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers PropertyChanged is null, so the check skips raising the event.
        /// </summary>
        private void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

    }
}
