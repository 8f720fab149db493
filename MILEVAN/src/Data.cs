/*
 * Holds one record as plain strings: id, contractno and vehicleno, each paired with a lbl-prefixed
 * property. It also holds image bytes and has no behavior.
 */
namespace MILEVAN
{
  public  class Data
    {
        public string lblid
        {
            get;
            set;
        }
        public string id
        {
            get;
            set;
        }
        public string lblcontractno
        {
            get;
            set;
        }
        public string contractno
        {
            get;
            set;
        }
        public string lblvehicleno
        {
            get;
            set;
        }
        public string vehicleno
        {
            get;
            set;
        }
        public byte[] images
        {
            get;
            set;
        }

    }
}
