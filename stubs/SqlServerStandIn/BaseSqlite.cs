// Part of the stand-in for SQL Server: runs the T-SQL that the program sends on a SQLite file, one
// file per database name, translating only what this project uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

internal enum TypeColonne
{
    Int,
    Float,
    NVarChar
}

/// <summary>
/// What one statement gave: its columns and rows when it returns a result set, and the count of
/// rows read or changed. Commande is the TDS code of the statement (SELECT, INSERT, ...).
/// </summary>
internal sealed record Resultat(string[]? Colonnes, TypeColonne[] Types, List<object?[]> Lignes, long Nombre, ushort Commande);

internal sealed class BaseSqlite : IDisposable
{
    private static readonly (Regex Motif, string Remplacement)[] Traductions =
    {
        (new Regex(@"\[dbo\]\.|\bdbo\.", RegexOptions.IgnoreCase), ""),
        (new Regex(@"\bNVARCHAR\s*\(\s*MAX\s*\)", RegexOptions.IgnoreCase), "TEXT"),
        (new Regex(@"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY\b", RegexOptions.IgnoreCase), "INTEGER PRIMARY KEY AUTOINCREMENT")
    };

    private readonly SqliteConnection connexion;

    public BaseSqlite(string dossierDonnees, string nomBase)
    {
        Directory.CreateDirectory(dossierDonnees);
        var chaine = new SqliteConnectionStringBuilder { DataSource = Path.Combine(dossierDonnees, nomBase + ".db"), DefaultTimeout = 30 };
        connexion = new SqliteConnection(chaine.ToString());
        connexion.Open();
    }

    /// <summary>
    /// Runs each statement of the batch in turn and stops at the first error, which is thrown as
    /// a SqliteException after the results of the statements before it.
    /// </summary>
    public IEnumerable<Resultat> Executer(string tsql, IReadOnlyDictionary<string, object> parametres)
    {
        string sql = Traductions.Aggregate(tsql, (texte, t) => t.Motif.Replace(texte, t.Remplacement));
        foreach (string instruction in Decouper(sql))
        {
            using SqliteCommand commande = connexion.CreateCommand();
            commande.CommandText = instruction;
            foreach (var (nom, valeur) in parametres)
            {
                commande.Parameters.AddWithValue(nom, valeur);
            }
            yield return Lire(commande, instruction);
        }
    }

    private static Resultat Lire(SqliteCommand commande, string instruction)
    {
        string motCle = instruction.TrimStart().Split(' ', '\t', '\r', '\n')[0].ToUpperInvariant();
        ushort code = motCle switch { "SELECT" => 0xC1, "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
        using SqliteDataReader lecteur = commande.ExecuteReader();
        if (lecteur.FieldCount == 0)
        {
            return new Resultat(null, Array.Empty<TypeColonne>(), new List<object?[]>(), Math.Max(lecteur.RecordsAffected, 0), code);
        }

        string[] colonnes = Enumerable.Range(0, lecteur.FieldCount).Select(lecteur.GetName).ToArray();
        string?[] declares = Enumerable.Range(0, lecteur.FieldCount).Select(i => Declare(lecteur, i)).ToArray();
        var lignes = new List<object?[]>();
        while (lecteur.Read())
        {
            lignes.Add(Enumerable.Range(0, lecteur.FieldCount).Select(i => lecteur.IsDBNull(i) ? null : lecteur.GetValue(i)).ToArray());
        }
        TypeColonne[] types = Enumerable.Range(0, colonnes.Length).Select(i => TypeDe(declares[i], lignes.Select(l => l[i]))).ToArray();
        return new Resultat(colonnes, types, lignes, lignes.Count, code);
    }

    private static string? Declare(SqliteDataReader lecteur, int colonne)
    {
        try
        {
            return lecteur.GetDataTypeName(colonne);
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// A column keeps the type it was declared with; an expression takes the type of its values.
    /// </summary>
    private static TypeColonne TypeDe(string? declare, IEnumerable<object?> valeurs)
    {
        string type = (declare ?? "").ToUpperInvariant();
        if (type.Contains("INT")) return TypeColonne.Int;
        if (type.Contains("CHAR") || type.Contains("TEXT") || type.Contains("CLOB")) return TypeColonne.NVarChar;
        if (type.Contains("REAL") || type.Contains("FLOA") || type.Contains("DOUB")) return TypeColonne.Float;
        List<object> presentes = valeurs.OfType<object>().ToList();
        if (presentes.All(v => v is long)) return TypeColonne.Int;
        return presentes.All(v => v is long or double) ? TypeColonne.Float : TypeColonne.NVarChar;
    }

    /// <summary>
    /// Splits a batch at each ';' that stands outside a quoted string or name and outside a
    /// "--" comment.
    /// </summary>
    private static IEnumerable<string> Decouper(string sql)
    {
        var courante = new StringBuilder();
        char? fermeture = null;
        for (int i = 0; i < sql.Length; i++)
        {
            char c = sql[i];
            if (fermeture == null && c == ';')
            {
                if (courante.ToString().Trim().Length > 0) yield return courante.ToString();
                courante.Clear();
                continue;
            }
            if (fermeture == null && c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
            {
                fermeture = '\n';
            }
            else if (fermeture == null && c is '\'' or '"' or '[')
            {
                fermeture = c == '[' ? ']' : c;
            }
            else if (c == fermeture)
            {
                fermeture = null;
            }
            courante.Append(c);
        }
        if (courante.ToString().Trim().Length > 0) yield return courante.ToString();
    }

    public void Dispose() => connexion.Dispose();
}
