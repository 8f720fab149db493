/*
 * Carries a notification's title and body as two settable strings.
 */
namespace MILEVAN
{
   public class FCMNotification
    {
        public string body
        {
            get;
            set;
        }
        public string title
        {
            get;
            set;
        }
    } 
}
