// Stand-in for SQL Server: listens on 127.0.0.1 and speaks the part of TDS 7.4 (MS-TDS) that
// System.Data.SqlClient uses for this project: PRELOGIN without encryption, LOGIN7 with a SQL
// login, SQL batches and sp_executesql calls with NVARCHAR, INT and NULL parameters. Every
// statement is handed on to SQLite (BaseSqlite).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public sealed class ServeurTds : IDisposable
{
    private readonly TcpListener ecoute;
    private readonly string dossierDonnees;

    /// <summary>
    /// Port 0 takes a free port, given back by Port.
    /// </summary>
    public ServeurTds(string dossierDonnees, int port = 0)
    {
        this.dossierDonnees = dossierDonnees;
        ecoute = new TcpListener(IPAddress.Loopback, port);
        ecoute.Start();
        Port = ((IPEndPoint)ecoute.LocalEndpoint).Port;
        _ = Task.Run(AccepterAsync);
    }

    public int Port { get; }

    /// <summary>
    /// Runs a .sql file on the named database, as at the start of the program.
    /// </summary>
    public void ExecuterFichier(string nomBase, string cheminSql)
    {
        using var baseSqlite = new BaseSqlite(dossierDonnees, nomBase);
        foreach (Resultat _ in baseSqlite.Executer(File.ReadAllText(cheminSql), new Dictionary<string, object>()))
        {
        }
    }

    private async Task AccepterAsync()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await ecoute.AcceptTcpClientAsync();
            }
            catch (Exception ex) when (ex is SocketException or ObjectDisposedException)
            {
                return;
            }
            _ = Task.Run(() =>
            {
                using (client)
                using (var session = new SessionTds(client.GetStream(), dossierDonnees))
                {
                    try
                    {
                        session.Servir();
                    }
                    catch (IOException)
                    {
                        // Le client a fermé la connexion.
                    }
                }
            });
        }
    }

    public void Dispose() => ecoute.Stop();
}

internal sealed class SessionTds : IDisposable
{
    private const byte Prelogin = 0x12, Login7 = 0x10, LotSql = 0x01, Rpc = 0x03, Attention = 0x06, Reponse = 0x04;
    private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
    private const int TaillePaquet = 4096;

    private readonly Stream flux;
    private readonly string dossierDonnees;
    private BaseSqlite? baseSqlite;

    public SessionTds(Stream flux, string dossierDonnees)
    {
        this.flux = flux;
        this.dossierDonnees = dossierDonnees;
    }

    public void Servir()
    {
        while (LireMessage() is (byte type, byte[] message))
        {
            switch (type)
            {
                case Prelogin:
                    RepondrePrelogin();
                    break;
                case Login7:
                    RepondreLogin(message);
                    break;
                case LotSql:
                    int debut = BitConverter.ToInt32(message, 0);
                    Executer(Encoding.Unicode.GetString(message, debut, message.Length - debut), new Dictionary<string, object>(), false);
                    break;
                case Rpc:
                    ExecuterRpc(message);
                    break;
                case Attention:
                    var attention = new Jetons();
                    // The attention is acknowledged with nothing left to cancel, because each
                    // batch has already been answered in full before the next message is read; SQL
                    // Server cancels the request that is still running.
                    attention.Done(0xFD, DoneAttn, 0, 0);
                    Envoyer(attention);
                    break;
                default:
                    EnvoyerErreur(new Jetons(), 50000, $"Type de message TDS 0x{type:X2} non pris en charge.", 0xFD);
                    break;
            }
        }
    }

    /// <summary>
    /// Reads packets until the one marked end of message, or returns null when the client is gone.
    /// </summary>
    private (byte Type, byte[] Message)? LireMessage()
    {
        var message = new MemoryStream();
        var entete = new byte[8];
        while (true)
        {
            if (!LireTout(entete, true))
            {
                return null;
            }
            var contenu = new byte[((entete[2] << 8) | entete[3]) - 8];
            LireTout(contenu, false);
            message.Write(contenu);
            if ((entete[1] & 0x01) != 0)
            {
                return (entete[0], message.ToArray());
            }
        }
    }

    private bool LireTout(byte[] tampon, bool finPossible)
    {
        int lus = 0;
        while (lus < tampon.Length)
        {
            int n = flux.Read(tampon, lus, tampon.Length - lus);
            if (n == 0)
            {
                if (finPossible && lus == 0) return false;
                throw new EndOfStreamException();
            }
            lus += n;
        }
        return true;
    }

    private void Envoyer(Jetons jetons) => Envoyer(jetons.ToArray());

    private void Envoyer(byte[] contenu)
    {
        byte numero = 1;
        for (int debut = 0; debut == 0 || debut < contenu.Length; debut += TaillePaquet - 8)
        {
            int longueur = Math.Min(TaillePaquet - 8, contenu.Length - debut);
            bool dernier = debut + longueur >= contenu.Length;
            flux.Write(new byte[] { Reponse, (byte)(dernier ? 1 : 0), (byte)((longueur + 8) >> 8), (byte)(longueur + 8), 0, 0, numero++, 0 });
            flux.Write(contenu, debut, longueur);
        }
        flux.Flush();
    }

    /// <summary>
    /// Answers VERSION, ENCRYPTION (not supported, so the session stays in clear), INSTOPT and MARS.
    /// </summary>
    private void RepondrePrelogin()
    {
        byte[][] valeurs = { new byte[] { 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0x00 } };
        byte[] options = { 0x00, 0x01, 0x02, 0x04 };
        var reponse = new MemoryStream();
        int position = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            reponse.Write(new byte[] { options[i], (byte)(position >> 8), (byte)position, 0, (byte)valeurs[i].Length });
            position += valeurs[i].Length;
        }
        reponse.WriteByte(0xFF);
        foreach (byte[] valeur in valeurs)
        {
            reponse.Write(valeur);
        }
        Envoyer(reponse.ToArray());
    }

    /// <summary>
    /// Takes any SQL login; the database named in the login chooses the SQLite file.
    /// </summary>
    private void RepondreLogin(byte[] message)
    {
        int decalage = BitConverter.ToUInt16(message, 68), longueur = BitConverter.ToUInt16(message, 70);
        // An empty database name opens master here, whereas SQL Server would use the login's
        // default database.
        string nomBase = longueur == 0 ? "master" : Encoding.Unicode.GetString(message, decalage, longueur * 2);
        baseSqlite?.Dispose();
        baseSqlite = new BaseSqlite(dossierDonnees, nomBase);

        var jetons = new Jetons();
        jetons.Changement(1, Jetons.BVarchar(nomBase), Jetons.BVarchar("master"));
        jetons.Changement(7, new byte[] { (byte)Jetons.Collation.Length }.Concat(Jetons.Collation).ToArray(), new byte[] { 0 });
        // The packet size is fixed at 4096, whatever size LOGIN7 asked for, unlike SQL Server,
        // which grants the requested size within its limits.
        jetons.Changement(4, Jetons.BVarchar(TaillePaquet.ToString()), Jetons.BVarchar(TaillePaquet.ToString()));
        byte[] accuse = new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 }.Concat(Jetons.BVarchar("SqlServerStandIn")).Concat(new byte[] { 0x0F, 0x00, 0x07, 0xD0 }).ToArray();
        jetons.Jeton(0xAD, accuse);
        jetons.Done(0xFD, 0, 0, 0);
        Envoyer(jetons);
    }

    /// <summary>
    /// Only sp_executesql is served: its first parameter is the statement, the second declares the
    /// others. A parameter sent without a value fails as on SQL Server (error 8178).
    /// </summary>
    private void ExecuterRpc(byte[] message)
    {
        var lecteur = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
        lecteur.BaseStream.Position = lecteur.ReadUInt32();
        ushort longueurNom = lecteur.ReadUInt16();
        string procedure = longueurNom == 0xFFFF ? (lecteur.ReadUInt16() == 10 ? "sp_executesql" : "?") : new string(lecteur.ReadChars(longueurNom));
        lecteur.ReadUInt16();

        var valeurs = new List<(string Nom, object Valeur, bool Fournie)>();
        while (lecteur.BaseStream.Position < message.Length)
        {
            string nom = new string(lecteur.ReadChars(lecteur.ReadByte()));
            byte statut = lecteur.ReadByte();
            object valeur = LireValeur(lecteur);
            valeurs.Add((nom, valeur, (statut & 0x02) == 0));
        }

        if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || valeurs.Count == 0 || valeurs[0].Valeur is not string instruction)
        {
            EnvoyerErreur(new Jetons(), 2812, $"Could not find stored procedure '{procedure}'.", 0xFE);
            return;
        }
        string declaration = valeurs.Count > 1 ? valeurs[1].Valeur as string ?? "" : "";
        string? manquante = valeurs.Skip(2).Where(v => !v.Fournie).Select(v => v.Nom).FirstOrDefault();
        if (manquante != null)
        {
            EnvoyerErreur(new Jetons(), 8178, $"The parameterized query '({declaration}){instruction}' expects the parameter '{manquante}', which was not supplied.", 0xFE);
            return;
        }
        Executer(instruction, valeurs.Skip(2).ToDictionary(v => v.Nom, v => v.Valeur), true);
    }

    private static object LireValeur(BinaryReader lecteur)
    {
        byte type = lecteur.ReadByte();
        switch (type)
        {
            case 0x26: // INTN
                lecteur.ReadByte();
                return lecteur.ReadByte() switch
                {
                    0 => DBNull.Value,
                    1 => (long)lecteur.ReadByte(),
                    2 => (long)lecteur.ReadInt16(),
                    4 => (long)lecteur.ReadInt32(),
                    _ => lecteur.ReadInt64()
                };
            case 0xE7: // NVARCHAR
            case 0xEF: // NCHAR
                ushort taille = lecteur.ReadUInt16();
                lecteur.ReadBytes(Jetons.Collation.Length);
                if (taille != 0xFFFF)
                {
                    ushort longueur = lecteur.ReadUInt16();
                    return longueur == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(lecteur.ReadBytes(longueur));
                }
                ulong total = lecteur.ReadUInt64();
                if (total == ulong.MaxValue) return DBNull.Value;
                var texte = new MemoryStream();
                for (uint morceau = lecteur.ReadUInt32(); morceau != 0; morceau = lecteur.ReadUInt32())
                {
                    texte.Write(lecteur.ReadBytes((int)morceau));
                }
                return Encoding.Unicode.GetString(texte.ToArray());
            default:
                // Parameter types other than INTN, NVARCHAR and NCHAR are refused here, though SQL
                // Server accepts all of its types in RPC calls.
                throw new NotSupportedException($"Type de paramètre TDS 0x{type:X2} non pris en charge.");
        }
    }

    /// <summary>
    /// Sends each statement's rows and count, then the error that stopped the batch, if any. In a
    /// procedure call the statements end with DONEINPROC and the call with RETURNSTATUS and DONEPROC.
    /// </summary>
    private void Executer(string instruction, Dictionary<string, object> parametres, bool procedure)
    {
        var jetons = new Jetons();
        byte fin = procedure ? (byte)0xFF : (byte)0xFD;
        try
        {
            if (baseSqlite == null) throw new InvalidOperationException("Aucune connexion ouverte.");
            foreach (Resultat resultat in baseSqlite.Executer(instruction, parametres))
            {
                if (resultat.Colonnes != null)
                {
                    jetons.Colonnes(resultat.Colonnes, resultat.Types);
                    foreach (object?[] ligne in resultat.Lignes)
                    {
                        jetons.Ligne(ligne, resultat.Types);
                    }
                }
                jetons.Done(fin, DoneMore | DoneCount, resultat.Commande, resultat.Nombre);
            }
        }
        catch (Exception ex) when (ex is SqliteException or InvalidOperationException or NotSupportedException or FormatException or OverflowException)
        {
            // Errors carry 50000 plus the SQLite error code (or just 50000) and SQLite's message,
            // not SQL Server's own error numbers and texts.
            EnvoyerErreur(jetons, ex is SqliteException sqlite ? 50000 + sqlite.SqliteErrorCode : 50000, ex.Message, procedure ? (byte)0xFE : (byte)0xFD);
            return;
        }
        if (procedure)
        {
            // The return status is always 0, whereas SQL Server sends the value that the procedure
            // returned.
            jetons.Jeton(0x79, BitConverter.GetBytes(0), false);
            jetons.Done(0xFE, 0, 0, 0);
        }
        else
        {
            jetons.Done(0xFD, 0, 0, 0);
        }
        Envoyer(jetons);
    }

    /// <summary>
    /// Ends the answer with the error and a DONE (or DONEPROC) token that marks it.
    /// </summary>
    private void EnvoyerErreur(Jetons jetons, int numero, string message, byte fin)
    {
        jetons.Erreur(numero, message);
        jetons.Done(fin, DoneError, 0, 0);
        Envoyer(jetons);
    }

    public void Dispose() => baseSqlite?.Dispose();
}

/// <summary>
/// The tokens of one answer, written in TDS byte order (little-endian).
/// </summary>
internal sealed class Jetons
{
    /// <summary>
    /// Latin1_General, case-insensitive: LCID 0x0409 and sort id 52.
    /// </summary>
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    private readonly MemoryStream contenu = new();
    private readonly BinaryWriter ecrivain;

    public Jetons() => ecrivain = new BinaryWriter(contenu);

    public static byte[] BVarchar(string texte) => new[] { (byte)texte.Length }.Concat(Encoding.Unicode.GetBytes(texte)).ToArray();

    private static byte[] UsVarchar(string texte) => BitConverter.GetBytes((ushort)texte.Length).Concat(Encoding.Unicode.GetBytes(texte)).ToArray();

    public void Jeton(byte jeton, byte[] donnees, bool avecLongueur = true)
    {
        ecrivain.Write(jeton);
        if (avecLongueur) ecrivain.Write((ushort)donnees.Length);
        ecrivain.Write(donnees);
    }

    public void Changement(byte type, byte[] nouvelle, byte[] ancienne) => Jeton(0xE3, new[] { type }.Concat(nouvelle).Concat(ancienne).ToArray());

    public void Erreur(int numero, string message)
    {
        byte[] donnees = BitConverter.GetBytes(numero).Concat(new byte[] { 1, 16 }).Concat(UsVarchar(message))
            .Concat(BVarchar("SqlServerStandIn")).Concat(BVarchar("")).Concat(BitConverter.GetBytes(1)).ToArray();
        Jeton(0xAA, donnees);
    }

    public void Done(byte jeton, ushort statut, ushort commande, long nombre)
    {
        ecrivain.Write(jeton);
        ecrivain.Write(statut);
        ecrivain.Write(commande);
        ecrivain.Write(nombre);
    }

    /// <summary>
    /// INT as INTN(4), FLOAT as FLTN(8), text as NVARCHAR(MAX); every column is nullable.
    /// </summary>
    public void Colonnes(string[] noms, TypeColonne[] types)
    {
        ecrivain.Write((byte)0x81);
        ecrivain.Write((ushort)noms.Length);
        for (int i = 0; i < noms.Length; i++)
        {
            ecrivain.Write(0u);
            ecrivain.Write((ushort)0x0001);
            switch (types[i])
            {
                case TypeColonne.Int:
                    ecrivain.Write(new byte[] { 0x26, 4 });
                    break;
                case TypeColonne.Float:
                    ecrivain.Write(new byte[] { 0x6D, 8 });
                    break;
                default:
                    ecrivain.Write((byte)0xE7);
                    ecrivain.Write((ushort)0xFFFF);
                    ecrivain.Write(Collation);
                    break;
            }
            ecrivain.Write(BVarchar(noms[i]));
        }
    }

    public void Ligne(object?[] valeurs, TypeColonne[] types)
    {
        ecrivain.Write((byte)0xD1);
        for (int i = 0; i < valeurs.Length; i++)
        {
            object? valeur = valeurs[i];
            switch (types[i])
            {
                case TypeColonne.Int when valeur == null:
                case TypeColonne.Float when valeur == null:
                    ecrivain.Write((byte)0);
                    break;
                case TypeColonne.Int:
                    ecrivain.Write((byte)4);
                    ecrivain.Write(Convert.ToInt32(valeur, System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case TypeColonne.Float:
                    ecrivain.Write((byte)8);
                    ecrivain.Write(Convert.ToDouble(valeur, System.Globalization.CultureInfo.InvariantCulture));
                    break;
                default:
                    if (valeur == null)
                    {
                        ecrivain.Write(ulong.MaxValue);
                        break;
                    }
                    byte[] texte = Encoding.Unicode.GetBytes(Convert.ToString(valeur, System.Globalization.CultureInfo.InvariantCulture) ?? "");
                    ecrivain.Write((ulong)texte.Length);
                    if (texte.Length > 0)
                    {
                        ecrivain.Write((uint)texte.Length);
                        ecrivain.Write(texte);
                    }
                    ecrivain.Write(0u);
                    break;
            }
        }
    }

    public byte[] ToArray()
    {
        ecrivain.Flush();
        return contenu.ToArray();
    }
}
