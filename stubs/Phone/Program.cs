// Stand-in for the phone that runs the app: the start. It launches the app's launcher activity,
// prints the screen as text and takes the user's taps, camera, pushes, links and lock-screen
// answers as typed commands, one a line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.OS;
using Newtonsoft.Json.Linq;
using Stubs;

/// <summary>
/// Reads one command a line from standard input, splits it at the first space into a verb and its
/// argument, passes most verbs to Handset, then reprints the screen and only the Handset.Outside
/// entries added since the last print; an unknown verb reprints the usage instead.
/// </summary>
static class Program
{
    static readonly Assembly App = typeof(PriteDor.App).Assembly;
    const string Usage = "commands: tap <text>, scan <text>, push <json>, notification <json>, open <uri>, token <new push token>, confirm, cancel, back, screen, quit";
    static int shownOutside;

    static void Main()
    {
        // The SDK's public fallback resolvers are pointed at this machine unless set otherwise.
        if (Environment.GetEnvironmentVariable("PRITEDOR_DNS_FALLBACK") == null)
            Environment.SetEnvironmentVariable("PRITEDOR_DNS_FALLBACK", "127.0.0.1");
        Console.WriteLine(Usage);
        Handset.Launch(App);
        Show();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var parts = line.Trim().Split(' ', 2);
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "tap":
                    if (!Handset.Tap(arg)) Console.WriteLine("nothing on screen shows: " + arg);
                    break;
                case "scan":
                    if (!Handset.Scan(arg)) Console.WriteLine("no scanner is open");
                    break;
                case "push":
                    var push = JObject.Parse(arg);
                    Handset.Push(App, (string)push["title"], (string)push["body"], Data(push));
                    break;
                case "notification":
                    var extras = new Bundle();
                    foreach (var kv in Data(JObject.Parse(arg))) extras.PutString(kv.Key, kv.Value);
                    Handset.Launch(App, extras);
                    break;
                case "open": Handset.OpenLink(App, arg); break;
                case "token": Handset.NewToken(App, arg); break;
                case "confirm": Handset.AnswerCredential(true); break;
                case "cancel": Handset.AnswerCredential(false); break;
                case "back": Handset.Back(); break;
                case "screen": break;
                case "quit": return;
                default: Console.WriteLine(Usage); continue;
            }
            Show();
        }
    }

    static Dictionary<string, string> Data(JObject push) => push["data"].ToObject<Dictionary<string, string>>();

    static void Show()
    {
        Handset.WaitIdle();
        Console.WriteLine("---- screen ----");
        foreach (var l in Handset.Screen()) Console.WriteLine(l);
        foreach (var o in Handset.Outside.Skip(shownOutside).ToList()) Console.WriteLine("phone: " + o);
        shownOutside = Handset.Outside.Count;
    }
}
