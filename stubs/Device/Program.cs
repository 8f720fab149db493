// Stand-in for the phone: starts the app as the Android launcher would, then is its screen on the
// console. Commands come one a line on standard input (see ConsoleDevice.Do); the end of input quits.
using System;
using Stubs;

var device = new ConsoleDevice(Console.Out);
device.Start();
Console.Write(device.Render());
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + line);
    if (!device.Do(line))
        break;
    Console.Write(device.Render());
}
