// The phone's part: launches Jiong.App on the stand-in host, pumps the UI thread, prints the
// screen after each change and turns each input line into the device's action
// ("tap btnHot", "tap 关于", "back"). Ends on end of input or when back leaves the app.
using System;
using Microsoft.Phone.Shell;

Device.Launch<Jiong.App>();
var shown = "";
while (true)
{
    // Waits, as a person would, while work is queued or a progress bar shows.
    do
        Show();
    while (Device.Pump(300) || shown.Contains("(progress bar)"));
    Console.Write("> ");
    var line = Console.ReadLine();
    if (line == null)
        break;
    if (line == "back")
    {
        if (!Device.Back())
            break;
    }
    else if (!line.StartsWith("tap ") || !Device.Tap(line.Substring(4)))
        Console.WriteLine("type: tap <x:Name or text>, or back");
}

void Show()
{
    var screen = Device.Screen();
    if (screen != shown)
        Console.Write(shown = screen);
}
