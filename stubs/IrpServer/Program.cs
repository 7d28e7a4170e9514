// Stand-in for the registration/authentication server the PriteDor app talks to: the program.
// Starts the server (DNS, IRP, HTTP on 127.0.0.1), logs every step it serves to stdout and takes
// commands on stdin, one a line.
using System;
using System.Linq;
using System.Threading;

namespace IrpServer
{
    public static class Program
    {
        const string Usage = @"PriteDor registration server stand-in
  options: --dns PORT (default 53) --irp PORT --http PORT (default 0 = any free port) --serve
  or the settings PRITEDOR_DNS_PORT, PRITEDOR_IRP_PORT, PRITEDOR_HTTP_PORT
commands, one a line on stdin:
  user <uid> [common name]   add a user (uid is an e-mail address); prints its registration QR text
  push <uid> [payment]       prints a login (or payment) push request as one JSON line
  offline <uid>              prints the offline QR text, then on the next line the code it hides
  outcome <transid>          prints allow, deny or pending
  quit                       stops the server
log lines start with [dns], [irp], [http], [user], [push], [offline] or [server].
At the end of stdin the server stops, unless started with --serve: then it runs until quit, Ctrl-C or SIGTERM.";

        public static int Main(string[] args)
        {
            bool serve = args.Contains("--serve");
            int Port(string option, string setting, int fallback)
            {
                int i = Array.IndexOf(args, option);
                string text = i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable(setting);
                return string.IsNullOrWhiteSpace(text) ? fallback : int.Parse(text);
            }
            RegistrationServer server;
            try
            {
                server = RegistrationServer.Start(Port("--dns", "PRITEDOR_DNS_PORT", 53), Port("--irp", "PRITEDOR_IRP_PORT", 0),
                    Port("--http", "PRITEDOR_HTTP_PORT", 0), Console.Out);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("cannot start: " + e.Message + "\n" + Usage);
                return 1;
            }
            using (server)
            {
                Console.WriteLine(Usage);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0) continue;
                    if (words[0] == "quit") return 0;
                    try
                    {
                        switch (words[0])
                        {
                            case "user" when words.Length >= 2:
                                Console.WriteLine(server.AddUser(words[1], words.Length > 2 ? words[2] : null));
                                break;
                            case "push" when words.Length >= 2:
                                Console.WriteLine(server.BuildPush(words[1], words.Length > 2 && words[2] == "payment").ToJson());
                                break;
                            case "offline" when words.Length >= 2:
                                var offline = server.BuildOffline(words[1]);
                                Console.WriteLine(offline.Qr);
                                Console.WriteLine(offline.Code);
                                break;
                            case "outcome" when words.Length >= 2:
                                Console.WriteLine(server.Outcome(words[1]) ?? "pending");
                                break;
                            default:
                                Console.WriteLine("unknown command: " + line + " (commands: user, push, offline, outcome, quit)");
                                break;
                        }
                    }
                    catch (Exception e) when (e is InvalidOperationException or FormatException or ArgumentException)
                    {
                        Console.WriteLine("error: " + e.Message);
                    }
                }
                if (serve)
                {
                    using var done = new ManualResetEventSlim();
                    Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
                    AppDomain.CurrentDomain.ProcessExit += (_, _) => done.Set();
                    done.Wait();
                }
            }
            return 0;
        }
    }
}
