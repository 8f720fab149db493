// Stand-in seam of the phone's screen: what the device shows outside the page (toasts, the loading
// dialog, browser launches, sound played, video sources) is handed here as one line, and the console
// device (stubs/Device) prints it; tests read the same lines.
using System;

namespace Stubs
{
    public static class Screen
    {
        public static event Action<string> Shown;

        public static void Show(string line) => Shown?.Invoke(line);
    }
}
