/*
 * Runs Produit's database queries against the shared test database. xUnit builds a new instance of
 * the class for each test, so the constructor adds two fresh users every time. Because the fixture
 * is shared, products from earlier tests stay in the tables, and the searches filter them out by
 * user. Produit inserts a product row with the type id looked up by name. Chercher calls
 * ObtenirProduitsCTParReperageEtType on its own connection.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using WPFControleSytabex.Model;
using Xunit;

namespace WPFControleSytabex.Tests;

public class ProduitBddTests : IClassFixture<BaseDeTest>
{
    private readonly BaseDeTest bdd;
    private readonly int client, autreClient;

    public ProduitBddTests(BaseDeTest bdd)
    {
        this.bdd = bdd;
        // The ids differ from test to test, because each constructor run adds new rows.
        client = bdd.Inserer("users", "user_id", ("username", "LevageDemo"), ("client_name", "LevageDemo"));
        autreClient = bdd.Inserer("users", "user_id", ("username", "Autre"), ("client_name", "Autre"));
    }

    /// <summary>
    /// Reperages left unspecified are stored as empty strings, not NULL, and TypeId throws if the
    /// type name is not in the table.
    /// </summary>
    private int Produit(string type, int userId, string designation, string reperageCt = "", string reperageCe = "", string ancienReperage = "") =>
        bdd.Inserer("produits", "produit_id", ("type_id", bdd.TypeId(type)), ("user_id", userId), ("designation", designation),
            ("reperage_ct", reperageCt), ("reperage_ce", reperageCe), ("ancien_reperage", ancienReperage));

    private List<Produit> Chercher(string type, int userId, string reperage, string codeArticle = "")
    {
        using SqlConnection connexion = bdd.Ouvrir();
        // The third argument is passed as null in every search here.
        return new Produit().ObtenirProduitsCTParReperageEtType(type, userId, null!, reperage, connexion, codeArticle);
    }

    [Fact]
    public void ChaqueBrancheTrouveLeProduitDuClientParUnDeSesReperages()
    {
        // Adds a DIVERS type row so the products below can use it.
        bdd.Inserer("[type]", "type_id", ("[type]", "DIVERS"));
        Produit("CTEP", client, "Elingue plate du client", reperageCt: "R-CT");
        Produit("CTEP", autreClient, "Elingue plate d'un autre", reperageCt: "R-CT");
        Produit("CEEP", client, "Elingue neuve", reperageCe: "R-CE");
        Produit("DIVERS", client, "Manille", ancienReperage: "R-ANC");
        Produit("DIVERS", autreClient, "Manille d'un autre", ancienReperage: "R-ANC");

        // Both clients have a CTEP product with R-CT, and only the one owned by the requested user
        // comes back.
        Assert.Equal("Elingue plate du client", Assert.Single(Chercher("CTEP", client, "R-CT")).Designation);
        Assert.Equal("Elingue neuve", Assert.Single(Chercher("CEEP", client, "R-CE")).Designation);
        // A DIVERS product is found through ancien_reperage, and UserId comes back as the user id
        // in text form.
        Produit divers = Assert.Single(Chercher("DIVERS", client, "R-ANC"));
        Assert.Equal(("Manille", client.ToString(), "R-ANC"), (divers.Designation, divers.UserId, divers.AncienReperage));
        // A CE type searched with a reperage stored only in reperage_ct finds nothing.
        Assert.Empty(Chercher("CEEP", client, "R-CT"));
        // An unknown type name gives an empty list rather than an exception.
        Assert.Empty(Chercher("INCONNU", client, "R-CT"));
    }

    [Fact]
    public void LesTypes17Et18RetombentSurLes16Et15()
    {
        Produit("CTGENERAL", client, "Palonnier", reperageCt: "P-1");
        Produit("CEGENERAL", client, "Potence", reperageCe: "P-2");

        // A search by CTCEKMAN finds a product stored under CTGENERAL, and a search by CECEKMAN
        // finds one stored under CEGENERAL.
        Assert.Equal("Palonnier", Assert.Single(Chercher("CTCEKMAN", client, "P-1")).Designation);
        Assert.Equal("Potence", Assert.Single(Chercher("CECEKMAN", client, "P-2")).Designation);
    }

    [Fact]
    public void UnCablePrendSonCodeArticleSinonTousLesCablesDuType()
    {
        int ctcable = bdd.TypeId("CTCABLE");
        // Cables live in produit_cable and are keyed by CodeArticle, and longueur is read back as
        // LongueurUtile.
        bdd.Inserer("produit_cable", "produit_cable_id", ("type_id", ctcable), ("user_id", client), ("CodeArticle", "CAB-12"), ("designation", "Câble 12 mm"), ("longueur", "20"));
        bdd.Inserer("produit_cable", "produit_cable_id", ("type_id", ctcable), ("user_id", client), ("CodeArticle", "CAB-16"), ("designation", "Câble 16 mm"));
        bdd.Inserer("produit_cable", "produit_cable_id", ("type_id", ctcable), ("user_id", autreClient), ("CodeArticle", "CAB-12"), ("designation", "Câble d'un autre"));

        // An exact code gives only the client's own cable, leaving out the other client's CAB-12.
        Produit exact = Assert.Single(Chercher("CTCABLE", client, "Cable", "CAB-12"));
        Assert.Equal(("Câble 12 mm", "20"), (exact.Designation, exact.LongueurUtile));
        // With an unknown code the search returns every cable of this type for the client, and the
        // lowercase reperage "cable" is accepted as well.
        Assert.Equal(new[] { "Câble 12 mm", "Câble 16 mm" }, Chercher("CTCABLE", client, "cable", "INCONNU").Select(p => p.Designation).OrderBy(d => d));
    }

    [Fact]
    public void ObtenirTypeIdParTypeLitCeelcableSousCeelcab()
    {
        using SqlConnection connexion = bdd.Ouvrir();
        var produit = new Produit();

        // CEELCABLE is looked up under CEELCAB and the id comes back as a string, while an unknown
        // type gives null.
        Assert.Equal(bdd.TypeId("CEELCAB").ToString(), produit.ObtenirTypeIdParType("CEELCABLE", connexion));
        Assert.Null(produit.ObtenirTypeIdParType("INCONNU", connexion));
    }

    [Fact]
    public void MettreAJourProduitReecritLEnregistrementEtRefuseUnChampNul()
    {
        Produit("CTER", client, "Elingue ronde", reperageCt: "M-1");
        using SqlConnection connexion = bdd.Ouvrir();
        Produit produit = Assert.Single(Chercher("CTER", client, "M-1"));

        produit.Designation = "Elingue ronde 2 t";
        produit.Observations = "Etiquette remplacée";
        // The update writes through the given connection, and the second search reads the row back
        // from the database.
        produit.MettreAJourProduit(connexion);
        Produit relu = Assert.Single(Chercher("CTER", client, "M-1"));
        Assert.Equal(("Elingue ronde 2 t", "Etiquette remplacée"), (relu.Designation, relu.Observations));

        relu.Observations = null!;
        // A null Observations makes the update fail, with an error that names the @observations
        // parameter.
        SqlException erreur = Assert.Throws<SqlException>(() => relu.MettreAJourProduit(connexion));
        Assert.Contains("@observations", erreur.Message);
    }
}
