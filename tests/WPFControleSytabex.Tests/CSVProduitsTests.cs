/*
 * Builds CSVProduits rows from bordereau-like values and checks the Produit they expose through
 * ProduitBdd. The DossierDocuments fixture runs once before the class's tests and gives them a
 * home folder holding the example article.csv. Rows built without a database record take their
 * technical data from that file. Rows built with a record keep the record, with its reperage
 * numbers rewritten. The last test covers a creation date in an unreadable format.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using WPFControleSytabex.Model;
using Xunit;

namespace WPFControleSytabex.Tests;

/// <summary>
/// Points HOME at a temporary folder whose Documents\CSV holds the example article.csv, so that
/// CSVProduits finds it there as it does when Z:\ is missing.
/// </summary>
public sealed class DossierDocuments
{
    public DossierDocuments()
    {
        // A GUID makes the folder unique on each run, and nothing deletes it afterwards.
        string home = Path.Combine(Path.GetTempPath(), "sytabex-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents", "CSV"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "exemple", "article.csv"), Path.Combine(home, "Documents", "CSV", "article.csv"));
        // HOME is set for the whole process and never restored, so any later test in the same run
        // sees this folder.
        Environment.SetEnvironmentVariable("HOME", home);
    }
}

public class CSVProduitsTests : IClassFixture<DossierDocuments>
{
    /// <summary>
    /// Every other constructor argument is fixed. When produitBdd is null the list argument is null
    /// too; otherwise it is a one-item collection holding that record. A missing ancienNumero is
    /// passed on as null.
    /// </summary>
    private static CSVProduits Ligne(string codeArticle, string codeCertificat, string numSerie, string? ancienNumero = null,
        Produit? produitBdd = null, string dateCreation = "12/03/2026") =>
        new CSVProduits(codeArticle, codeCertificat, numSerie, "Libellé du bordereau", "1", "4521", "Levage Démo", dateCreation,
            "Bac 1", "Atelier Nord", "", produitBdd!, ancienNumero!,
            produitBdd == null ? null! : new ObservableCollection<Produit> { produitBdd }, null!);

    [Fact]
    public void LigneCeTireSesDonneesDArticleCsv()
    {
        CSVProduits ligne = Ligne("ELCH13-2B", "CEELCH", "A1001");

        // The expected values are the example article.csv data for code ELCH13-2B, read because no
        // database record is given.
        Assert.Equal("13", ligne.ProduitBdd.Diametre);
        Assert.Equal("2", ligne.ProduitBdd.NombreBrin);
        Assert.Equal("5300", ligne.ProduitBdd.CmuEnsembleBrins);
        Assert.Equal("Crochets à linguet", ligne.ProduitBdd.Accessoires);
        Assert.Equal("A1001", ligne.ProduitBdd.ReperageCe);
        Assert.Null(ligne.ProduitBdd.ReperageCt);
        Assert.Equal("Libellé du bordereau", ligne.ProduitBdd.Designation);
        // The control deadline is the creation date plus one year, so 12/03/2026 gives 12/03/2027.
        Assert.Equal("12/03/2027", ligne.ProduitBdd.DateLimiteControle);
    }

    [Fact]
    public void LigneCtGardeLAncienNumeroEtCalculeLaChargeDeTraction()
    {
        // With no record, the serial of a CT row goes to ReperageCt and the given old number to
        // AncienReperage, and ReperageCe stays null.
        CSVProduits ligne = Ligne("CTEP2T", "CTEP", "B2002", "B1990");

        Assert.Equal("60", ligne.ProduitBdd.LargeurSangle);
        Assert.Equal("Vert", ligne.ProduitBdd.Couleur);
        Assert.Equal("3000", ligne.ProduitBdd.ChargeTraction);
        Assert.Equal("B2002", ligne.ProduitBdd.ReperageCt);
        Assert.Equal("B1990", ligne.ProduitBdd.AncienReperage);
        Assert.Null(ligne.ProduitBdd.ReperageCe);
    }

    [Fact]
    public void CodeAbsentDArticleCsvPrendLeLibelleDuBordereau()
    {
        // A code that article.csv lacks still yields a product, with the bordereau label, no
        // diameter and the default notice text.
        CSVProduits ligne = Ligne("INCONNU", "CEGENERAL", "C3003");

        Assert.Equal("Libellé du bordereau", ligne.ProduitBdd.Designation);
        Assert.Null(ligne.ProduitBdd.Diametre);
        Assert.Equal("C3003", ligne.ProduitBdd.ReperageCe);
        Assert.Equal("12/03/2027", ligne.ProduitBdd.DateLimiteControle);
        Assert.Equal("Notice fournie", ligne.ProduitBdd.NoticeUtilisation);
    }

    [Fact]
    public void EnregistrementBddCtPerdSonPrefixeEtGardeSaDesignation()
    {
        // With no old number given, the record's CT1990 moves unchanged into AncienReperage, while
        // the new serial CT2002 loses its CT prefix and becomes 2002; the record's designation is
        // kept.
        CSVProduits sansAncien = Ligne("CTEP2T", "CTEP", "CT2002", produitBdd: new Produit { ReperageCt = "CT1990", Designation = "Désignation en base" });
        Assert.Equal("2002", sansAncien.ProduitBdd.ReperageCt);
        Assert.Equal("CT1990", sansAncien.ProduitBdd.AncienReperage);
        Assert.Equal("Désignation en base", sansAncien.ProduitBdd.Designation);

        // When an old number is given, it replaces the record's 1500 and is stripped of its prefix
        // as well, so CT1990 becomes 1990.
        CSVProduits avecAncien = Ligne("CTEP2T", "CTEP", "2002", "CT1990", new Produit { ReperageCt = "1500" });
        Assert.Equal("2002", avecAncien.ProduitBdd.ReperageCt);
        Assert.Equal("1990", avecAncien.ProduitBdd.AncienReperage);
    }

    [Fact]
    public void EnregistrementBddSansAncienNumeroPorteUnTiret()
    {
        // An empty ReperageCt with no old number given leaves AncienReperage as "-".
        CSVProduits ligne = Ligne("CTEP2T", "CTEP", "2002", produitBdd: new Produit { ReperageCt = "" });
        // Les enregistrements de produit_cable sont lus avec un ReperageCt null.
        CSVProduits cable = Ligne("CTCAB12", "CTCABLE", "Cable", produitBdd: new Produit { ReperageCt = null! });

        // A null ReperageCt, as on the cable row, gives the same "-" as an empty one.
        Assert.Equal("-", ligne.ProduitBdd.AncienReperage);
        Assert.Equal("-", cable.ProduitBdd.AncienReperage);
    }

    [Fact]
    public void EnregistrementBddGeneralPrendLeLibelleDuBordereau()
    {
        // For CTGENERAL the bordereau label overrides the designation stored in the record.
        CSVProduits ligne = Ligne("CTDIVERS", "CTGENERAL", "2002", produitBdd: new Produit { ReperageCt = "", Designation = "Désignation en base" });

        Assert.Equal("Libellé du bordereau", ligne.ProduitBdd.Designation);
    }

    [Fact]
    public void UneDateMalFormeeEchoue()
    {
        // A date such as 2026-03-12, in year-month-day order, throws FormatException whether or
        // not a record is given.
        Assert.Throws<FormatException>(() => Ligne("CTEP2T", "CTEP", "2002", produitBdd: new Produit { ReperageCt = "" }, dateCreation: "2026-03-12"));
        // Article trouvé dans article.csv : l'erreur atteint l'appelant au lieu d'un produit sans dates.
        Assert.Throws<FormatException>(() => Ligne("ELCH13-2B", "CEELCH", "A1001", dateCreation: "2026-03-12"));
    }
}
