/*
 * Loads a semicolon-separated delivery file into a grid, turns its rows into products to certify,
 * lets the user browse, select and duplicate them, and then creates certificates through the
 * ExcelEditor control and inserts one database row per product. LoadCsvData fills ListCsv, which
 * holds the raw grid rows. AnalyserCsv_Click then walks those rows, queries the article list file
 * and SQL Server, and builds ProduitsPourNavigation. SetGuidForMatchingProducts links each raw row
 * to its analysed copy through a shared UniqueId. Two file watchers re-run the analysis when the
 * article files change, so loading a file has to come before analysis, and analysis has to come
 * before navigation or certificate creation.
 */
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPFControleSytabex.Model;
using System.Data.SqlClient;
#pragma warning disable CS8618
#pragma warning disable CS8622
#pragma warning disable CS8602

namespace WPFControleSytabex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Watches the article list file for writes. It stays null when that file did not exist at
        /// startup, and then no automatic reload ever happens for it.
        /// </summary>
        private FileSystemWatcher watcher;
        /// <summary>
        /// One-shot debounce timer for the article list. It is created with both due time and
        /// period infinite, so it stays idle until a Changed event arms it. Each event pushes it
        /// back to 500 ms, so a burst of writes from one save gives a single reload. Its callback
        /// runs on a thread-pool thread, which is why it marshals to the UI thread.
        /// </summary>
        private Timer reloadTimer;

        /// <summary>
        /// Same watcher pattern as watcher, but for article.csv. It stays null when that file was
        /// missing at startup.
        /// </summary>
        private FileSystemWatcher articleWatcher;
        /// <summary>
        /// Debounce timer for article.csv. It is re-armed to 500 ms by every Changed event and
        /// fires once after the writes stop.
        /// </summary>
        private Timer articleReloadTimer;
        /// <summary>
        /// Root folder under which CreatePath builds every certificate folder. It starts as an
        /// empty string, and AnalyserCsv_Click fills it after asking the user. Until then,
        /// CreatePath produces paths relative to the working directory.
        /// </summary>
        public string CheminCertificatMainWindow
        {
            get { return (string)GetValue(CheminCertificatMainWindowProperty); }
            set { SetValue(CheminCertificatMainWindowProperty, value); }
        }
        public static readonly DependencyProperty CheminCertificatMainWindowProperty =
            DependencyProperty.Register("CheminCertificatMainWindow", typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Static change callback registered in the metadata of ProduitSelectionneProperty. It only
        /// forwards to the instance hook when the sender is a MainWindow.
        /// </summary>
        private static void OnProduitSelectionneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MainWindow mainWindow)
            {
                mainWindow.OnProduitSelectionneChanged(e);
            }
        }

        /// <summary>
        /// Empty hook called on every change of ProduitSelectionne. A derived class can override it
        /// to react to the change.
        /// </summary>
        protected virtual void OnProduitSelectionneChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Dependency property holding one CSVProduits. Every change goes through
        /// OnProduitSelectionneChanged. The product actually edited in this class is the one held
        /// by ExcelEditor.ProduitSelectionne.
        /// </summary>
        public CSVProduits ProduitSelectionne
        {
            get { return (CSVProduits)GetValue(ProduitSelectionneProperty); }
            set { SetValue(ProduitSelectionneProperty, value); }
        }
        public static readonly DependencyProperty ProduitSelectionneProperty =
            DependencyProperty.Register("ProduitSelectionne", typeof(CSVProduits), typeof(MainWindow), new PropertyMetadata(null, OnProduitSelectionneChanged));
        /// <summary>
        /// All parsed rows in file order, including the BAC, NOM and CT marker rows and the
        /// continuation lines with no article code. This is the list the grid shows. A row that
        /// matches an analysed product shares that product's UniqueId.
        /// </summary>
        public List<CSVProduits> ListCsv { get; set; } = new List<CSVProduits>();

        /// <summary>
        /// Products built by the last analysis, in grid order, plus any duplicates inserted later.
        /// It is null until the first analysis, and navigation, duplication and creation all read
        /// it.
        /// </summary>
        public ObservableCollection<CSVProduits> ProduitsPourNavigation { get; set; }

        /// <summary>
        /// Number of products ticked at the start of the last creation run.
        /// </summary>
        public int NbrProduitsSelectionnés { get; set; }
        /// <summary>
        /// Incremented once for each successful database insert during certificate creation. It is
        /// shown in the success message.
        /// </summary>
        public int NbrProduitsSelectionnésAddBdd { get; set; }
        /// <summary>
        /// Incremented once for each certificate saved by ExcelEditor during creation. It is shown
        /// in the success message.
        /// </summary>
        public int NbrProduitsSelectionnésCreate { get; set; }
        /// <summary>
        /// The SYTABEX_API_DB environment variable, when set, replaces this connection string.
        /// </summary>
        private string connectionString = Environment.GetEnvironmentVariable("SYTABEX_API_DB") ?? "Server=203.0.113.10;Database=sytabex_api;User Id=SA;Password=<password>;";

        /// <summary>
        /// Maps an article code (column 0 of the article list) to a certificate code (column 9).
        /// ReloadListeDesArticles replaces the whole map at once. GuessCodeCert reads the file
        /// directly and does not consult this map.
        /// </summary>
        private Dictionary<string, string> CodeCertificatMapping = new Dictionary<string, string>();
        /// <summary>
        /// The watchers are started only after InitializeComponent and DataContext are set, because
        /// their reload path touches the grid and the editor. Any startup exception is written to a
        /// log file and shown, and the window still opens.
        /// </summary>
        public MainWindow()
        {
            try
            {
                InitializeComponent();
                DataContext = this;
                StartWatchingListeDesArticles();
                StartWatchingArticleCsv();
                
            }
            catch (Exception ex)
            {
                // WriteAllText replaces the log each time, so the file holds only the most recent
                // startup error.
                string filePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "app_error_log.txt");
                File.WriteAllText(filePath, ex.ToString());
                MessageBox.Show("Erreur lors du lancement de l'application : " + ex.Message);
            }
        }
        /// <summary>
        /// Sets up automatic re-analysis when article.csv is written. The network folder is used
        /// when it exists, and the CSV folder under My Documents otherwise. If the file is absent,
        /// the user is warned and nothing is watched. The check runs only once, here at startup.
        /// </summary>
        private void StartWatchingArticleCsv()
        {
            try
            {
                // Définir le chemin d'accès et le nom du fichier
                string userFolderPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "CSV");
                string fileName = "article.csv";
                // The network folder takes priority whenever it is reachable, even if a local copy
                // also exists.
                string networkFolderPath = @"Z:\CERTIFICATS\CSV";

                // Choisir le chemin d'accès approprié
                string chosenFolderPath = Directory.Exists(networkFolderPath) ? networkFolderPath : userFolderPath;

                // Vérifier si le fichier existe
                if (!File.Exists(System.IO.Path.Combine(chosenFolderPath, fileName)))
                {
                    MessageBox.Show("Le fichier 'article.csv' n'existe pas. La surveillance ne sera pas activée.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Initialiser FileSystemWatcher
                articleWatcher = new FileSystemWatcher(chosenFolderPath, fileName);
                // Only last-write changes raise Changed, so creating, renaming or deleting the
                // file does not trigger a reload.
                articleWatcher.NotifyFilter = NotifyFilters.LastWrite;

                // Initialiser Timer pour éviter le recharge multiple
                articleReloadTimer = new Timer(_ =>
                {
                    // Utilisation de l'invocation du thread de l'interface utilisateur
                    Dispatcher.Invoke(() =>
                    {
                        // Runs on the UI thread through Dispatcher.Invoke, because the reload
                        // shows dialogs and rebuilds the grid.
                        ReloadArticleCsv();
                        MessageBox.Show("Article.csv mis à jour automatiquement et ré-analysé !", "Mise à jour", MessageBoxButton.OK, MessageBoxImage.Information);
                    });
                }, null, Timeout.Infinite, Timeout.Infinite);

                // Définir l'événement lorsque le fichier change
                articleWatcher.Changed += (sender, e) =>
                {
                    // Délai pour éviter les rechargements multiples
                    articleReloadTimer.Change(500, Timeout.Infinite);
                };

                // Activer la surveillance
                articleWatcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors du démarrage de la surveillance du fichier article.csv : " + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Opens article.csv with FileShare.ReadWrite and reads nothing, which only proves the file
        /// can be opened. It then re-runs the full analysis. A locked file or a missing file both
        /// end in the IOException branch.
        /// </summary>
        private void ReloadArticleCsv()
        {
            try
            {
                // Définir les chemins d'accès et le nom du fichier
                string userFolderPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "CSV");
                string fileName = "article.csv";
                string networkFolderPath = @"Z:\CERTIFICATS\CSV";

                // Choisir le chemin d'accès approprié
                string chosenFolderPath = Directory.Exists(networkFolderPath) ? networkFolderPath : userFolderPath;

                // Tenter d'ouvrir le fichier pour vérifier qu'il est lisible
                using (var stream = new FileStream(System.IO.Path.Combine(chosenFolderPath, fileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream, Encoding.GetEncoding("ISO-8859-1")))
                {
                }

                // Recharger le contenu du fichier
                Dispatcher.Invoke(() =>
                {
                    // The sender and arguments are passed as null because the analysis handler
                    // does not read them. The analysis asks the user about the output folder again
                    // on every automatic reload.
                    AnalyserCsv_Click(null, null); // Rechargement de Article.csv
                    MessageBox.Show("Article.csv mis à jour et fichier CSV ré-analysé !", "Mise à jour", MessageBoxButton.OK, MessageBoxImage.Information);
                });
            }
            catch (IOException)
            {
                // The IOException catch has to come before the general one. A
                // FileNotFoundException is also an IOException, so a deleted file shows this "in
                // use" message too.
                MessageBox.Show("Impossible de lire 'article.csv' car il est en cours d'utilisation par un autre programme. Fermez Excel et réessayez.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors du rechargement de 'article.csv' : " + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Same watcher and debounce setup as StartWatchingArticleCsv, for the article list file.
        /// The code map is not loaded here, so CodeCertificatMapping stays empty until the first
        /// change to the file.
        /// </summary>
        private void StartWatchingListeDesArticles()
        {
            try
            {
                // Définir le chemin d'accès et le nom du fichier
                string userFolderPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "CSV");
                string fileName = "Liste des articles.csv";
                string networkFolderPath = @"Z:\CERTIFICATS\CSV";

                // Choisir le chemin d'accès approprié
                string chosenFolderPath = Directory.Exists(networkFolderPath) ? networkFolderPath : userFolderPath;

                // Vérifier si le fichier existe
                if (!File.Exists(System.IO.Path.Combine(chosenFolderPath, fileName)))
                {
                    MessageBox.Show("Le fichier 'Liste des articles.csv' n'existe pas. La surveillance ne sera pas activée.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Initialiser FileSystemWatcher
                watcher = new FileSystemWatcher(chosenFolderPath, fileName);
                watcher.NotifyFilter = NotifyFilters.LastWrite;

                // Initialiser Timer pour éviter le recharge multiple
                reloadTimer = new Timer(_ =>
                {
                    // Utilisation de l'invocation du thread de l'interface utilisateur
                    Dispatcher.Invoke(() =>
                    {
                        // The timer callback runs off the UI thread, so the reload is invoked on
                        // the dispatcher.
                        ReloadListeDesArticles();
                        MessageBox.Show("Liste des articles mise à jour automatiquement !", "Mise à jour", MessageBoxButton.OK, MessageBoxImage.Information);
                    });
                }, null, Timeout.Infinite, Timeout.Infinite);

                // Définir l'événement lorsque le fichier change
                watcher.Changed += (sender, e) =>
                {
                    // Délai pour éviter les rechargements multiples
                    reloadTimer.Change(500, Timeout.Infinite);
                };

                // Activer la surveillance
                watcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors du démarrage de la surveillance du fichier : " + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Rebuilds CodeCertificatMapping from the article list and then re-runs the analysis. The
        /// file is decoded as Windows-1252, which needs the code-pages provider registered first.
        /// The file is opened with shared read/write access so that a program still holding it open
        /// does not block the read.
        /// </summary>
        private void ReloadListeDesArticles()
        {
            try
            {
                // Définir les chemins d'accès et le nom du fichier
                string userFolderPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "CSV");
                string fileName = "Liste des articles.csv";
                string networkFolderPath = @"Z:\CERTIFICATS\CSV";

                // Choisir le chemin d'accès approprié
                string chosenFolderPath = Directory.Exists(networkFolderPath) ? networkFolderPath : userFolderPath;

                // Enregistrer le fournisseur CodePagesEncodingProvider
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                // Ouvrir le fichier en lecture partagée
                using (var stream = new FileStream(System.IO.Path.Combine(chosenFolderPath, fileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream, Encoding.GetEncoding("Windows-1252")))
                {
                    // Charger les données depuis la liste des articles
                    var newCodeCertificatMapping = new Dictionary<string, string>();

                    // The header line is not skipped, so it enters the map like any other line
                    // that has at least ten fields.
                    while (!reader.EndOfStream)
                    {
                        var line = reader.ReadLine();
                        // This is a plain split on ';'. A quoted field that contains a semicolon
                        // shifts every later column.
                        var values = line.Split(';');

                        // Lines with fewer than ten fields are skipped. Column 0 is the article
                        // code and column 9 is the certificate code.
                        if (values.Length >= 10)
                        {
                            // Keys are trimmed, and a later line with the same code overwrites an
                            // earlier one. For example, the lines "A1;…;CEX" and then "A1;…;CEY"
                            // leave A1 mapped to CEY.
                            newCodeCertificatMapping[values[0].Trim()] = values[9].Trim();
                        }
                    }

                    // The new map is swapped in only after the whole file has been read, so a read
                    // error leaves the previous map in place.
                    CodeCertificatMapping = newCodeCertificatMapping;
                }

                // Recharger le contenu du fichier CSV
                Dispatcher.Invoke(() =>
                {
                    AnalyserCsv_Click(null, null); // Mettre à jour les données dans la Liste des articles.csv
                    MessageBox.Show("Liste des articles mise à jour et fichier CSV ré-analysé !", "Mise à jour", MessageBoxButton.OK, MessageBoxImage.Information);
                });
            }
            catch (IOException)
            {
                // A missing file also lands here, because FileNotFoundException derives from
                // IOException.
                MessageBox.Show("Impossible de lire le fichier car il est en cours d'utilisation par un autre programme. Fermez Excel et réessayez.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors du rechargement de la liste des articles : " + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Keeps the grid in step when the editor changes its product, for example after the user
        /// navigates inside the editor.
        /// </summary>
        private void ExcelEditor_ProduitSelectionneChanged(object sender, EventArgs e)
        {
            UpdateDataGridSelection(ExcelEditor.ProduitSelectionne);
        }

        /// <summary>
        /// The editor holds the analysed instance, while the grid holds a separate raw row. The
        /// match is therefore made by UniqueId and not by reference. Nothing happens when the
        /// product is null or has no matching row.
        /// </summary>
        private void UpdateDataGridSelection(CSVProduits produit)
        {
            if (produit != null)
            {
                // Trouvez l'instance correspondante dans CsvDataGrid.ItemsSource en utilisant UniqueId
                var csvProduit = ListCsv.FirstOrDefault(p => p.UniqueId == produit.UniqueId);
                if (csvProduit != null)
                {
                    CsvDataGrid.SelectedItem = csvProduit;
                    // Scrolling is queued at Background priority so that it runs after the grid
                    // has rebuilt its rows, which many callers have just triggered by resetting
                    // ItemsSource.
                    CsvDataGrid.Dispatcher.InvokeAsync(() => CsvDataGrid.ScrollIntoView(csvProduit), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// Shows the chosen path and loads the file straight away. Cancelling the dialog leaves the
        /// current data untouched.
        /// </summary>
        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "CSV Files (*.csv)|*.csv"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                PathTextBox.Text = openFileDialog.FileName;
                // Loading only fills the grid. Products exist only after the analysis runs.
                LoadCsvData(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// Fonction qui retourne l'ID de l'utilisateur à partir du nom d'utilisateur donné.
        /// </summary>
        /// <param name="username">Le nom d'utilisateur à rechercher.</param>
        /// <param name="_connection">La connexion SQL à utiliser pour l'exécution de la requête.</param>
        /// <returns>L'ID de l'utilisateur s'il est trouvé dans la base de données d'utilisateurs, sinon -1 si l'utilisateur choisit d'ouvrir la gestion des clients, 0 sinon.</returns>
        public int GetUserIdByUsername(string username, SqlConnection _connection)
        {
            // Normalises the client name into the stored username. It strips spaces, dots,
            // parentheses, hyphens and apostrophes, and turns é and è into e. For example, "Sté
            // A.B (Nord)" becomes "SteABNord". Other accented letters and upper-case É are left as
            // they are.
            username = username.Replace(" ", "").Replace(".", "").Replace("(", "").Replace(")", "").Replace("é", "e").Replace("è", "e").Replace("-", "").Replace("'", "");
            // ExecuteScalar returns the first column of the first row, so if several users share a
            // username, only one id is used.
            using (SqlCommand command = new SqlCommand("SELECT user_id FROM dbo.users WHERE username = @username", _connection))
            {
                command.Parameters.AddWithValue("@username", username); // Utilisation de paramètres pour éviter les injections SQL
                var result = command.ExecuteScalar(); // Exécuter la requête pour récupérer l'ID
                // No row gives null. A NULL user_id gives DBNull, whose text is empty and fails to
                // parse. Both cases are treated as "not found".
                if (result != null && int.TryParse(result.ToString(), out int userId))
                {
                    return userId; // Retourner l'ID de l'utilisateur si trouvé
                }
                else
                {
                    string message = "⚠️ Le client \"" + username + "\" n'a pas été trouvé dans la base de données.\n\n" +
                                     "Souhaitez-vous aller à la page de gestion des clients ?";
                    string title = "Client introuvable";

                    var resultBox = MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Warning);

                    // Answering Yes opens the client management page in the default browser and
                    // asks the caller to stop. Answering No returns 0, and the analysis continues
                    // with that id.
                    if (resultBox == MessageBoxResult.Yes)
                    {
                        // Ouvrir la page de gestion des clients
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = "https://certificats.example/#/GestionClients",
                            UseShellExecute = true
                        });
                        // AnalyserCsv_Click checks for -1 and stops its whole loop.
                        return -1; // Code spécial pour indiquer à l'appelant qu'il faut arrêter le processus
                    }
                    else
                    {
                        // A user id of 0 is passed on to the product query as is.
                        return 0; // Code pour indiquer un ID invalide
                    }
                }
            }
        }
        /// <summary>
        /// Fonction qui retourne l'ID de l'utilisateur à partir du nom d'utilisateur donné.
        /// </summary>
        /// <param name="username">Le nom d'utilisateur à rechercher.</param>
        /// <param name="_connection">La connexion SQL à utiliser pour l'exécution de la requête.</param>
        /// <returns>L'ID de l'utilisateur s'il est trouvé dans la base de données d'utilisateurs, sinon 0 si l'utilisateur n'est pas trouvé.</returns>
        public int GetUserIdByUsernamewithoutDialog(string username, SqlConnection _connection)
        {
            // Uses the same username normalisation and query as GetUserIdByUsername, but never
            // shows a dialog. It is meant for the insert paths, which report a missing user
            // themselves.
            username = username.Replace(" ", "").Replace(".", "").Replace("(", "").Replace(")", "").Replace("é", "e").Replace("è", "e").Replace("-", "").Replace("'", "");
            using (SqlCommand command = new SqlCommand("SELECT user_id FROM dbo.users WHERE username = @username", _connection))
            {
                command.Parameters.AddWithValue("@username", username); // Utilisation de paramètres pour éviter les injections SQL
                var result = command.ExecuteScalar(); // Exécuter la requête pour récupérer l'ID
                if (result != null && int.TryParse(result.ToString(), out int userId))
                {
                    return userId; // Retourner l'ID de l'utilisateur si trouvé
                }
                else
                {
                  
                    return 0; // Code pour indiquer un ID invalide
                    
                }
            }
        }
        /// <summary>
        /// Clears the selection in the grid and the editor, and clears the IsSelected flag in both
        /// collections, because the raw rows and the analysed products are separate objects.
        /// Resetting ItemsSource makes the grid rebuild its rows so that they show the cleared
        /// flags.
        /// </summary>
        public void DeselectionnerTousLesProduits()
        {
            // Désélectionner dans le DataGrid
            CsvDataGrid.SelectedItem = null;

            // Désélectionner dans l'Excel Editor
            if (ExcelEditor != null)
            {
                ExcelEditor.ProduitSelectionne = null;
            }

            // Désélectionner tous les produits dans ListCsv
            if (ListCsv != null)
            {
                foreach (var produit in ListCsv)
                {
                    produit.IsSelected = false;
                }
            }


            // Désélectionner tous les produits dans ProduitsPourNavigation
            if (ProduitsPourNavigation != null)
            {
                foreach (var produit in ProduitsPourNavigation)
                {
                    produit.IsSelected = false;
                }
            }

            // Actualiser les données du DataGrid pour refléter les changements de sélection
            CsvDataGrid.ItemsSource = null;
            // Rebinds the grid to ListCsv itself. After an analysis the grid had been bound to a
            // copy of it.
            CsvDataGrid.ItemsSource = ListCsv;
        }

        /// <summary>
        /// Runs the analysis. It clears all selections, settles the certificate root folder, and
        /// walks the grid rows in order to build ProduitsPourNavigation. It then rebuilds ListCsv
        /// from the grid, links rows to products by UniqueId, and selects the first product. It is
        /// also called with null arguments by both file-reload paths.
        /// </summary>
        private void AnalyserCsv_Click(object sender, RoutedEventArgs e)
        {
            DeselectionnerTousLesProduits();

            // Vérification et gestion du chemin du certificat
            if (CheminCertificatMainWindow == "")
            {
                // When no root folder has been chosen yet, the network certificates folder is
                // proposed first.
                CheminCertificatMainWindow = "Z:\\CERTIFICATS\\LES-CERTIFICATS";
                var message = "Êtes-vous sûr de vouloir enregistrer vos certificats? \r\nVotre chemin => " + CheminCertificatMainWindow + " . Si non, alors cela va s'enregistrer sur votre bureau.";
                var title = "Confirmation";
                var result = MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                // On No, three fixed per-user Documents locations are tried in turn. The first
                // whose CSV folder exists gives a TESTCertificat output folder, which is created
                // if needed.
                if (result == MessageBoxResult.No)
                {
                    if (Directory.Exists("C:\\Users\\Paul\\Documents\\CSV"))
                    {
                        CheminCertificatMainWindow = "C:\\Users\\Paul\\Documents\\TESTCertificat";
                        if (!File.Exists(CheminCertificatMainWindow))
                        {
                            // create folder
                            Directory.CreateDirectory(CheminCertificatMainWindow);
                        }
                    }
                    else if (Directory.Exists("C:\\Users\\Paul Martin\\Documents\\CSV"))
                    {
                        CheminCertificatMainWindow = "C:\\Users\\Paul Martin\\Documents\\TESTCertificat";
                        if (!File.Exists(CheminCertificatMainWindow))
                        {
                            // create folder
                            Directory.CreateDirectory(CheminCertificatMainWindow);
                        }
                    }
                    else if (Directory.Exists("C:\\Users\\Paul Martin\\OneDrive\\Documents\\CSV"))
                    {
                        CheminCertificatMainWindow = "C:\\Users\\Paul Martin\\OneDrive\\Documents\\TESTCertificat";
                        if (!File.Exists(CheminCertificatMainWindow))
                        {
                            // create folder
                            Directory.CreateDirectory(CheminCertificatMainWindow);
                        }
                    }
                    // Still holding the network default here means that no per-user folder
                    // matched, so the Desktop is used. For example: the path starts empty, the
                    // user answers No, and no CSV folder is found, so the certificates go to the
                    // Desktop.
                    if (CheminCertificatMainWindow == "Z:\\CERTIFICATS\\LES-CERTIFICATS")
                    {
                        CheminCertificatMainWindow = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    }
                }
            }
            else
            {
                // When a root folder was already set, the user confirms it again. On No, the same
                // per-user folders are tried. The Desktop fallback applies only if the current
                // value equals the network default, so any other earlier choice is kept.
                var message = "Êtes-vous sûr de vouloir enregistrer vos certificats? \r\nVotre chemin => " + CheminCertificatMainWindow + " . Si non, alors cela va s'enregistrer sur votre bureau.";
                var title = "Confirmation";
                var result = MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No)
                {
                    if (Directory.Exists("C:\\Users\\Paul\\Documents\\CSV"))
                    {
                        CheminCertificatMainWindow = "C:\\Users\\Paul\\Documents\\TESTCertificat";
                        if (!File.Exists(CheminCertificatMainWindow))
                        {
                            // create folder
                            Directory.CreateDirectory(CheminCertificatMainWindow);
                        }
                    }
                    else if (Directory.Exists("C:\\Users\\Paul Martin\\Documents\\CSV"))
                    {
                        CheminCertificatMainWindow = "C:\\Users\\Paul Martin\\Documents\\TESTCertificat";
                        if (!File.Exists(CheminCertificatMainWindow))
                        {
                            // create folder
                            Directory.CreateDirectory(CheminCertificatMainWindow);
                        }
                    }
                    else if (Directory.Exists("C:\\Users\\Paul Martin\\OneDrive\\Documents\\CSV"))
                    {
                        CheminCertificatMainWindow = "C:\\Users\\Paul Martin\\OneDrive\\Documents\\TESTCertificat";
                        if (!File.Exists(CheminCertificatMainWindow))
                        {
                            // create folder
                            Directory.CreateDirectory(CheminCertificatMainWindow);
                        }
                    }
                    if (CheminCertificatMainWindow == "Z:\\CERTIFICATS\\LES-CERTIFICATS")
                    {
                        CheminCertificatMainWindow = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    }
                }
            }

            // A BAC row or a NOM row sets a value that is carried onto every following product
            // until the next row of the same kind. For example, BAC "Bac 3", then NOM "Atelier",
            // then two items gives both items Bac 3 and Atelier.
            string nomBac = string.Empty;
            string nomProprietaire = string.Empty;
            var produitCreerDuTableauList = new List<CSVProduits>();

            // CsvDataGrid.Items follows the grid's current view, so a sorted grid changes the
            // order in which products are built and to which product continuation lines attach.
            foreach (var item in CsvDataGrid.Items)
            {
                if (item is CSVProduits produit)
                {
                    string codeArticle = produit.CodeArticle?.Trim();
                    string libelle = produit.Libelle?.Trim();

                    if (!string.IsNullOrEmpty(codeArticle))
                    {
                        // Marker rows set context only and never become products.
                        if (codeArticle == "BAC")
                        {
                            // Sauvegarder le lieu de stockage pour les produits suivants
                            nomBac = libelle;
                        }
                        else if (codeArticle == "NOM")
                        {
                            // Sauvegarder le nom du propriétaire pour les produits suivants
                            nomProprietaire = libelle;
                        }
                        else if (codeArticle == "CT")
                        {
                            // Rows whose code is exactly "CT" are skipped entirely. They are not
                            // analysed and are not used as continuation lines.
                            continue;
                        }
                        else
                        {
                            // Récupérer les informations supplémentaires depuis la BDD pour chaque produit
                            if (!string.IsNullOrEmpty(produit.NumSerie?.Trim()))
                            {
                                // Rows with an article code but an empty serial number are dropped
                                // without a message. Each analysed row opens its own connection.
                                using (SqlConnection connection = new SqlConnection(connectionString))
                                {
                                    try
                                    {
                                        connection.Open();

                                        // Déterminer le code certificat à partir de la liste des articles
                                        string codeCert = GuessCodeCert(codeArticle);

                                        // This instance only serves to call the query method and
                                        // is not stored.
                                        Produit produitDeLaBaseDeDonnées = new Produit();
                                        // Any code starting with CT, in any case, counts as CT
                                        // here. A row whose code is exactly "CT" never reaches
                                        // this point.
                                        bool isCT = codeArticle.StartsWith("CT", StringComparison.OrdinalIgnoreCase);
                                        // Empty values become null, so the query receives nulls
                                        // rather than empty strings.
                                        string repPrec = string.IsNullOrEmpty(produit.AncienNumero) ? null : produit.AncienNumero.Trim();
                                        string repActuel = string.IsNullOrEmpty(produit.NumSerie) ? null : produit.NumSerie.Trim();

                                        // This can show the "client not found" dialog in the
                                        // middle of the analysis, once per unknown row.
                                        int userID = GetUserIdByUsername(produit.NomClient, connection);
                                        if (userID == -1)
                                        {
                                            MessageBox.Show("Traitement arrêté à la demande de l'utilisateur.");
                                            // break leaves the foreach after finally closes the
                                            // connection. Products already built are kept, and the
                                            // navigation list is still produced from them.
                                            break; // Sortir de la boucle pour arrêter le processus
                                        }
                                        // Looks up existing database products by certificate code,
                                        // user, previous and current marking, and article code.
                                        List<Produit> listProduit = produitDeLaBaseDeDonnées.ObtenirProduitsCTParReperageEtType(codeCert, userID, repPrec, repActuel, connection, codeArticle);
                                        // Only CT articles get a preselected database product,
                                        // which is the first one returned. Other articles start
                                        // with a null ProduitBdd.
                                        Produit choixProduit = (isCT && listProduit != null && listProduit.Count > 0) ? listProduit[0] : null;

                                        // Créer un nouvel objet CSVProduits et l'ajouter à produitCreerDuTableauList
                                        CSVProduits produitCsv = new CSVProduits(
                                            codeArticle,
                                            codeCert,
                                            repActuel,
                                            string.IsNullOrEmpty(produit.Libelle) ? null : produit.Libelle.Trim(), // Libelle
                                            string.IsNullOrEmpty(produit.Quantite) ? null : produit.Quantite.Trim(), // Quantite
                                            string.IsNullOrEmpty(produit.NumBL) ? null : produit.NumBL.Trim(), // NumBL
                                            string.IsNullOrEmpty(produit.NomClient) ? null : produit.NomClient.Trim(), // NomClient
                                            string.IsNullOrEmpty(produit.DateCreation) ? null : produit.DateCreation.Trim(), // DateCreation
                                            nomBac, // NomBac
                                            nomProprietaire, // NomProprietaire
                                            string.Empty, // NomFichier
                                            choixProduit, // ProduitBdd
                                            repPrec, // AncienNumero
                                            isCT ? new ObservableCollection<Produit>(produitDeLaBaseDeDonnées.ObtenirProduitsCTParReperageEtType(codeCert, userID, repPrec, repActuel, connection, codeArticle)) : null, // LesProduitBdds
                                            null // PathPdf
                                        );

                                        // CreatePath throws when the client name or BL number is
                                        // empty. The catch below then stops the whole analysis.
                                        produitCsv.PathPdf = CreatePath(produitCsv);
                                        // The file name uses the serial number here, and
                                        // certificate creation rebuilds it later from the database
                                        // marking.
                                        produitCsv.NomFichier = CréerNomFichier(produitCsv.NomClient, produitCsv.NumBL, produitCsv.DateCreation, produitCsv.NumSerie, produitCsv.CodeArticle);

                                        produitCreerDuTableauList.Add(produitCsv);
                                        // Moves to the next grid row. The finally block still
                                        // closes the connection first.
                                        continue;
                                    }
                                    catch (Exception ex)
                                    {
                                        // Gérer l'exception (par exemple, afficher un message d'erreur)
                                        Console.WriteLine($"Erreur lors de la connexion ou de la récupération des données : {ex.Message}");
                                        // Any error, including a locked article list rethrown by
                                        // GuessCodeCert, ends the loop but keeps the products
                                        // built so far.
                                        MessageBox.Show($"Analyse interrompue : {ex.Message}", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                                        break;
                                    }
                                    finally
                                    {
                                        // Closing before the using block disposes the connection
                                        // is harmless, because disposing a closed connection does
                                        // nothing more.
                                        if (connection.State == System.Data.ConnectionState.Open)
                                        {
                                            connection.Close();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Si codeArticle est null, concaténer libelle avec le dernier produitCreerDuTableau
                        if (!string.IsNullOrEmpty(libelle) && produitCreerDuTableauList.Any())
                        {
                            // A row with no article code but with text extends the label of the
                            // last product built. For example, "Sling 2t" followed by a blank-code
                            // row "4 m" gives "Sling 2t 4 m". Such a row before any product is
                            // ignored.
                            var lastProduit = produitCreerDuTableauList.Last();
                            lastProduit.Libelle = (lastProduit.Libelle ?? string.Empty) + " " + libelle;
                        }
                    }
                }
            }

            // Mettre à jour ListCsv
            ListCsv = CsvDataGrid.Items.OfType<CSVProduits>().ToList();

            // Associer le même Guid pour les produits correspondant dans les deux collections
            SetGuidForMatchingProducts(ListCsv, produitCreerDuTableauList);

            // The navigation list holds the analysed copies, not the grid rows. Edits in the
            // editor therefore do not reach ListCsv directly.
            ProduitsPourNavigation = new ObservableCollection<CSVProduits>(produitCreerDuTableauList);
            // The grid gets a new observable copy of ListCsv. Other methods later rebind it to
            // ListCsv itself.
            CsvDataGrid.ItemsSource = new ObservableCollection<CSVProduits>(ListCsv);

            // With no analysed products, the editor and the grid keep the cleared selection from
            // the start of the analysis.
            if (ProduitsPourNavigation.Any())
            {
                // Setting the editor first lets UpdateDataGridSelection find the matching raw row
                // by UniqueId. Assigning SelectedItem afterwards passes the analysed instance,
                // which is not a grid row.
                ExcelEditor.ProduitSelectionne = ProduitsPourNavigation[0];
                UpdateDataGridSelection(ProduitsPourNavigation[0]);
                CsvDataGrid.ScrollIntoView(ProduitsPourNavigation[0]);
                CsvDataGrid.SelectedItem = ProduitsPourNavigation[0]; // Sélectionner le premier élément par défaut
            }
        }


        /// <summary>
        /// Builds the certificate folder as root\year\client\BL number\owner. The year comes from
        /// DateCreation parsed with the current culture, or from the current year when parsing
        /// fails. For example, client "Sté A.B", BL "42" and owner "Atelier" give
        /// root\&lt;year&gt;\StAB\BL 42\Atelier.
        /// </summary>
        private string CreatePath(CSVProduits produit)
        {
            if (produit == null)
            {
                throw new ArgumentNullException(nameof(produit), "Le produit ne peut pas être null.");
            }
            string anneeControle;
            DateTime anneeControleDateTime;

            // Essayer de convertir la date en DateTime
            if (DateTime.TryParse(produit.DateCreation, out anneeControleDateTime))
            {
                // Si la conversion réussit, obtenir l'année
                anneeControle = anneeControleDateTime.Year.ToString();
            }
            else
            {
                // Si la conversion échoue, utiliser l'année courante
                anneeControle = DateTime.Now.Year.ToString();
            }

            // A missing client or BL number makes this throw. Analysis stops on it, and
            // certificate creation reports it for that product only.
            if (string.IsNullOrEmpty(produit.NomClient) || string.IsNullOrEmpty(produit.NumBL))
            {
                throw new ArgumentException("Le NomClient et le NumBL ne peuvent pas être vides.");
            }

            // Here é and è are removed outright, whereas the user lookup replaces them with e. So
            // "Sté" becomes "St" in folder names and "Ste" in the username.
            string nomClientSansEspaces = produit.NomClient.Replace(" ", "").Replace(".", "").Replace("(", "").Replace(")", "").Replace("é", "").Replace("è", "").Replace("-", "").Replace("'", "");
            string path = Path.Combine(anneeControle, nomClientSansEspaces, "BL " + produit.NumBL);
            if (!string.IsNullOrEmpty(produit.NomProprietaire))
            {
                path = Path.Combine(path, produit.NomProprietaire);
            }
            // The owner folder is added only when NomProprietaire is set. An empty root leaves the
            // path relative.
            return Path.Combine(CheminCertificatMainWindow, path);
        }
/// <summary>
/// Duplique le produit en cours de modification dans l'éditeur en créant de nouvelles instances avec les mêmes informations
/// </summary>
/// <param name="count">Le nombre de duplications à effectuer.</param>
/// <param name="produitADupliquer">Non utilisé : le produit dupliqué est celui sélectionné dans l'éditeur.</param>
        public void DupliquerCertificat(int count, CSVProduits produitADupliquer)
        {
            // The product duplicated is the one shown in the editor, and the parameter is never
            // read. Nothing happens without an editor selection apart from the warning.
            CSVProduits produitActuel = ExcelEditor.ProduitSelectionne;
            if (produitActuel != null)
            {
                // Trouver les indices des produits à dupliquer
                int posOriginaleDansListCsv = ListCsv.FindIndex(p => p.UniqueId == produitActuel.UniqueId);
                int posOriginaleDansNavigation = ProduitsPourNavigation.ToList().FindIndex(p => p.UniqueId == produitActuel.UniqueId);

                // Vérifier que les indices sont valides
                if (posOriginaleDansListCsv == -1 || posOriginaleDansNavigation == -1)
                {
                    MessageBox.Show("Produit en cours de modification introuvable dans les listes.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Liste temporaire pour stocker les nouveaux produits dupliqués
                List<CSVProduits> produitsDupliques = new List<CSVProduits>();

                // Créer les produits dupliqués
                for (int i = 0; i < count; i++)
                {
                    // Each copy gets the serial number with _DUP1, _DUP2 … appended, a quantity of
                    // "1", a new Guid and clones of the database products. Its file name and
                    // folder are built from the original's serial number and data, so all copies
                    // share the original's file name.
                    CSVProduits produitDuplique = new CSVProduits(
                        produitActuel.CodeArticle,
                        produitActuel.CodeCertificat,
                        produitActuel.NumSerie + $"_DUP{i + 1}",
                        produitActuel.Libelle,
                        "1",
                        produitActuel.NumBL,
                        produitActuel.NomClient,
                        produitActuel.DateCreation,
                        produitActuel.NomBac,
                        produitActuel.NomProprietaire,
                        CréerNomFichier(produitActuel.NomClient, produitActuel.NumBL, produitActuel.DateCreation, produitActuel.NumSerie, produitActuel.CodeArticle),
                        produitActuel.ProduitBdd?.Clone(),
                        produitActuel.AncienNumero,
                        produitActuel.LesProduitBdds != null ? new ObservableCollection<Produit>(produitActuel.LesProduitBdds.Select(p => p.Clone())) : null,
                        produitActuel.IsSelected,  // Copier l'état IsSelected du produit original
                        CreatePath(produitActuel), Guid.NewGuid());

                    produitsDupliques.Add(produitDuplique);
                }

                // Insérer les produits dupliqués dans les listes après l'original
                ListCsv.InsertRange(posOriginaleDansListCsv + 1, produitsDupliques);
                foreach (var produitDuplique in produitsDupliques)
                {
                    // The insertion index moves forward after each insert, which keeps the order
                    // original, DUP1, DUP2 and so on. The same duplicate instances go into both
                    // lists.
                    ProduitsPourNavigation.Insert(posOriginaleDansNavigation + 1, produitDuplique);
                    posOriginaleDansNavigation++;
                }



                // Mettre à jour la quantité du produit original
                var produitADupliqueDansListCsv = ListCsv.FirstOrDefault(p => p.UniqueId == produitActuel.UniqueId);
                // The original is looked up in ListCsv. After an analysis that is the raw grid
                // row, so the quantity change does not reach the analysed instance held by the
                // editor.
                if (produitADupliqueDansListCsv != null)
                {
                    produitADupliqueDansListCsv.Quantite = "1";
                }


                // Rafraîchir CsvDataGrid
                CsvDataGrid.ItemsSource = null;
                // The grid is rebound to ListCsv so that the inserted copies appear.
                CsvDataGrid.ItemsSource = ListCsv;

                // Sélectionner le produit original dans le DataGrid
                UpdateDataGridSelection(produitActuel);
                // The count is reported as requested, which includes zero when the count is 0.
                MessageBox.Show($"{count} duplications effectuées.", "Duplication réussie", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Aucun produit en cours de modification.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Builds the file name as client_BL number_Le date_CE or CT marking. Slashes in the date
        /// become hyphens, and the client name is stripped like in CreatePath. For example, "Sté
        /// A.B", "42", marking "1234" and a CE article give "StAB_BL 42_Le …_CE 1234". A null date,
        /// client or code throws.
        /// </summary>
        public string CréerNomFichier(string nomClient, string numBL, string dateCrea, string numero, string CodeArticle)
        {
            string mois = dateCrea.Replace('/', '-');
            string concatCe = string.Empty;

            // The prefix test is case-sensitive, so a code such as "ct5" gets "CE".
            if (CodeArticle.StartsWith("CT"))
            {
                concatCe = "CT " + numero;
            }
            else
            {
                concatCe = "CE " + numero;
            }
            string nomClientSansEspaces = nomClient.Replace(" ", "").Replace(".", "").Replace("(", "").Replace(")", "").Replace("é", "").Replace("è", "").Replace("-", "").Replace("'", "");
            return $"{nomClientSansEspaces}_BL {numBL}_Le {mois}_{concatCe}";
        }
        /// <summary>
        /// For each grid row, the first analysed product equal on the trimmed code, serial number,
        /// BL number and date gets a new Guid shared with that row. Two null values count as equal.
        /// If two rows match the same product, the later row takes the Guid, and the earlier row
        /// loses its link to the product.
        /// </summary>
        public void SetGuidForMatchingProducts(List<CSVProduits> lignesCsv, List<CSVProduits> produitsNavigation)
        {
            foreach (var ligneCsv in lignesCsv)
            {
                var produitCorrespondant = produitsNavigation.FirstOrDefault(p =>
                    p.CodeArticle?.Trim() == ligneCsv.CodeArticle?.Trim() &&
                    p.NumSerie?.Trim() == ligneCsv.NumSerie?.Trim() &&
                    p.NumBL?.Trim() == ligneCsv.NumBL?.Trim() &&
                    p.DateCreation?.Trim() == ligneCsv.DateCreation?.Trim());

                if (produitCorrespondant != null)
                {
                    var newGuid = Guid.NewGuid();
                    ligneCsv.UniqueId = newGuid;
                    produitCorrespondant.UniqueId = newGuid;
                }
            }
        }
        /// <summary>
        /// Reads the article list on every call, skipping its first line, and returns column 9 of
        /// the first line whose column 0 equals the code, ignoring case. With no match it returns
        /// CTGENERAL for codes starting with CT and CEGENERAL otherwise. Read errors are rethrown
        /// so that the caller stops.
        /// </summary>
        private string GuessCodeCert(string codeArticle)
        {
            string userFolderPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "CSV");
            string fileName = "Liste des articles.csv";
            string networkFolderPath = @"Z:\CERTIFICATS\CSV";

            // The network folder is preferred when reachable, like in the watchers.
            string chosenFolderPath = Directory.Exists(networkFolderPath) ? networkFolderPath : userFolderPath;
            string csvFilePath = System.IO.Path.Combine(chosenFolderPath, fileName);

            // Enregistrer le fournisseur CodePagesEncodingProvider
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            try
            {
                using (var stream = new FileStream(csvFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream, Encoding.GetEncoding("Windows-1252")))
                {
                    // Lire l'en-tête
                    reader.ReadLine();

                    while (!reader.EndOfStream)
                    {
                        var line = reader.ReadLine();
                        var values = line.Split(';'); // Le séparateur est un point-virgule

                        // Vérifier que le nombre de colonnes dans la ligne courante est correct
                        if (values.Length >= 10) // Le CodeArticle est à l'index 0 et CodeCert à l'index 9
                        {
                            // The first match wins, whereas CodeCertificatMapping keeps the last
                            // one.
                            if (values[0].Trim().Equals(codeArticle, StringComparison.OrdinalIgnoreCase))
                            {
                                // An empty column 9 returns an empty string, not the general
                                // fallback.
                                return values[9].Trim();
                            }
                        }
                    }
                }
            }
            catch (IOException ioEx)
            {
                // Gérer les erreurs d'ouverture de fichier
                Console.WriteLine($"Le fichier est actuellement utilisé par un autre programme : {ioEx.Message}"); // Message pour le dev...
                // L'analyse s'arrête et montre l'erreur, plutôt que de donner un code générique.
                throw;
            }
            catch (Exception ex)
            {
                // Gérer les autres erreurs
                Console.WriteLine($"Erreur lors de la lecture du fichier CSV : {ex.Message}");
                // A missing file also ends here and stops the analysis.
                throw;
            }

            // Utiliser 'codeArticle' pour vérifier le début
            if (!codeArticle.StartsWith("CT"))
            {
                // Reached only when no line matched. The test is case-sensitive, so "ct12" gets
                // CEGENERAL.
                return "CEGENERAL";
            }
            return "CTGENERAL";
        }
        /// <summary>
        /// Finds the editor's product by reference in ProduitsPourNavigation. It does nothing on
        /// the first product or when the product is not in the list. It requires that an analysis
        /// has already run.
        /// </summary>
        public void GetPreviousProduct()
        {
            // Trouver le produit précédent dans la liste
            int index = ProduitsPourNavigation.IndexOf(ExcelEditor.ProduitSelectionne);
            if (index > 0)
            {
                // Définir le produit précédent
                CSVProduits previousProduct = ProduitsPourNavigation[index - 1];

                // Sélectionner ce produit
                ExcelEditor.ProduitSelectionne = previousProduct;
                UpdateDataGridSelection(previousProduct);
            }
        }

        /// <summary>
        /// If the editor's product is not in the list, IndexOf returns -1 and the first product is
        /// chosen. With three products and index 2, the test 2 &lt; 2 fails, so nothing happens on
        /// the last product.
        /// </summary>
        public void GetNextProduct()
        {
            // Trouver le produit suivant dans la liste
            int index = ProduitsPourNavigation.IndexOf(ExcelEditor.ProduitSelectionne);
            if (index < ProduitsPourNavigation!.Count - 1)
            {
                // Définir le produit suivant
                CSVProduits nextProduct = ProduitsPourNavigation[index + 1];

                // Sélectionner ce produit
                ExcelEditor.ProduitSelectionne = nextProduct;
                UpdateDataGridSelection(nextProduct);
            }
        }

        /// <summary>
        /// Ignored before any analysis. The editor first gets the raw grid row and then the
        /// analysed product with the same UniqueId, if there is one. Marker rows and unmatched rows
        /// therefore open in the editor as raw rows.
        /// </summary>
        private void CsvDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ProduitsPourNavigation != null)
            {
                var selectedItem = CsvDataGrid.SelectedItem;
                if (selectedItem is CSVProduits produit)
                {
                    ExcelEditor.ProduitSelectionne = produit;

                    var selectedProduit = ProduitsPourNavigation.FirstOrDefault(p => p.UniqueId == produit.UniqueId);
                    if (selectedProduit != null)
                    {
                        ExcelEditor.ProduitSelectionne = selectedProduit;
                    }
                }
            }
        }
        /// <summary>
        /// This is async void so that the UI can call it directly. The try/catch is what keeps an
        /// error from escaping. The wait cursor is always restored. The message reports the two
        /// counters as they stand after the run.
        /// </summary>
        public async void CreateAndValidateCertificates()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // No success message when the work did not start (no product selected, no editor).
                if (await CreateAndValidateCertificatesAsync())
                {
                    MessageBox.Show($"Les certificats ont été créés avec succès. Produits créés {NbrProduitsSelectionnésCreate} Produits ajoutés en BDD {NbrProduitsSelectionnésAddBdd}", "Succès", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Une erreur est survenue : {ex.Message}", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Returns false only when nothing was ticked or when there is no editor. Errors on single
        /// products are reported inside the loop, and the method still returns true.
        /// </summary>
        private async Task<bool> CreateAndValidateCertificatesAsync()
        {
            bool nomTropLong = false;
            List<CSVProduits> produitsATraiter = new List<CSVProduits>();
            if (ExcelEditor != null)
            {
                // Only ticked analysed products are processed. This throws if no analysis has
                // filled the navigation list.
                var selectedProduits = ProduitsPourNavigation.Where(p => p.IsSelected).ToList();
                NbrProduitsSelectionnés = selectedProduits.Count;
                if (!selectedProduits.Any())
                {
                    MessageBox.Show("Aucun produit sélectionné. Veuillez sélectionner au moins un produit pour créer les certificats.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                //Si le produit à pour libeler un nom trop long, on le subdivise en plusieurs produits
                foreach (var produit in selectedProduits)
                {
                    // The folder is recomputed, so a root folder chosen after the analysis is
                    // taken into account.
                    produit.PathPdf = CreatePath(produit);
                    string numProduit;
                    // A database product is required here. Its CE marking is preferred, and the CT
                    // marking is used when the CE marking is blank.
                    if (!string.IsNullOrWhiteSpace(produit!.ProduitBdd!.ReperageCe))
                    {
                        numProduit = produit.ProduitBdd.ReperageCe;
                    }
                    else
                    {
                        numProduit = produit.ProduitBdd.ReperageCt;
                    }

                    // The name is rebuilt from the database marking, which is what
                    // SubdiviserProduit later splits on '+'.
                    produit.NomFichier = CréerNomFichier(produit.NomClient, produit.NumBL, produit.DateCreation, numProduit, produit.CodeArticle);

                    string fullPath = Path.Combine(produit.PathPdf, produit.NomFichier + ".xlsx");
                    // The limit covers the whole path including ".xlsx". For example, a
                    // 120-character folder plus a 90-character name plus 5 characters gives 215,
                    // which is too long.
                    if (fullPath.Length > 200)
                    {
                        // Un produit que SubdiviserProduit ne peut pas découper reste tel quel.
                        produitsATraiter.AddRange(SubdiviserProduit(produit) ?? new List<CSVProduits> { produit });
                        // The flag is set even when the product could not be split. The parts
                        // produced are not measured again.
                        nomTropLong = true;
                    }
                    else
                    {
                        produitsATraiter.Add(produit);
                    }
                }
                // Mets a jour la liste des produits a ceux subdivisés et montre un message d'erreur
                if (nomTropLong)
                {
                    // Once any product has been subdivided, the list processed below is the
                    // selection with each too-long product replaced by its parts.
                    selectedProduits = produitsATraiter;
                    MessageBox.Show("Nous avons détecté un ou plusieurs certificat avec un nom trop long. Nous l'avons modifié automatiquement en plusieurs certificats. Merci de vérifier la bonne réalisation du/des certificat(s)!", "Succès", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                // Each product runs on its own. An error shows a message, and the loop moves on to
                // the next product.
                foreach (var produit in selectedProduits)
                {
                    try
                    {
                        // false asks for the standard certificate. The neutral one is handled
                        // below.
                        await ExcelEditor.FillAndSaveExcelFileInViewer(produit, false);
                        // The creation counter is incremented before the database insert, so it
                        // can exceed the number added.
                        NbrProduitsSelectionnésCreate++;

                        if (ExcelEditor.ImprimerCertificats)
                        {
                            var pdfPath = Path.Combine(produit.PathPdf!, produit.NomFichier! + ".pdf");
                            // Prints the PDF at PathPdf with NomFichier plus ".pdf".
                            ImprimerPdf(pdfPath);
                        }

                        // Traitement spécial pour les câbles lors de la création du certificat neutre
                        if (ExcelEditor.IsNeutre)
                        {
                            // The _N suffix stays on NomFichier, so the database row below stores
                            // the neutral file's name.
                            produit.NomFichier += "_N";
                            await ExcelEditor.FillAndSaveExcelFileInViewer(produit, ExcelEditor.IsNeutre);

                            if (ExcelEditor.ImprimerCertificats)
                            {
                                var pdfPath = Path.Combine(produit.PathPdf, produit.NomFichier + ".pdf");
                                ImprimerPdf(pdfPath);
                            }
                        }
                        // Vérifier si le type du produit est "cable" ou "cable croise"
                        bool isNewProduit;
                        // Cable certificate codes, compared without regard to case, go to the
                        // cable table. Every other code goes to the general product table.
                        if (string.Equals(produit.CodeCertificat, "CECABLE", StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(produit.CodeCertificat, "CTCABLE", StringComparison.OrdinalIgnoreCase))
                        {
                            isNewProduit = EnregistrerProduitCableEnBase(produit);
                        }
                        else
                        {
                            isNewProduit = EnregistrerProduitEnBase(produit);
                        }

                        // Each call inserts a new row and returns true only when it succeeds, so
                        // this counts successful inserts.
                        if (isNewProduit)
                        {
                            NbrProduitsSelectionnésAddBdd++;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Erreur lors de la création du certificat pour le produit {produit.Libelle} Nom du fichier {produit.NomFichier} : {ex.Message}", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);

                    }
                }
            }
            else
            {
                MessageBox.Show("Le composant ExcelEditor n'est pas disponible.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Splits a product whose marking lists several numbers joined by '+' into two products,
        /// with the first half rounded up. Any list of two or more numbers gives exactly two parts.
        /// It returns null when the marking is not found or has a single number. Only the fields
        /// set below are copied, so label, quantity, tray, owner and old number stay empty.
        /// </summary>
        private List<CSVProduits> SubdiviserProduit(CSVProduits produit)
        {
            string type = produit.CodeArticle.StartsWith("CT") ? "CT" : "CE";
            // Looks for the first "CE " or "CT " in the file name. CréerNomFichier removes every
            // space from the client part, so those letters in the client name are not taken for
            // the marker.
            int indexType = produit.NomFichier.IndexOf(type + " ");
            // The marker must appear followed by a space, otherwise there is nothing to split on.
            if (indexType == -1)
            {
                return null;
            }
            // Takes everything after "CE" or "CT". Trim removes the space that followed it.
            string rep = produit.NomFichier.Substring(indexType + type.Length).Trim();
            rep = rep.Replace("\r", "").Replace("\n", "").Replace("\t", "");

            // Séparer les numéros de repérage par '+'
            string[] reps = rep.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
            // A single number leaves nothing to split, so the caller keeps the original product.
            if (reps.Length <= 1)
            {
                // Retourner null si le nom du fichier ne contient pas de '+' pour séparer les numéros de repérage
                return null;
            }
            // Diviser le tableau en deux parties égales
            int totalLength = reps.Length;
            // For example, "1+2+3+4+5" has 5 parts, and 5/2 + 1 gives 3, so the groups are "1+2+3"
            // and "4+5". Four parts give 2 and 2.
            int splitLength = totalLength / 2;

            // Si la longueur totale est impaire, ajuster pour que la première moitié soit plus longue
            if (totalLength % 2 != 0)
            {
                splitLength = (totalLength / 2) + 1;
            }
            List<CSVProduits> produits = new List<CSVProduits>();
            // Steps by the group size. Skip and Take return a shorter last group when the parts do
            // not divide evenly.
            for (int i = 0; i < reps.Length; i += splitLength)
            {
                // Créer un nouveau produit pour chaque subdivision
                var subReps = reps.Skip(i).Take(splitLength);
                // Rejoindre les éléments du groupe courant avec '+' comme séparateur
                string joinedReps = string.Join("+", subReps);

                CSVProduits sousProduit = new CSVProduits()
                {
                    CodeArticle = produit.CodeArticle,
                    CodeCertificat = produit.CodeCertificat,
                    PathPdf = produit.PathPdf,
                    ProduitBdd = produit.ProduitBdd?.Clone(),
                    NomClient = produit.NomClient,
                    NumBL = produit.NumBL,
                    DateCreation = produit.DateCreation,
                    NomFichier = produit.NomFichier.Substring(0, indexType) + type + " " + joinedReps,
                };
                // The split numbers go into the marking that matches the type, which is the one
                // CreateAndValidateCertificatesAsync reads.
                if (type == "CE")
                {
                    sousProduit.ProduitBdd.ReperageCe = joinedReps;
                }
                else
                {
                    sousProduit.ProduitBdd.ReperageCt = joinedReps;
                }
                // The serial number becomes the joined group, so each part carries only its own
                // numbers.
                sousProduit.NumSerie = joinedReps;
                // The cloned database product gets the part's file name.
                sousProduit.ProduitBdd.NomFichier = sousProduit.NomFichier;
                // Parts are ticked so that they stay in the list that is processed.
                sousProduit.IsSelected = true;
                produits.Add(sousProduit);

            }
            return produits;


        }
        /// <summary>
        /// Sends the file to the "print" verb of the application associated with it. Disposing the
        /// Process object releases only the handle and does not wait for printing to finish. Errors
        /// are shown and swallowed, so certificate creation continues.
        /// </summary>
        private void ImprimerPdf(string cheminPdf)
        {
            try
            {
                using Process printProcess = new Process();
                printProcess.StartInfo.FileName = cheminPdf;
                printProcess.StartInfo.UseShellExecute = true;
                printProcess.StartInfo.Verb = "print";
                printProcess.StartInfo.CreateNoWindow = true;
                printProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                printProcess.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors de l'impression du fichier : " + ex.Message);
            }
        }
        /// <summary>
        /// Inserts one row into produits for the product. It returns false when the user or the
        /// type cannot be found, or when any error occurs, and each case shows its own message.
        /// Every successful call adds a new row.
        /// </summary>
        private bool EnregistrerProduitEnBase(CSVProduits produit)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    string insertQuery = @"
                INSERT INTO produits (
                    designation, observations, chemin, type_id, nom_fichier, user_id, num_bl, contact, 
                    reperage_ct, ancien_reperage, reperage_ce, nombre_brin, longueur_utile, accessoires, 
                    coef_securite, diametre, cmu_ensemble_brins, reglage, couleur, largeur_sangle, 
                    charge_traction, date_limite_controle, date_creation, AllTextCertificat, CMU, CodeArticle, DateHarn
                )
                VALUES (
                    @designation, @observations, @chemin, @type_id, @nom_fichier, @user_id, @num_bl, @contact, 
                    @reperage_ct, @ancien_reperage, @reperage_ce, @nombre_brin, @longueur_utile, @accessoires, 
                    @coef_securite, @diametre, @cmu_ensemble_brins, @reglage, @couleur, @largeur_sangle, 
                    @charge_traction, @date_limite_controle, @date_creation, @AllTextCertificat, @CMU, @CodeArticle, @DateHarn
                )";

                    // Convertir les chaînes en utilisant user_id et type_id avant l'exécution de la commande SQL
                    int userId = GetUserIdByUsernamewithoutDialog(produit.NomClient, connection);
                    // Both lookups run on the same open connection before either result is
                    // checked.
                    int typeId = ObtenirTypeIdParType(produit.CodeCertificat, connection);

                    // The dialog-free lookup returns 0 when the user is not found, and this check
                    // catches it.
                    if (userId <= 0)
                    {
                        MessageBox.Show($"Erreur : L'utilisateur '{produit.NomClient}' n'a pas été trouvé dans la base de données.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }

                    if (typeId <= 0)
                    {
                        MessageBox.Show($"Erreur : Le type '{produit.CodeCertificat}' n'a pas été trouvé dans la base de données.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }



                    using (SqlCommand command = new SqlCommand(insertQuery, connection))
                    {
                        // A null value is replaced by DBNull, because a parameter whose value is
                        // null counts as missing and makes the command fail.
                        command.Parameters.AddWithValue("@designation", produit.ProduitBdd.Designation ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@observations", produit.ProduitBdd.Observations ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@chemin", produit.PathPdf ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@type_id", typeId);
                        command.Parameters.AddWithValue("@nom_fichier", produit.NomFichier ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@user_id", userId);
                        command.Parameters.AddWithValue("@num_bl", produit.NumBL ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@contact", produit.NomProprietaire ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@reperage_ct", produit.ProduitBdd.ReperageCt ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@ancien_reperage", produit.ProduitBdd.AncienReperage ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@reperage_ce", produit.ProduitBdd.ReperageCe ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@nombre_brin", produit.ProduitBdd.NombreBrin ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@longueur_utile", produit.ProduitBdd.LongueurUtile ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@accessoires", produit.ProduitBdd.Accessoires ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@coef_securite", produit.ProduitBdd.CoefSecurite ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@diametre", produit.ProduitBdd.Diametre ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@cmu_ensemble_brins", produit.ProduitBdd.CmuEnsembleBrins ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@reglage", produit.ProduitBdd.Reglage ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@couleur", produit.ProduitBdd.Couleur ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@largeur_sangle", produit.ProduitBdd.LargeurSangle ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@charge_traction", produit.ProduitBdd.ChargeTraction ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@date_limite_controle", produit.ProduitBdd.DateLimiteControle ?? (object)DBNull.Value);
                        // The date is sent as the text read from the CSV file.
                        command.Parameters.AddWithValue("@date_creation", produit.DateCreation ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@AllTextCertificat", produit.ProduitBdd.AllTextCertificat ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@CMU", produit.ProduitBdd.CMU ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@CodeArticle", produit.CodeArticle ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@DateHarn", produit.ProduitBdd.DateHarn ?? (object)DBNull.Value);

                        // A failure here falls into the catch below and returns false.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Gérer l'exception (par exemple, afficher un message d'erreur)
                MessageBox.Show("Erreur lors de l'enregistrement du produit en base de données : " + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Inserts one row into produit_cable, using the cable fields of the database product.
        /// LongueurUtile is stored in the longueur column. Its return values and messages follow
        /// the same rules as EnregistrerProduitEnBase.
        /// </summary>
        private bool EnregistrerProduitCableEnBase(CSVProduits produit)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // Mettre à jour la requête SQL pour produit_cable
                    string insertQuery = @"
                INSERT INTO produit_cable (
                    designation, diametre, composition, type, cable_croise, nuance_fils, 
                    nombre_longueurs, longueur, charge_rupture_minimale, coef_securite, 
                    user_id, chemin, type_id, num_bl, contact, date_creation, Nom_Fichier, CodeArticle
                )
                VALUES (
                    @designation, @diametre, @composition, @type, @cable_croise, @nuance_fils, 
                    @nombre_longueurs, @longueur, @charge_rupture_minimale, @coef_securite, 
                    @user_id, @chemin, @type_id, @num_bl, @contact, @date_creation, @Nom_Fichier, @CodeArticle
                )";

                    // Convertir les chaînes en utilisant user_id et type_id avant l'exécution de la commande SQL
                    int userId = GetUserIdByUsernamewithoutDialog(produit.NomClient, connection);
                    // Cable certificate codes are resolved to their type_id in the same way.
                    int typeId = ObtenirTypeIdParType(produit.CodeCertificat, connection);

                    if (userId <= 0)
                    {
                        MessageBox.Show($"Erreur : L'utilisateur '{produit.NomClient}' n'a pas été trouvé dans la base de données.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }

                    if (typeId <= 0)
                    {
                        MessageBox.Show($"Erreur : Le type '{produit.CodeCertificat}' n'a pas été trouvé dans la base de données.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }

                    using (SqlCommand command = new SqlCommand(insertQuery, connection))
                    {

                        command.Parameters.AddWithValue("@designation", produit.ProduitBdd.Designation ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@diametre", produit.ProduitBdd.Diametre ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@composition", produit.ProduitBdd.Composition ?? (object)DBNull.Value);
                        // TypeCable is stored in the column named type.
                        command.Parameters.AddWithValue("@type", produit.ProduitBdd.TypeCable ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@cable_croise", produit.ProduitBdd.CableCroise ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@nuance_fils", produit.ProduitBdd.NuanceFils ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@nombre_longueurs", produit.ProduitBdd.NombreLongueurs ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@longueur", produit.ProduitBdd.LongueurUtile ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@charge_rupture_minimale", produit.ProduitBdd.ChargeRuptureMinimale ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@coef_securite", produit.ProduitBdd.CoefSecurite ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@user_id", userId);
                        command.Parameters.AddWithValue("@chemin", produit.PathPdf ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@type_id", typeId);
                        command.Parameters.AddWithValue("@num_bl", produit.NumBL ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@contact", produit.NomProprietaire ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@date_creation", produit.DateCreation ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@Nom_Fichier", produit.NomFichier ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@CodeArticle", produit.CodeArticle ?? (object)DBNull.Value);

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Gérer l'exception (par exemple, afficher un message d'erreur)
                MessageBox.Show("Erreur lors de l'enregistrement du produit câble en base de données : " + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns the type_id of the first row whose type equals the given code, or 0 when there
        /// is none. The cast throws if type_id is not an integer.
        /// </summary>
        public int ObtenirTypeIdParType(string type, SqlConnection connection)
        {
            // One certificate code is stored in the type table under a shorter name, so it is
            // renamed before the lookup.
            if (type == "CEELCABLE") { type = "CEELCAB"; }
            using (SqlCommand cmd = new SqlCommand("SELECT type_id FROM [dbo].[type] WHERE CAST(type AS NVARCHAR(MAX)) = @type", connection))
            {
                cmd.Parameters.AddWithValue("@type", type);
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return (int)reader["type_id"];

                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Finds the grid row with the given Guid, sets its tick, rebinds the grid and selects the
        /// row. Selecting it raises CsvDataGrid_SelectionChanged, which moves the editor to the
        /// matching analysed product. Nothing happens for an unknown Guid.
        /// </summary>
        public void RefreshDataGrid(Guid aGuId, bool isSelected)
        {
            // Trouver le produit dans la collection CsvDataGrid.ItemsSource
            var produitAMettreAJour = ListCsv.FirstOrDefault(p => p.UniqueId == aGuId);
            if (produitAMettreAJour != null)
            {
                // Mettre à jour la propriété IsSelected du produit
                produitAMettreAJour.IsSelected = isSelected;

                // Forcer la mise à jour de la ligne dans le DataGrid
                CsvDataGrid.ItemsSource = null;
                // Rebinding forces each row to read IsSelected again.
                CsvDataGrid.ItemsSource = ListCsv;
                CsvDataGrid.SelectedItem = produitAMettreAJour;

                // Assurez-vous que l'élément est visible dans le DataGrid
                CsvDataGrid.Dispatcher.InvokeAsync(() => CsvDataGrid.ScrollIntoView(produitAMettreAJour), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Replaces ListCsv with the rows of the chosen file, skipping its header. TextFieldParser
        /// handles quoted fields, so a label may contain ';' or line breaks. ProduitsPourNavigation
        /// is left as it was until the next analysis.
        /// </summary>
        private void LoadCsvData(string csvFilePath)
        {
            try
            {
                // Enregistrer le fournisseur CodePagesEncodingProvider
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                // Effacer les données actuelles
                ListCsv.Clear();

                using (TextFieldParser parser = new TextFieldParser(csvFilePath, Encoding.GetEncoding("Windows-1252")))
                {
                    parser.TextFieldType = FieldType.Delimited;
                    parser.SetDelimiters(";");
                    parser.HasFieldsEnclosedInQuotes = true;

                    // Sauter l'en-tête
                    parser.ReadFields();

                    while (!parser.EndOfData)
                    {
                        // ReadFields returns null for a line it cannot give fields for, and such
                        // lines are skipped.
                        string[] fields = parser.ReadFields();

                        // Vérifier si la ligne est vide
                        if (fields != null && fields.Length > 0)
                        {
                            // Columns 4 and 5 are ignored, and missing trailing columns give null.
                            // For example, "A1;S9;Sling;2;;;42;Client;date;S8" maps BL 42 and old
                            // number S8. Line breaks inside the label become spaces.
                            var row = new CSVProduits
                            {
                                CodeArticle = fields.Length > 0 ? fields[0] : null,
                                NumSerie = fields.Length > 1 ? fields[1] : null,
                                Libelle = fields.Length > 2 ? fields[2].Replace("\r", " ").Replace("\n", " ").Trim() : null,
                                Quantite = fields.Length > 3 ? fields[3] : null,
                                NumBL = fields.Length > 6 ? fields[6] : null,
                                NomClient = fields.Length > 7 ? fields[7] : null,
                                DateCreation = fields.Length > 8 ? fields[8] : null,
                                AncienNumero = fields.Length > 9 ? fields[9] : null,
                                UniqueId = Guid.NewGuid()
                            };
                            ListCsv.Add(row);

                        }
                    }


                    // Clearing ItemsSource first makes the grid reload, because ListCsv is the
                    // same list object as before.
                    CsvDataGrid.ItemsSource = null; // Réinitialiser ItemsSource
                    // Lier les données au DataGrid
                    CsvDataGrid.ItemsSource = ListCsv;

                }
            }
            catch (Exception ex)
            {
                // ListCsv was already cleared, so a failed load leaves it empty.
                MessageBox.Show("Erreur lors de la lecture du fichier CSV : " + ex.Message);
            }
        }
    }
}
