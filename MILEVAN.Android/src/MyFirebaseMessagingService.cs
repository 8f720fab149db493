/*
 * Keeps each push token the messaging service issues in the app's Properties under the key
 * Fcmtocken.
 */
using Android.App;
using Firebase.Messaging;

namespace MILEVAN.Droid
{
    [Service]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        public override void OnNewToken(string token)
        {
            Xamarin.Forms.Application.Current.Properties["Fcmtocken"] = token;
        }
    }
}
