/*
 * Checks DatabaseUpdater.UpdateUserIdsInProducts against the shared test database, which also
 * serves as both the API and the local database through two environment variables. Products whose
 * user_id is null are expected to get the user matched from the client part of their file name.
 * Products that already carry an id keep it.
 */
using System;
using System.Data.SqlClient;
using WPFControleSytabex.Model;
using Xunit;

namespace WPFControleSytabex.Tests;

public class DatabaseUpdaterTests : IClassFixture<BaseDeTest>
{
    private readonly BaseDeTest bdd;

    public DatabaseUpdaterTests(BaseDeTest bdd) => this.bdd = bdd;

    /// <summary>
    /// The raw scalar is returned so that both an int id and DBNull can be compared.
    /// </summary>
    private object UserId(int produitId)
    {
        using SqlConnection connexion = bdd.Ouvrir();
        using var commande = new SqlCommand("SELECT user_id FROM produits WHERE produit_id = @id", connexion);
        commande.Parameters.AddWithValue("@id", produitId);
        return commande.ExecuteScalar();
    }

    [Fact]
    public void ChaqueProduitPrendLeClientDeSonNomDeFichier()
    {
        // Another user is inserted first, so a result that simply took the first user would not
        // match client.
        bdd.Inserer("users", "user_id", ("username", "Autre"), ("client_name", "AutreClient"));
        int client = bdd.Inserer("users", "user_id", ("username", "LevageDemo"), ("client_name", "LevageDemo"));
        // The file name writes the client as Levage-Démo while client_name is LevageDemo, and the
        // test still expects this product to get that user.
        int sansClient = bdd.Inserer("produits", "produit_id", ("nom_fichier", "Levage-Démo_BL 4521_Le 12-03-2026_CT B2002"), ("user_id", DBNull.Value));
        // This product already has user 99 and an unknown client name, and it must keep 99.
        int inconnu = bdd.Inserer("produits", "produit_id", ("nom_fichier", "Inconnu_BL 7_Le 01-01-2026_CE A1"), ("user_id", 99));
        // Both variables are process-wide and left set after the test.
        Environment.SetEnvironmentVariable("SYTABEX_API_DB", bdd.ChaineConnexion);
        Environment.SetEnvironmentVariable("SYTABEX_LOCAL_DB", bdd.ChaineConnexion);

        new DatabaseUpdater().UpdateUserIdsInProducts();

        Assert.Equal(client, UserId(sansClient));
        Assert.Equal(99, UserId(inconnu));
    }
}
