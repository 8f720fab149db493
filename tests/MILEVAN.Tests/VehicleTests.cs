using System;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace MILEVAN.Tests
{
    [Collection("db")]
    public class VehicleTests
    {
        [Fact]
        public void Probe()
        {
            Phone.Approve("probe-1", "probeuser");
            var device = Phone.Start("probe-1");
            var shell = (Shell)Application.Current.MainPage;
            var content = shell.Items.SelectMany(i => i.Items).SelectMany(x => x.Items).First(c => c.Route == "vehicleCapture");
            try { ((ShellSection)content.Parent).CurrentItem = content; shell.CurrentItem = (ShellItem)content.Parent.Parent; } catch (Exception e) { Console.WriteLine("EXC " + e); }
            Console.WriteLine(shell.CurrentItem.Title + " / " + shell.CurrentState.Location);
            Console.WriteLine(device.Render());
        }
    }
}
