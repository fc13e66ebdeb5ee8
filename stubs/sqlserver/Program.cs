// Stand-in for Microsoft SQL Server used in tests: command line, seeding, and the TCP listener on loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        const string Usage = "usage: SqlServerStandIn [--address LOOPBACK] [--port N] [--data DIR] [--template DATABASE[,DATABASE...]=FILE.xlsx]... [--seed DATABASE=FILE.sql]...";

        public static int Main(string[] args)
        {
            // Without a port argument this listens on 1010, not on 1433, the port a default SQL
            // Server instance listens on.
            int port = 1010;
            var address = IPAddress.Loopback;
            // Databases that start afresh, each with the batches that fill it: a template's CREATE TABLEs, a seed's batches
            var starts = new List<(string Db, string File, Func<IEnumerable<string>> Batches)>();
            for (int i = 0; i < args.Length; i++)
            {
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(Usage);
                string arg = args[i];
                switch (arg)
                {
                    case "--port": port = int.Parse(Next()); break;
                    case "--address": address = IPAddress.Parse(Next()); break;
                    case "--data": Session.DataDir = Path.GetFullPath(Next()); break;
                    case "--template":
                    case "--seed":
                        var value = Next();
                        int eq = value.IndexOf('=');
                        if (eq <= 0) { Console.Error.WriteLine(Usage); return 2; }
                        string file = value.Substring(eq + 1);
                        foreach (var db in value.Substring(0, eq).Split(','))
                            starts.Add((db, file, arg == "--template" ? () => Template.Tables(file)
                                : () => Regex.Split(File.ReadAllText(file), @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase)));
                        break;
                    default:
                        if (int.TryParse(arg, out var p)) port = p;
                        else { Console.Error.WriteLine(Usage); return 2; }
                        break;
                }
            }
            Directory.CreateDirectory(Session.DataDir);

            // A database given a template or seed starts afresh: its old file goes, then each batch runs.
            foreach (var db in starts.Select(x => x.Db).Distinct(StringComparer.OrdinalIgnoreCase))
                if (File.Exists(Session.FileOf(db))) File.Delete(Session.FileOf(db));
            foreach (var (db, file, batches) in starts)
            {
                using var session = new Session(db);
                foreach (var batch in batches())
                {
                    if (string.IsNullOrWhiteSpace(batch)) continue;
                    var w = new TokenWriter();
                    new Executor(session, w).RunBatch(batch);
                    if (w.HasError) { Console.Error.WriteLine($"seed {file} for {db} failed: {ErrorText(w.Take())}"); return 1; }
                }
                Console.WriteLine($"seeded {db} from {file}");
            }

            var listener = new TcpListener(address, port);
            listener.Start();
            Console.WriteLine($"SQL Server stand-in listening on {address}:{port}, databases in {Session.DataDir}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                // Each accepted client is served on its own background thread, with no limit on
                // how many run at once.
                new Thread(() => new TdsConnection(client).Serve()) { IsBackground = true }.Start();
            }
        }

        /// <summary>The message text of the first ERROR token in a response (for seeding failures).</summary>
        static string ErrorText(byte[] tokens)
        {
            int at = Array.IndexOf(tokens, (byte)0xAA);
            if (at < 0 || at + 11 > tokens.Length) return "unknown error";
            int chars = tokens[at + 9] | (tokens[at + 10] << 8);
            return System.Text.Encoding.Unicode.GetString(tokens, at + 11, Math.Min(chars * 2, tokens.Length - at - 11));
        }
    }
}
