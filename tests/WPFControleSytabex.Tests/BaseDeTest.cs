/*
 * Runs a private ServeurTds instance on a data folder of its own and loads the schema script from
 * the test output's Database folder through one SqlCommand on a SqlConnection. Test classes share
 * one instance through IClassFixture, so rows added by one test stay visible to the next. Ouvrir
 * hands each caller a new open connection that the caller must dispose, and Inserer and TypeId
 * each open and close their own. Dispose stops the server, which ends every connection string
 * built from its port.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using SqlServerStandIn;

namespace WPFControleSytabex.Tests;

/// <summary>
/// A SQL Server stand-in of its own on a free port, with the schema loaded through SqlClient.
/// </summary>
public sealed class BaseDeTest : IDisposable
{
    private readonly ServeurTds serveur;

    public BaseDeTest()
    {
        // The GUID in the folder name keeps two fixture instances from writing to the same data.
        serveur = new ServeurTds(Path.Combine(Path.GetTempPath(), "sytabex-bdd-" + Guid.NewGuid().ToString("N")));
        ChaineConnexion = $"Server=127.0.0.1,{serveur.Port};Database=sytabex_api;User Id=sa;Password=essai;";
        using SqlConnection connexion = Ouvrir();
        // The whole script is sent as a single command text, so its statements run as one batch.
        using var schema = new SqlCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Database", "sytabex_api.sql")), connexion);
        schema.ExecuteNonQuery();
    }

    public string ChaineConnexion { get; }

    public SqlConnection Ouvrir()
    {
        var connexion = new SqlConnection(ChaineConnexion);
        connexion.Open();
        return connexion;
    }

    /// <summary>
    /// Inserts one row and gives back the greatest id of the table, which is the new row's.
    /// </summary>
    public int Inserer(string table, string colonneId, params (string Colonne, object Valeur)[] valeurs)
    {
        using SqlConnection connexion = Ouvrir();
        // Column and table names are pasted into the SQL text while values go through @p0, @p1 and
        // so on; for ("username","A"), ("client_name","B") the text reads INSERT INTO users
        // (username, client_name) VALUES (@p0, @p1); SELECT MAX(user_id) FROM users;.
        string colonnes = string.Join(", ", valeurs.Select(v => v.Colonne));
        string parametres = string.Join(", ", valeurs.Select((_, i) => "@p" + i));
        using var commande = new SqlCommand($"INSERT INTO {table} ({colonnes}) VALUES ({parametres}); SELECT MAX({colonneId}) FROM {table};", connexion);
        for (int i = 0; i < valeurs.Length; i++)
        {
            commande.Parameters.AddWithValue("@p" + i, valeurs[i].Valeur);
        }
        // The INSERT returns no result set, so ExecuteScalar yields the MAX; the cast needs an int
        // id column.
        return (int)commande.ExecuteScalar();
    }

    public int TypeId(string type)
    {
        using SqlConnection connexion = Ouvrir();
        using var commande = new SqlCommand("SELECT type_id FROM [type] WHERE [type] = @type", connexion);
        commande.Parameters.AddWithValue("@type", type);
        // A type name with no row makes ExecuteScalar return null, and unboxing null to int
        // throws.
        return (int)commande.ExecuteScalar();
    }

    public void Dispose() => serveur.Dispose();
}
