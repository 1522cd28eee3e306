/*
 * Fills Excel certificate templates with the data of a selected product, then either shows a
 * preview in an embedded WebView2 or writes the result to disk as .xlsx and .pdf. Setting the
 * ProduitSelectionne dependency property starts the preview: the change callback reads the
 * product's certificate code, GuessCodeCert turns it into a template path stored in the embedUrl
 * field, and BindAndDisplayUpdatedExcel loads that template. It writes the shared header cells,
 * lets BindCertifWithTypeCert write the rows specific to that code, exports the first sheet's
 * workbook to a temporary HTML file and navigates the WebView to it. embedUrl is state shared by
 * the WebView2 initialization handler, the display methods and FillAndSaveExcelFile, so whichever
 * method last called GuessCodeCert decides which template the others load. LoadExcelFile is a
 * separate path that copies a sheet into a DataGrid as plain text.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using GemBox.Spreadsheet;
using WPFControleSytabex.Model;
using System.IO;
using System.Threading.Tasks;

namespace WPFControleSytabex;

/// <summary>
/// Logique d'interaction pour ExcelViewerUserControl.xaml
/// </summary>

public partial class ExcelViewerUserControl : UserControl
{
    //declare a embedUrl variable
    string embedUrl = string.Empty;

    //Set the starting directory to the user's My Documents folder
    private string repoDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    /// <summary>
    /// Preferred template folder for GuessCodeCert. Existence is checked on each call, so when this
    /// folder is not reachable the templates are taken from CSV\Modeles under repoDirectory (My
    /// Documents) instead, and the choice can change while the application runs.
    /// </summary>
    private string alternativeRepositoryDirectory =@"Z:\CERTIFICATS\CSV\Modeles";
    /// <summary>
    /// Folder of the neutral templates used by FillAndSaveExcelFile when IsNeutre is true. The same
    /// fallback rule applies: if it is missing, CSV\Modeles\Neutre under My Documents is used.
    /// </summary>
    private string alternativeRepositoryDirectoryNeutre =@"Z:\CERTIFICATS\CSV\Modeles\Neutre";
    /// <summary>
    /// Sets up the control, the GemBox license and the WebView2 initialization handler. Any
    /// exception is written to a log file and shown, so the constructor itself does not throw.
    /// </summary>
    public ExcelViewerUserControl()
    {


        try
        {
            // InitializeComponent sits inside the try, so a XAML load failure ends in the catch
            // below instead of propagating to whoever creates the control.
            InitializeComponent();
            // The license must be set before any ExcelFile.Load or Save in this class; every
            // GemBox call below relies on this having run first.
            SpreadsheetInfo.SetLicense("FREE-LIMITED-KEY");
            // Runs when WebView2 finishes initializing, for example after EnsureCoreWebView2Async
            // is awaited in one of the display methods below.
            excelWebView.CoreWebView2InitializationCompleted += (sender, e) =>
            {
                if (e.IsSuccess)
                {
                    // embedUrl holds the .xlsx template path chosen by GuessCodeCert. It is empty
                    // before any product is selected and after an unknown code, and then nothing
                    // is loaded here.
                    if (!string.IsNullOrEmpty(embedUrl))
                    {
                        excelWebView.CoreWebView2.Navigate(embedUrl);
                    }
                }
                else
                {
                    // On failure InitializationException carries the cause, and only its message
                    // is shown to the user.
                    MessageBox.Show("Erreur lors de l'initialisation de WebView2 : " + e.InitializationException.Message);
                }
            };
        }
        catch (Exception ex)
        {
            // Log the exception details to a file in My Documents
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "app_error_log.txt");
            // WriteAllText replaces the file's contents, so the log holds only the most recent
            // startup failure.
            File.WriteAllText(logPath, ex.ToString());

            // After this message the control still exists but may lack whatever
            // InitializeComponent had not yet created.
            MessageBox.Show("Erreur lors du lancement de l'application : " + ex.Message);
        }
    }


    /// <summary>
    /// Registered under the name "ProduitSelectionne", which is the name bindings and XAML refer
    /// to. The default value is null, and OnProduitSelectionneChanged runs whenever the value
    /// changes.
    /// </summary>
    public static readonly DependencyProperty ExcelViewerProduitSelectionneProperty =
        DependencyProperty.Register("ProduitSelectionne", typeof(CSVProduits), typeof(ExcelViewerUserControl), new PropertyMetadata(null, OnProduitSelectionneChanged));


    /// <summary>
    /// Both code assignment and data binding go through SetValue, so either one triggers the change
    /// callback and a new preview.
    /// </summary>
    public CSVProduits ProduitSelectionne
    {
        get { return (CSVProduits)GetValue(ExcelViewerProduitSelectionneProperty); }
        set { SetValue(ExcelViewerProduitSelectionneProperty, value); }
    }

    /// <summary>
    /// Static callback required by PropertyMetadata. It forwards to the instance overload so that a
    /// derived control can override the virtual method.
    /// </summary>
    private static void OnProduitSelectionneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ExcelViewerUserControl userControl)
        {
            userControl.OnProduitSelectionneChanged(e);
        }
    }

    /// <summary>
    /// A preview starts only for a non-null product whose CodeCertificat is not null. Assigning
    /// null leaves the previous preview visible in the WebView.
    /// </summary>
    protected virtual void OnProduitSelectionneChanged(DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is CSVProduits produit)
        {
            // The "is string" pattern rejects a null code. An empty code still passes;
            // GuessCodeCert then maps it to an empty embedUrl, loading fails, and the error
            // message from BindAndDisplayUpdatedExcel is shown.
            if (produit.CodeCertificat is string codeCertificat)
            {
                //Lance la méthode ExcelDisplay avec le produit sélectionné
                ExcelDisplay(codeCertificat);
            }
        }
    }
    /// <summary>
    /// Same logic as the lambda in the constructor: on success it navigates to the template path in
    /// embedUrl if one is set, and otherwise it reports the initialization error.
    /// </summary>
    private void ExcelWebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
    {
        if (e.IsSuccess)
        {
            if (!string.IsNullOrEmpty(embedUrl))
            {
                excelWebView.CoreWebView2.Navigate(embedUrl);
            }
        }
        else
        {
            MessageBox.Show("Erreur lors de l'initialisation de WebView2 : " + e.InitializationException.Message);
        }
    }

    /// <summary>
    /// Maps a certificate code to the path of its template, stores it in embedUrl and returns it.
    /// The folder is chosen on each call. Example: "CEEP" with the preferred folder present gives
    /// that folder plus "CEEP.xlsx". Matching is exact and case-sensitive, so "ceep" or a null code
    /// fall to the default case. Whether the file exists is not checked; a missing file shows up
    /// later as an exception from ExcelFile.Load.
    /// </summary>
    private string GuessCodeCert(string codeCertificat)
    {
        //définition d'un chemin d'accès pour le dossier des modèles excel
        string modelePathExcel = Directory.Exists(alternativeRepositoryDirectory) ? alternativeRepositoryDirectory : Path.Combine(repoDirectory, "CSV", "Modeles");
        // Remplit le chemin d'accès à la suite du chemin d'accès en fonction du code certificat
        switch (codeCertificat)
        {
            // Each of the 18 cases appends the code itself plus ".xlsx". A new certificate type
            // needs a case here, and a matching case in BindCertifWithTypeCert for its specific
            // cells.
            case "CECABLE":
                embedUrl = Path.Combine(modelePathExcel, "CECABLE.xlsx");
                break;
            case "CECEKMAN":
                embedUrl = Path.Combine(modelePathExcel, "CECEKMAN.xlsx");
                break;
            case "CEELCAB":
                embedUrl = Path.Combine(modelePathExcel, "CEELCAB.xlsx");
                break;
            case "CEELCH":
                embedUrl = Path.Combine(modelePathExcel, "CEELCH.xlsx");
                break;
            case "CEEP":
                embedUrl = Path.Combine(modelePathExcel, "CEEP.xlsx");
                break;
            case "CEER":
                embedUrl = Path.Combine(modelePathExcel, "CEER.xlsx");
                break;
            case "CEGENERAL":
                embedUrl = Path.Combine(modelePathExcel, "CEGENERAL.xlsx");
                break;
            case "CEHARN":
                embedUrl = Path.Combine(modelePathExcel, "CEHARN.xlsx");
                break;
            case "CEPINCE":
                embedUrl = Path.Combine(modelePathExcel, "CEPINCE.xlsx");
                break;
            case "CTCABLE":
                embedUrl = Path.Combine(modelePathExcel, "CTCABLE.xlsx");
                break;
            case "CTCEKMAN":
                embedUrl = Path.Combine(modelePathExcel, "CTCEKMAN.xlsx");
                break;
            case "CTELCAB":
                embedUrl = Path.Combine(modelePathExcel, "CTELCAB.xlsx");
                break;
            case "CTELCH":
                embedUrl = Path.Combine(modelePathExcel, "CTELCH.xlsx");
                break;
            case "CTEP":
                embedUrl = Path.Combine(modelePathExcel, "CTEP.xlsx");
                break;
            case "CTER":
                embedUrl = Path.Combine(modelePathExcel, "CTER.xlsx");
                break;
            case "CTGENERAL":
                embedUrl = Path.Combine(modelePathExcel, "CTGENERAL.xlsx");
                break;
            case "CTHARN":
                embedUrl = Path.Combine(modelePathExcel, "CTHARN.xlsx");
                break;
            case "CTPINCE":
                embedUrl = Path.Combine(modelePathExcel, "CTPINCE.xlsx");
                break;
            default:
                // The empty string is the "no template" signal that FillAndSaveExcelFile and the
                // initialization handler test for. It also clears the path from an earlier call,
                // so an old template is never reused for an unknown code.
                embedUrl = string.Empty;
                break;
        }
        // Returns the field itself, so after the call the return value and embedUrl are always the
        // same.
        return embedUrl;
    }
    /// <summary>
    /// async void because it is called from the property-change callback, which cannot await it.
    /// The try/catch keeps exceptions from escaping a method that has no caller able to catch them.
    /// </summary>
    public async void ExcelDisplay(string codeCertificat)
    {
        // This must run before the await so that embedUrl points to this code's template when
        // BindAndDisplayUpdatedExcel loads it. The return value is ignored because that method
        // reads the field.
        GuessCodeCert(codeCertificat);
        try
        {
            // Passes the current value of the dependency property; the code argument only chose
            // the template.
            await BindAndDisplayUpdatedExcel(ProduitSelectionne);
        }
        catch (Exception ex)
        {
            // BindAndDisplayUpdatedExcel catches its own exceptions, so this catch sees only what
            // escapes that method.
            MessageBox.Show("Erreur lors du chargement du fichier Excel : " + ex.Message);
        }
    }

    /// <summary>
    /// Pipeline: load the template at embedUrl, fill its first worksheet, export the workbook to
    /// HTML in the temp folder, and show that file in WebView2. The template on disk is never
    /// changed; only the HTML copy carries the values. An empty embedUrl makes Load throw, and the
    /// catch below reports it.
    /// </summary>
    public async Task BindAndDisplayUpdatedExcel(CSVProduits produit)
    {
        try
        {
            ExcelFile workbook = ExcelFile.Load(embedUrl);
            // Only the first worksheet is filled; any other sheets are exported exactly as they
            // are in the template.
            ExcelWorksheet worksheet = workbook.Worksheets[0];

            // Bind the selected produit to the Excel sheet (example: update some cells)
            if (produit != null)
            {
                // Header cells shared by every template: C3 client name, B6 creation date, B16 BL
                // number, B17 owner. FillAndSaveExcelFile writes the same four cells, so the two
                // lists must change together.
                worksheet.Cells["C3"].Value = produit.NomClient;
                worksheet.Cells["B6"].Value = produit.DateCreation;
                worksheet.Cells["B16"].Value = produit.NumBL;
                worksheet.Cells["B17"].Value = produit.NomProprietaire;

                // Rows from 18 downward depend on the certificate code. A null produit skips both
                // the header and these rows, and the bare template is shown.
                BindCertifWithTypeCert(worksheet, produit);
            }

            // Save the updated workbook to a temporary file
            string tempHtmlPath = Path.Combine(Path.GetTempPath(), "excelUpdated.html");
            // The temp file name is fixed and also used by DisplayExcelWithHtml and
            // BindProduitSelectionneToExcelCECABLE, so each display overwrites the previous HTML.
            workbook.Save(tempHtmlPath, SaveOptions.HtmlDefault);

            // Display the updated file in WebView2
            if (excelWebView.CoreWebView2 == null)
            {
                // WebView2 is initialized lazily on the first display. Completing it also runs the
                // initialization handler, which navigates to embedUrl when that is set.
                await excelWebView.EnsureCoreWebView2Async(null);
            }

            // Checked again so that Navigate is never called while CoreWebView2 is still null.
            if (excelWebView.CoreWebView2 != null)
            {
                excelWebView.CoreWebView2.Navigate(tempHtmlPath);
            }
            else
            {
                MessageBox.Show("WebView2 n'a pas pu être initialisé correctement.");
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Erreur lors du binding des données et de l'affichage du fichier Excel : " + ex.Message);
        }
    }

    /// <summary>
    /// Writes the rows specific to the certificate type into the worksheet, following each
    /// template's layout. CT templates also receive Observations, ReperageCt and AncienReperage,
    /// while CE templates use ReperageCe. A code not listed here writes nothing. Every listed case
    /// reads produit.ProduitBdd, so a null ProduitBdd throws a NullReferenceException that the
    /// caller's catch reports.
    /// </summary>
    private void BindCertifWithTypeCert(ExcelWorksheet worksheet, CSVProduits produit)
    {
        switch (produit.CodeCertificat)
        {
            // CTELCH: chain sling layout with the CMU value in B24 and its labels in A24/A25.
            case "CTELCH":
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B19"].Value = produit.ProduitBdd.Diametre;
                worksheet.Cells["B20"].Value = produit.ProduitBdd.NombreBrin;
                // Concatenation stores text rather than a number: a length of 3 becomes "3 m". A
                // null value becomes " m", because C# concatenates null as an empty string.
                worksheet.Cells["B21"].Value = produit.ProduitBdd.LongueurUtile + " m";
                worksheet.Cells["B22"].Value = produit.ProduitBdd.Reglage;
                worksheet.Cells["B23"].Value = produit.ProduitBdd.Accessoires;
                worksheet.Cells["B24"].Value = produit.ProduitBdd.CmuEnsembleBrins + " Kg";
                worksheet.Cells["B26"].Value = produit.ProduitBdd.CoefSecurite;
                worksheet.Cells["B27"].Value = produit.ProduitBdd.Observations;
                worksheet.Cells["B28"].Value = produit.ProduitBdd.ReperageCt;
                worksheet.Cells["B29"].Value = produit.ProduitBdd.AncienReperage;
                worksheet.Cells["B30"].Value = produit.ProduitBdd.DateLimiteControle;
                worksheet.Cells["E31"].Value = produit.ProduitBdd.NoticeUtilisation;

                // Only the exact strings "TMU" and "Capacité" change the labels next to the CMU
                // row. The comparison is case- and accent-sensitive, and any other value keeps the
                // template's own labels.
                if (produit.LibelleCmuCertificat == "TMU")
                {
                    //Remplace "Capacité" par "TMU"
                    worksheet.Cells["A24"].Value = "TMU sur l'ensemble des brins";
                    worksheet.Cells["A25"].Value = "T.M.U : Tension maximale d'utilisation";
                    
                }
                else if (produit.LibelleCmuCertificat == "Capacité")
                {
                    //Remplace "TMU" par "Capacité"
                    worksheet.Cells["A24"].Value = "Capacité : ";
                    worksheet.Cells["A25"].Value = "";
                }
                break;
            // CE form of the chain layout: there are no Observations or AncienReperage cells,
            // ReperageCe is in B27 and the notice in E29.
            case "CEELCH":
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B19"].Value = produit.ProduitBdd.Diametre;
                worksheet.Cells["B20"].Value = produit.ProduitBdd.NombreBrin;
                worksheet.Cells["B21"].Value = produit.ProduitBdd.LongueurUtile + " m";
                worksheet.Cells["B22"].Value = produit.ProduitBdd.Reglage;
                worksheet.Cells["B23"].Value = produit.ProduitBdd.Accessoires;
                worksheet.Cells["B24"].Value = produit.ProduitBdd.CmuEnsembleBrins + " Kg";
                worksheet.Cells["B26"].Value = produit.ProduitBdd.CoefSecurite;
                worksheet.Cells["B27"].Value = produit.ProduitBdd.ReperageCe;
                worksheet.Cells["B28"].Value = produit.ProduitBdd.DateLimiteControle;
                worksheet.Cells["E29"].Value = produit.ProduitBdd.NoticeUtilisation;

                if (produit.LibelleCmuCertificat == "TMU")
                {
                    //Remplace "Capacité" par "TMU"
                    worksheet.Cells["A24"].Value = "TMU sur l'ensemble des brins";
                    worksheet.Cells["A25"].Value = "T.M.U : Tension maximale d'utilisation";

                }
                else if (produit.LibelleCmuCertificat == "Capacité")
                {
                    //Remplace "TMU" par "Capacité"
                    worksheet.Cells["A24"].Value = "Capacité : ";
                    worksheet.Cells["A25"].Value = "";
                }
                break;
            // CTEP: Couleur goes in B19 instead of Diametre, LargeurSangle with " mm" in B22, and
            // CMU rather than CmuEnsembleBrins in B24.
            case "CTEP":
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B19"].Value = produit.ProduitBdd.Couleur;
                worksheet.Cells["B20"].Value = produit.ProduitBdd.NombreBrin;
                worksheet.Cells["B21"].Value = produit.ProduitBdd.LongueurUtile + " m";
                worksheet.Cells["B22"].Value = produit.ProduitBdd.LargeurSangle + " mm";
                worksheet.Cells["B23"].Value = produit.ProduitBdd.Accessoires;
                worksheet.Cells["B24"].Value = produit.ProduitBdd.CMU + " Kg";
                worksheet.Cells["B26"].Value = produit.ProduitBdd.CoefSecurite;
                worksheet.Cells["B27"].Value = produit.ProduitBdd.Observations;
                worksheet.Cells["B28"].Value = produit.ProduitBdd.ReperageCt;
                worksheet.Cells["B29"].Value = produit.ProduitBdd.AncienReperage;
                worksheet.Cells["B30"].Value = produit.ProduitBdd.DateLimiteControle;
                worksheet.Cells["E31"].Value = produit.ProduitBdd.NoticeUtilisation;

                if (produit.LibelleCmuCertificat == "TMU")
                {
                    //Remplace "Capacité" par "TMU"
                    worksheet.Cells["A24"].Value = "TMU sur l'ensemble des brins";
                    worksheet.Cells["A25"].Value = "T.M.U : Tension maximale d'utilisation";

                }
                else if (produit.LibelleCmuCertificat == "Capacité")
                {
                    //Remplace "TMU" par "Capacité"
                    worksheet.Cells["A24"].Value = "Capacité : ";
                    worksheet.Cells["A25"].Value = "";
                }
                break;
            // CEEP shares CTEP's top rows but writes CmuEnsembleBrins in B24 and ends with
            // ReperageCe, the date and the notice in E29.
            case "CEEP":
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B19"].Value = produit.ProduitBdd.Couleur;
                worksheet.Cells["B20"].Value = produit.ProduitBdd.NombreBrin;
                worksheet.Cells["B21"].Value = produit.ProduitBdd.LongueurUtile + " m";
                worksheet.Cells["B22"].Value = produit.ProduitBdd.LargeurSangle + " mm";
                worksheet.Cells["B23"].Value = produit.ProduitBdd.Accessoires;
                worksheet.Cells["B24"].Value = produit.ProduitBdd.CmuEnsembleBrins + " Kg";
                worksheet.Cells["B26"].Value = produit.ProduitBdd.CoefSecurite;
                worksheet.Cells["B27"].Value = produit.ProduitBdd.ReperageCe;
                worksheet.Cells["B28"].Value = produit.ProduitBdd.DateLimiteControle;
                worksheet.Cells["E29"].Value = produit.ProduitBdd.NoticeUtilisation;
                if (produit.LibelleCmuCertificat == "TMU")
                {
                    //Remplace "Capacité" par "TMU"
                    worksheet.Cells["A24"].Value = "TMU sur l'ensemble des brins";
                    worksheet.Cells["A25"].Value = "T.M.U : Tension maximale d'utilisation";

                }
                else if (produit.LibelleCmuCertificat == "Capacité")
                {
                    //Remplace "TMU" par "Capacité"
                    worksheet.Cells["A24"].Value = "Capacité : ";
                    worksheet.Cells["A25"].Value = "";
                }
                break;
            // CTER and CEER templates have one row fewer before the capacity row, so the CMU value
            // is in B23 and the label swap writes A23/A24 instead of A24/A25.
            case "CTER":
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B19"].Value = produit.ProduitBdd.Couleur;
                worksheet.Cells["B20"].Value = produit.ProduitBdd.NombreBrin;
                worksheet.Cells["B21"].Value = produit.ProduitBdd.LongueurUtile + " m";
                worksheet.Cells["B22"].Value = produit.ProduitBdd.Accessoires;
                worksheet.Cells["B23"].Value = produit.ProduitBdd.CMU + " Kg";
                worksheet.Cells["B25"].Value = produit.ProduitBdd.CoefSecurite;
                worksheet.Cells["B26"].Value = produit.ProduitBdd.Observations;
                worksheet.Cells["B27"].Value = produit.ProduitBdd.ReperageCt;
                worksheet.Cells["B28"].Value = produit.ProduitBdd.AncienReperage;
                worksheet.Cells["B29"].Value = produit.ProduitBdd.DateLimiteControle;
                worksheet.Cells["F30"].Value = produit.ProduitBdd.NoticeUtilisation;
                if (produit.LibelleCmuCertificat == "TMU")
                {
                    //Remplace "Capacité" par "TMU"
                    worksheet.Cells["A23"].Value = "TMU sur l'ensemble des brins";
                    worksheet.Cells["A24"].Value = "T.M.U : Tension maximale d'utilisation";

                }
                else if (produit.LibelleCmuCertificat == "Capacité")
                {
                    //Remplace "TMU" par "Capacité"
                    worksheet.Cells["A23"].Value = "Capacité : ";
                    worksheet.Cells["A24"].Value = "";
                }
                break;
            // CEER: the same rows as CTER up to B25, then ReperageCe, the control date and the
            // notice in E28.
            case "CEER":
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B19"].Value = produit.ProduitBdd.Couleur;
                worksheet.Cells["B20"].Value = produit.ProduitBdd.NombreBrin;
                worksheet.Cells["B21"].Value = produit.ProduitBdd.LongueurUtile + " m";
                worksheet.Cells["B22"].Value = produit.ProduitBdd.Accessoires;
                worksheet.Cells["B23"].Value = produit.ProduitBdd.CmuEnsembleBrins + " Kg";
                worksheet.Cells["B25"].Value = produit.ProduitBdd.CoefSecurite;
                worksheet.Cells["B26"].Value = produit.ProduitBdd.ReperageCe;
                worksheet.Cells["B27"].Value = produit.ProduitBdd.DateLimiteControle;
                worksheet.Cells["E28"].Value = produit.ProduitBdd.NoticeUtilisation;
                if (produit.LibelleCmuCertificat == "TMU")
                {
                    //Remplace "Capacité" par "TMU"
                    worksheet.Cells["A23"].Value = "TMU sur l'ensemble des brins";
                    worksheet.Cells["A24"].Value = "T.M.U : Tension maximale d'utilisation";

                }
                else if (produit.LibelleCmuCertificat == "Capacité")
                {
                    //Remplace "TMU" par "Capacité"
                    worksheet.Cells["A23"].Value = "Capacité : ";
                    worksheet.Cells["A24"].Value = "";
                }
                break;
            // CEELCAB uses the CEER layout with Diametre in B19 instead of Couleur.
            case "CEELCAB":
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B19"].Value = produit.ProduitBdd.Diametre;
                worksheet.Cells["B20"].Value = produit.ProduitBdd.NombreBrin;
                worksheet.Cells["B21"].Value = produit.ProduitBdd.LongueurUtile + " m";
                worksheet.Cells["B22"].Value = produit.ProduitBdd.Accessoires;
                worksheet.Cells["B23"].Value = produit.ProduitBdd.CmuEnsembleBrins + " Kg";
                worksheet.Cells["B25"].Value = produit.ProduitBdd.CoefSecurite;
                worksheet.Cells["B26"].Value = produit.ProduitBdd.ReperageCe;
                worksheet.Cells["B27"].Value = produit.ProduitBdd.DateLimiteControle;
                worksheet.Cells["E28"].Value = produit.ProduitBdd.NoticeUtilisation;
                if (produit.LibelleCmuCertificat == "TMU")
                {
                    //Remplace "Capacité" par "TMU"
                    worksheet.Cells["A23"].Value = "TMU sur l'ensemble des brins";
                    worksheet.Cells["A24"].Value = "T.M.U : Tension maximale d'utilisation";

                }
                else if (produit.LibelleCmuCertificat == "Capacité")
                {
                    //Remplace "TMU" par "Capacité"
                    worksheet.Cells["A23"].Value = "Capacité : ";
                    worksheet.Cells["A24"].Value = "";
                }
                break;
            // CTELCAB puts the safety coefficient directly under the CMU in B24, and the label
            // swap only writes A23.
            case "CTELCAB":
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B19"].Value = produit.ProduitBdd.Diametre;
                worksheet.Cells["B20"].Value = produit.ProduitBdd.NombreBrin;
                worksheet.Cells["B21"].Value = produit.ProduitBdd.LongueurUtile + " m";
                worksheet.Cells["B22"].Value = produit.ProduitBdd.Accessoires;
                worksheet.Cells["B23"].Value = produit.ProduitBdd.CmuEnsembleBrins + " Kg";
                worksheet.Cells["B24"].Value = produit.ProduitBdd.CoefSecurite;
                worksheet.Cells["B25"].Value = produit.ProduitBdd.Observations;
                worksheet.Cells["B26"].Value = produit.ProduitBdd.ReperageCt;
                worksheet.Cells["B27"].Value = produit.ProduitBdd.AncienReperage;
                worksheet.Cells["B28"].Value = produit.ProduitBdd.DateLimiteControle;
                worksheet.Cells["E29"].Value = produit.ProduitBdd.NoticeUtilisation;
                if (produit.LibelleCmuCertificat == "TMU")
                {
                    //Remplace "Capacité" par "TMU"
                    worksheet.Cells["A23"].Value = "TMU sur l'ensemble des brins";

                }
                else if (produit.LibelleCmuCertificat == "Capacité")
                {
                    //Remplace "TMU" par "Capacité"
                    worksheet.Cells["A23"].Value = "Capacité : ";
                }
                break;
            // Harness templates have no capacity row, so there is no unit suffix and no label
            // swap.
            case "CEHARN":
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B19"].Value = produit.ProduitBdd.DateHarn;
                worksheet.Cells["B20"].Value = produit.ProduitBdd.ReperageCe;
                worksheet.Cells["B21"].Value = produit.ProduitBdd.DateLimiteControle;
                worksheet.Cells["E22"].Value = produit.ProduitBdd.NoticeUtilisation;
                break;
            // CTHARN leaves B20–B23 as they are in the template and continues at B24 with the
            // observations.
            case "CTHARN":
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B19"].Value = produit.ProduitBdd.DateHarn;
                worksheet.Cells["B24"].Value = produit.ProduitBdd.Observations;
                worksheet.Cells["B25"].Value = produit.ProduitBdd.ReperageCt;
                worksheet.Cells["B26"].Value = produit.ProduitBdd.AncienReperage;
                worksheet.Cells["B27"].Value = produit.ProduitBdd.DateLimiteControle;
                worksheet.Cells["E28"].Value = produit.ProduitBdd.NoticeUtilisation;
                break;

            // Cable templates: the breaking load gets " Kg" in B26. The CE and CT cases write
            // exactly the same cells.
            case "CECABLE":
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B19"].Value = produit.ProduitBdd.Diametre;
                worksheet.Cells["B20"].Value = produit.ProduitBdd.Composition;
                worksheet.Cells["B21"].Value = produit.ProduitBdd.TypeCable;
                worksheet.Cells["B22"].Value = produit.ProduitBdd.CableCroise;
                worksheet.Cells["B23"].Value = produit.ProduitBdd.NuanceFils;
                worksheet.Cells["B24"].Value = produit.ProduitBdd.NombreLongueurs;
                worksheet.Cells["B25"].Value = produit.ProduitBdd.LongueurUtile + " m";
                worksheet.Cells["B26"].Value = produit.ProduitBdd.ChargeRuptureMinimale + " Kg";
                worksheet.Cells["B27"].Value = produit.ProduitBdd.CoefSecurite;
                worksheet.Cells["E28"].Value = produit.ProduitBdd.NoticeUtilisation;
                break;
            case "CTCABLE":
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B19"].Value = produit.ProduitBdd.Diametre;
                worksheet.Cells["B20"].Value = produit.ProduitBdd.Composition;
                worksheet.Cells["B21"].Value = produit.ProduitBdd.TypeCable;
                worksheet.Cells["B22"].Value = produit.ProduitBdd.CableCroise;
                worksheet.Cells["B23"].Value = produit.ProduitBdd.NuanceFils;
                worksheet.Cells["B24"].Value = produit.ProduitBdd.NombreLongueurs;
                worksheet.Cells["B25"].Value = produit.ProduitBdd.LongueurUtile + " m";
                worksheet.Cells["B26"].Value = produit.ProduitBdd.ChargeRuptureMinimale + " Kg";
                worksheet.Cells["B27"].Value = produit.ProduitBdd.CoefSecurite;
                worksheet.Cells["E28"].Value = produit.ProduitBdd.NoticeUtilisation;
                break;
            // CEPINCE writes the same cells as CEELCAB, including the A23/A24 label swap.
            case "CEPINCE":
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B19"].Value = produit.ProduitBdd.Diametre;
                worksheet.Cells["B20"].Value = produit.ProduitBdd.NombreBrin;
                worksheet.Cells["B21"].Value = produit.ProduitBdd.LongueurUtile + " m";
                worksheet.Cells["B22"].Value = produit.ProduitBdd.Accessoires;
                worksheet.Cells["B23"].Value = produit.ProduitBdd.CmuEnsembleBrins + " Kg";
                worksheet.Cells["B25"].Value = produit.ProduitBdd.CoefSecurite;
                worksheet.Cells["B26"].Value = produit.ProduitBdd.ReperageCe;
                worksheet.Cells["B27"].Value = produit.ProduitBdd.DateLimiteControle;
                worksheet.Cells["E28"].Value = produit.ProduitBdd.NoticeUtilisation;

                if (produit.LibelleCmuCertificat == "TMU")
                {
                    //Remplace "Capacité" par "TMU"
                    worksheet.Cells["A23"].Value = "TMU sur l'ensemble des brins";
                    worksheet.Cells["A24"].Value = "T.M.U : Tension maximale d'utilisation";

                }
                else if (produit.LibelleCmuCertificat == "Capacité")
                {
                    //Remplace "TMU" par "Capacité"
                    worksheet.Cells["A23"].Value = "Capacité : ";
                    worksheet.Cells["A24"].Value = "";
                }
                break;
            // CTPINCE writes the notice in column B (B30), whereas most other layouts use column
            // E.
            case "CTPINCE":
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B19"].Value = produit.ProduitBdd.Diametre;
                worksheet.Cells["B20"].Value = produit.ProduitBdd.NombreBrin;
                worksheet.Cells["B21"].Value = produit.ProduitBdd.LongueurUtile + " m";
                worksheet.Cells["B22"].Value = produit.ProduitBdd.Accessoires;
                worksheet.Cells["B23"].Value = produit.ProduitBdd.CmuEnsembleBrins + " Kg";
                worksheet.Cells["B25"].Value = produit.ProduitBdd.CoefSecurite;
                worksheet.Cells["B26"].Value = produit.ProduitBdd.Observations;
                worksheet.Cells["B27"].Value = produit.ProduitBdd.ReperageCt;
                worksheet.Cells["B28"].Value = produit.ProduitBdd.AncienReperage;
                worksheet.Cells["B29"].Value = produit.ProduitBdd.DateLimiteControle;
                worksheet.Cells["B30"].Value = produit.ProduitBdd.NoticeUtilisation;

                if (produit.LibelleCmuCertificat == "TMU")
                {
                    //Remplace "Capacité" par "TMU"
                    worksheet.Cells["A23"].Value = "TMU sur l'ensemble des brins";
                    worksheet.Cells["A24"].Value = "T.M.U : Tension maximale d'utilisation";

                }
                else if (produit.LibelleCmuCertificat == "Capacité")
                {
                    //Remplace "TMU" par "Capacité"
                    worksheet.Cells["A23"].Value = "Capacité : ";
                    worksheet.Cells["A24"].Value = "";
                }
                break;
            // General templates receive only the designation at the top; the identification cells
            // start at row 34, and the rows between keep the template's content.
            case "CEGENERAL":
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B34"].Value = produit.ProduitBdd.ReperageCe;
                worksheet.Cells["B35"].Value = produit.ProduitBdd.DateLimiteControle;
                worksheet.Cells["E36"].Value = produit.ProduitBdd.NoticeUtilisation;
                break;
            case "CTGENERAL":
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B31"].Value = produit.ProduitBdd.Observations;
                worksheet.Cells["B34"].Value = produit.ProduitBdd.ReperageCt;
                worksheet.Cells["B35"].Value = produit.ProduitBdd.AncienReperage;
                worksheet.Cells["B36"].Value = produit.ProduitBdd.DateLimiteControle;
                worksheet.Cells["E37"].Value = produit.ProduitBdd.NoticeUtilisation;
                break;
            // CTCEKMAN: the CMU value is in B21, so its labels are A21/A22.
            case "CTCEKMAN":
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B20"].Value = produit.ProduitBdd.Accessoires;
                worksheet.Cells["B21"].Value = produit.ProduitBdd.CmuEnsembleBrins+" Kg";
                worksheet.Cells["B25"].Value = produit.ProduitBdd.CoefSecurite;
                worksheet.Cells["B27"].Value = produit.ProduitBdd.Observations;
                worksheet.Cells["B30"].Value = produit.ProduitBdd.ReperageCt;
                worksheet.Cells["B31"].Value = produit.ProduitBdd.AncienReperage;
                worksheet.Cells["B32"].Value = produit.ProduitBdd.DateLimiteControle;
                worksheet.Cells["B33"].Value = produit.ProduitBdd.NoticeUtilisation;
                if (produit.LibelleCmuCertificat == "TMU")
                {
                    //Remplace "Capacité" par "TMU"
                    worksheet.Cells["A21"].Value = "TMU sur l'ensemble des brins";
                    worksheet.Cells["A22"].Value = "T.M.U : Tension maximale d'utilisation";
                }
                else if (produit.LibelleCmuCertificat == "Capacité")
                {
                    //Remplace "TMU" par "Capacité"
                    worksheet.Cells["A21"].Value = "Capacité : ";
                    worksheet.Cells["A22"].Value = "";
                }
                break;
            // CECEKMAN: the CMU value is in B22 and the labels are A22/A23, one row lower than in
            // CTCEKMAN.
            case "CECEKMAN":
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B21"].Value = produit.ProduitBdd.Accessoires;
                worksheet.Cells["B22"].Value = produit.ProduitBdd.CmuEnsembleBrins+" Kg";
                worksheet.Cells["B26"].Value = produit.ProduitBdd.CoefSecurite;
                worksheet.Cells["B31"].Value = produit.ProduitBdd.ReperageCe;
                worksheet.Cells["B33"].Value = produit.ProduitBdd.DateLimiteControle;
                worksheet.Cells["B34"].Value = produit.ProduitBdd.NoticeUtilisation;
                if (produit.LibelleCmuCertificat == "TMU")
                {
                    //Remplace "Capacité" par "TMU"
                    worksheet.Cells["A22"].Value = "TMU sur l'ensemble des brins";
                    worksheet.Cells["A23"].Value = "T.M.U : Tension maximale d'utilisation";
                }
                else if (produit.LibelleCmuCertificat == "Capacité")
                {
                    //Remplace "TMU" par "Capacité"
                    worksheet.Cells["A22"].Value = "Capacité : ";
                    worksheet.Cells["A23"].Value = "";
                }
                break;
        }
    }
    /// <summary>
    /// Shows any workbook as HTML without writing product data. It uses the same temp file as the
    /// other previews and awaits EnsureCoreWebView2Async on every call, without first checking
    /// CoreWebView2.
    /// </summary>
    public async Task DisplayExcelWithHtml(string filePath)
    {
        try
        {
            // A null or missing filePath makes Load throw, and the catch below shows the message.
            ExcelFile workbook = ExcelFile.Load(filePath);

            // Save the workbook to a temporary HTML file
            string tempHtmlPath = Path.Combine(Path.GetTempPath(), "excelUpdated.html");
            workbook.Save(tempHtmlPath, SaveOptions.HtmlDefault);

            // Initialize WebView2 and navigate to the temporary HTML file
            await excelWebView.EnsureCoreWebView2Async(null);
            if (excelWebView.CoreWebView2 != null)
            {
                excelWebView.CoreWebView2.Navigate(tempHtmlPath);
            }
            else
            {
                MessageBox.Show("WebView2 n'a pas pu être initialisé correctement.");
            }


        }
        catch (Exception ex)
        {
            MessageBox.Show("Erreur lors de l'affichage du fichier Excel : " + ex.Message);
        }
    }
    /// <summary>
    /// Copies the first worksheet into the DataGrid: row 0 becomes the column names and each later
    /// row becomes a DataRow. Columns added by name default to string, so every value is stored as
    /// text.
    /// </summary>
    public void LoadExcelFile(string filePath)
    {
        try
        {
            ExcelFile xls = ExcelFile.Load(filePath);
            ExcelWorksheet worksheet = xls.Worksheets[0];

            // Create a DataTable to hold the data
            DataTable dataTable = new DataTable();

            // Assuming the first row contains headers
            foreach (ExcelCell cell in worksheet.Rows[0].AllocatedCells)
            {
                // A null or empty header gives an empty name, which DataTable replaces with a
                // default "ColumnN" name. Two equal non-empty headers throw a
                // DuplicateNameException, which ends in the catch with the grid left unchanged.
                dataTable.Columns.Add(cell.Value?.ToString() ?? string.Empty);
            }

            // Load the data rows
            for (int row = 1; row < worksheet.Rows.Count; row++)
            {
                // Every row up to Rows.Count is copied, so empty rows in the middle become blank
                // grid rows.
                ExcelRow excelRow = worksheet.Rows[row];
                DataRow dataRow = dataTable.NewRow();

                // Stops at the smaller of the row's allocated cells and the header count. Example:
                // with 3 headers and 5 allocated cells, only the first 3 are copied; with 2 cells,
                // the third column stays DBNull.
                for (int col = 0; col < excelRow.AllocatedCells.Count && col < dataTable.Columns.Count; col++)
                {
                    // Values go through ToString, so numbers and dates appear as text in the
                    // current culture, and an empty cell becomes "".
                    dataRow[col] = excelRow.Cells[col].Value?.ToString() ?? string.Empty;
                }

                dataTable.Rows.Add(dataRow);
            }

            // Set the DataGrid's ItemsSource to the DataTable's default view
            excelDataGrid.ItemsSource = dataTable.DefaultView;
        }
        catch (Exception ex)
        {
            MessageBox.Show("Erreur lors du chargement du fichier Excel : " + ex.Message);
        }
    }
    /// <summary>
    /// Cable-only preview with its own cell map. It differs from the CECABLE case in
    /// BindCertifWithTypeCert: ChargeRuptureMinimale has no " Kg", CoefSecurite goes to B29 and the
    /// notice to B37 instead of B27 and E28. It reads embedUrl, so GuessCodeCert must already have
    /// chosen a cable template.
    /// </summary>
    public async Task BindProduitSelectionneToExcelCECABLE(CSVProduits produit)
    {
        try
        {
            // Load the Excel file
            ExcelFile workbook = ExcelFile.Load(embedUrl);
            ExcelWorksheet worksheet = workbook.Worksheets[0];

            // Bind the selected produit to the Excel sheet (example: update some cells)
            if (produit != null)
            {
                worksheet.Cells["C3"].Value = produit.NomClient;
                worksheet.Cells["B6"].Value = produit.DateCreation;
                worksheet.Cells["B16"].Value = produit.NumBL;
                worksheet.Cells["B17"].Value = produit.NomProprietaire;
                worksheet.Cells["B18"].Value = produit.ProduitBdd.Designation;
                worksheet.Cells["B19"].Value = produit.ProduitBdd.Diametre;
                worksheet.Cells["B20"].Value = produit.ProduitBdd.Composition;
                worksheet.Cells["B21"].Value = produit.ProduitBdd.TypeCable;
                worksheet.Cells["B22"].Value = produit.ProduitBdd.CableCroise;
                worksheet.Cells["B23"].Value = produit.ProduitBdd.NuanceFils;
                worksheet.Cells["B24"].Value = produit.ProduitBdd.NombreLongueurs;
                worksheet.Cells["B25"].Value = produit.ProduitBdd.LongueurUtile+" m";
                worksheet.Cells["B26"].Value = produit.ProduitBdd.ChargeRuptureMinimale;
                worksheet.Cells["B29"].Value = produit.ProduitBdd.CoefSecurite;
                worksheet.Cells["B37"].Value = produit.ProduitBdd.NoticeUtilisation;
            }

            // Save the updated workbook to a temporary file
            string tempHtmlPath = Path.Combine(Path.GetTempPath(), "excelUpdated.html");
            // Overwrites the same temp HTML file as the other previews.
            workbook.Save(tempHtmlPath, SaveOptions.HtmlDefault);

            // Display the updated file in WebView2
            if (excelWebView.CoreWebView2 == null)
            {
                await excelWebView.EnsureCoreWebView2Async(null);
            }

            if (excelWebView.CoreWebView2 != null)
            {
                excelWebView.CoreWebView2.Navigate(tempHtmlPath);
            }
            else
            {
                MessageBox.Show("WebView2 n'a pas pu être initialisé correctement.");
            }
        }
        catch (Exception ex)
        {
            // Exceptions from loading, filling, exporting and navigation all end here.
            MessageBox.Show("Erreur lors du binding des données : " + ex.Message);
        }
    }

    /// <summary>
    /// Produces the product's certificate files: it loads the standard or neutral template, fills
    /// it, and saves NomFichier.xlsx and then NomFichier.pdf into PathPdf. Nothing is awaited, so
    /// despite the Task return it runs synchronously on the caller's thread.
    /// </summary>
    public async Task FillAndSaveExcelFile(CSVProduits produit, bool IsNeutre = false)
    {
        // Guard for the code and the produit dereferences below; invalid input returns after a
        // message, without an exception.
        if (produit == null || string.IsNullOrEmpty(produit.CodeCertificat))
        {
            MessageBox.Show("Produit ou code certificat invalide.");
            return;
        }

        try
        {
            // Déterminer le chemin du fichier Excel en fonction du code certificat
            // GuessCodeCert also overwrites the embedUrl field, so saving a record changes which
            // template the preview code would load next.
            string modelePathExcel = GuessCodeCert(produit.CodeCertificat);

            // Neutral naming example: code "CTEP" gives "CTEP_N.xlsx" in the neutral folder. This
            // replaces GuessCodeCert's result, so with IsNeutre any non-empty code gets a path,
            // and a missing file is reported by the catch rather than by the message below.
            if (IsNeutre)
            {
                string modelFileExcelNeutre= $"{produit.CodeCertificat}_N.xlsx";
                modelePathExcel = Path.Combine(Directory.Exists(alternativeRepositoryDirectoryNeutre) ? alternativeRepositoryDirectoryNeutre : Path.Combine(repoDirectory, "CSV", "Modeles", "Neutre"),modelFileExcelNeutre);
            }


            // Empty only when IsNeutre is false and GuessCodeCert did not recognize the code.
            if (string.IsNullOrEmpty(modelePathExcel))
            {
                MessageBox.Show("Aucun modèle trouvé pour ce code certificat.");
                return;
            }

            // Créer un nouveau fichier Excel pour sauvegarder les données
            ExcelFile workbook = ExcelFile.Load(modelePathExcel);
            // Only the first worksheet is filled, as in the preview.
            ExcelWorksheet worksheet = workbook.Worksheets[0];

            // Remplir les cellules avec les données du produit
            if (produit != null)
            {
                // The same four header cells as the preview, followed by the same type-specific
                // rows, so the saved file matches what was displayed.
                worksheet.Cells["C3"].Value = produit.NomClient;
                worksheet.Cells["B6"].Value = produit.DateCreation;
                worksheet.Cells["B16"].Value = produit.NumBL;
                worksheet.Cells["B17"].Value = produit.NomProprietaire;
                BindCertifWithTypeCert(worksheet, produit);
            }

            // Définir le chemin de sauvegarde pour le fichier Excel et PDF
            string pathPDF = produit.PathPdf;
            // Directory.Exists returns false for a null path, and CreateDirectory then throws,
            // which ends in the catch. CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(pathPDF))
            {
                Directory.CreateDirectory(pathPDF);
            }

            string excelFileName = $"{produit.NomFichier}.xlsx";
            string excelFile = Path.Combine(pathPDF, excelFileName);
            // The .xlsx is saved before the print options below are set, so it keeps the
            // template's page setup and only the PDF gets the fit-to-page and zero margins.
            workbook.Save(excelFile);

            // The PDF shares the base name, so NomFichier "X" yields X.xlsx and X.pdf side by side
            // in PathPdf.
            string pdfFileName = Path.Combine(pathPDF, $"{produit.NomFichier}.pdf");

            // Options de configuration pour le PDF
            PdfSaveOptions options = new PdfSaveOptions
            {
                SelectionType = SelectionType.EntireFile
            };

            // Scales the first worksheet to exactly one page wide and one page tall and removes
            // all margins. Other sheets in the workbook keep their own print settings.
            worksheet.PrintOptions.FitToPage = true;
            worksheet.PrintOptions.FitWorksheetHeightToPages = 1;
            worksheet.PrintOptions.FitWorksheetWidthToPages = 1;
            worksheet.PrintOptions.TopMargin = 0;
            worksheet.PrintOptions.BottomMargin = 0;
            worksheet.PrintOptions.LeftMargin = 0;
            worksheet.PrintOptions.RightMargin = 0;

            // SelectionType.EntireFile exports the whole workbook to the PDF, not only the active
            // sheet.
            workbook.Save(pdfFileName, options);
        }
        catch (Exception ex)
        {
            // Errors from the template load, the folder creation and both saves end here. A
            // failure during the PDF save can leave the .xlsx already written.
            MessageBox.Show("Erreur lors du remplissage et de la sauvegarde du fichier Excel : " + ex.Message);
        }
    }
}
