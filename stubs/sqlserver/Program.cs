// Stand-in for Microsoft SQL Server used in tests: command line, seeding, and the TCP listener on 127.0.0.1.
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
        const string Usage = "usage: SqlServerStandIn [--port N] [--data DIR] [--seed DATABASE=FILE.sql]...";

        public static int Main(string[] args)
        {
            int port = 1010;
            var seeds = new List<(string Db, string File)>();
            for (int i = 0; i < args.Length; i++)
            {
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(Usage);
                switch (args[i])
                {
                    case "--port": port = int.Parse(Next()); break;
                    case "--data": Session.DataDir = Path.GetFullPath(Next()); break;
                    case "--seed":
                        var s = Next();
                        int eq = s.IndexOf('=');
                        if (eq <= 0) { Console.Error.WriteLine(Usage); return 2; }
                        seeds.Add((s.Substring(0, eq), s.Substring(eq + 1)));
                        break;
                    default:
                        if (int.TryParse(args[i], out var p)) port = p;
                        else { Console.Error.WriteLine(Usage); return 2; }
                        break;
                }
            }
            Directory.CreateDirectory(Session.DataDir);

            // A seeded database starts from its seed: its old file goes, then each GO-separated batch runs.
            foreach (var (db, file) in seeds)
            {
                var path = Session.FileOf(db);
                if (File.Exists(path)) File.Delete(path);
                using var session = new Session(db);
                foreach (var batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(batch)) continue;
                    var w = new TokenWriter();
                    new Executor(session, w).RunBatch(batch);
                    if (w.HasError) { Console.Error.WriteLine($"seed {file} for {db} failed: {ErrorText(w.Take())}"); return 1; }
                }
                Console.WriteLine($"seeded {db} from {file}");
            }

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, databases in {Session.DataDir}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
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
