using System;
using DraveBex.DroidHost;

// Starts the app as Android does and shows its pages on stdout, one line per change. Arguments: an optional
// Studio3 file and cutter, to launch as a web page opening that file does. Lines on stdin:
// "pause" sends the app to the background (its state is saved), "resume" brings it back, "quit" closes it.
var system = new AndroidSystem(Console.Out);
system.Launch(args.Length > 0 ? args[0] : null, args.Length > 1 ? args[1] : null);
string line;
while ((line = Console.ReadLine()) != null && line != "quit")
{
    if (line == "pause")
        system.Pause();
    else if (line == "resume")
        system.Resume();
}
if (line == null)
    AndroidSystem.Wait();
else
    system.Quit();
return AndroidSystem.Crash == null ? 0 : 1;
