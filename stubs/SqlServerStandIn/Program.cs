// Stand-in for SQL Server, started as its own program: serves the TDS protocol on 127.0.0.1 and keeps
// each database in a SQLite file of the data folder (see ServeurTds and BaseSqlite).
using System;
using System.Linq;
using System.Threading;
using SqlServerStandIn;

if (args.Length < 3 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("Usage : SqlServerStandIn <port> <dossier de données> <base> [fichier.sql ...]");
    return 1;
}

using var serveur = new ServeurTds(args[1], port);
foreach (string fichier in args.Skip(3))
{
    serveur.ExecuterFichier(args[2], fichier);
    Console.WriteLine($"{fichier} exécuté sur la base {args[2]}.");
}
Console.WriteLine($"En écoute sur 127.0.0.1,{serveur.Port} (Ctrl+C pour arrêter).");
Thread.Sleep(Timeout.Infinite);
return 0;
