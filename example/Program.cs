// The engine's part, as a console program: builds the launcher's scene, calls Start, Update each
// frame and OnApplicationQuit on Ctrl+C; prints what the window shows each time that changes.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

// Sets the launcher's private UI fields by reflection and calls its private callbacks by name;
// before each call the loop sets the stub's Time.time and Input.keyDown, so the launcher reads
// this frame's clock and key.
const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
var launcher = new GameObject().AddComponent<Launcher>();
var image = new GameObject().AddComponent<Image>();
image.gameObject.AddComponent<RectTransform>();
typeof(Launcher).GetField("_progressImage", Private).SetValue(launcher, image);
var texts = new Text[4];
var fields = new[] { "_percentText", "_downloadSpeedText", "_errorText", "_logFileText" };
for (int i = 0; i < texts.Length; ++i)
{
    texts[i] = new GameObject().AddComponent<Text>();
    typeof(Launcher).GetField(fields[i], Private).SetValue(launcher, texts[i]);
}
texts[3].text = "Press F3 to open the log file";
texts[3].gameObject.SetActive(false);

var closing = false;
// Cancelling keeps the process alive after Ctrl+C, so the next pass calls OnApplicationQuit
// instead of Update, and so does every pass after it.
Console.CancelKeyPress += (sender, e) => e.Cancel = closing = true;

Call("Start");
var clock = Stopwatch.StartNew();
string shown = null;
while (true)
{
    Time.time = (float)clock.Elapsed.TotalSeconds;
    // KeyAvailable and ReadKey need a console, so redirected input leaves keyDown null; a key
    // other than F3 is read and dropped, which also gives null.
    Input.keyDown = !Console.IsInputRedirected && Console.KeyAvailable && Console.ReadKey(true).Key == ConsoleKey.F3 ? KeyCode.F3 : null;
    Call(closing ? "OnApplicationQuit" : "Update");
    var window = string.Join(" | ", texts[0].text, texts[1].text, texts[2].text, texts[3].gameObject.activeSelf ? texts[3].text : "");
    if (window != shown)
    {
        Console.WriteLine(shown = window);
    }
    Thread.Sleep(16);
}

void Call(string callback)
{
    try
    {
        // An exception thrown inside the callback arrives wrapped in TargetInvocationException;
        // printing the inner one keeps the loop going.
        typeof(Launcher).GetMethod(callback, Private).Invoke(launcher, null);
    }
    catch (TargetInvocationException e)
    {
        Console.WriteLine(e.InnerException);
    }
}
