/*
 * The control is an editing panel for one CSV product. It exposes the product and a certificate
 * path as dependency properties and forwards its navigation buttons and the inner form's
 * create-and-validate request to the application's MainWindow. When a database product is chosen
 * in the combo box, the control copies the CSV product's creation date and owner into it, links
 * the two, and shows the certificate's Excel file in the embedded viewer. The control is its own
 * DataContext, so its XAML binds directly to these properties.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WPFControleSytabex.Model;


namespace WPFControleSytabex
{
    public partial class ExcelEditorUserControl : System.Windows.Controls.UserControl, INotifyPropertyChanged


    {

        public string CheminCertificat
        {
            get => (string)GetValue(CheminCertificatProperty);
            set => SetValue(CheminCertificatProperty, value);
        }

        /// <summary>
        /// Both this and IsNeutre read from the Formulaire child and return false while it is null.
        /// </summary>
        public bool ImprimerCertificats => Formulaire?.ImprimerCertificats ?? false;

        public bool IsNeutre => Formulaire?.IsNeutre ?? false;



        public static readonly DependencyProperty CheminCertificatProperty =
            DependencyProperty.Register("CheminCertificat", typeof(string), typeof(ExcelEditorUserControl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The name string "ProduitSelectionne" is what bindings use, not the field name; the
        /// callback runs on every new value, null included.
        /// </summary>
        public static readonly DependencyProperty ExcelEditorProduitSelectionneProperty =
        DependencyProperty.Register("ProduitSelectionne", typeof(CSVProduits), typeof(ExcelEditorUserControl), new PropertyMetadata(null, OnProduitSelectionneChanged));

        /// <summary>
        /// The static callback hands the change to the instance virtual method, which raises
        /// ProduitSelectionneChanged so the main window selects the product's row.
        /// </summary>
        private static void OnProduitSelectionneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var excelEditorUserControl = d as ExcelEditorUserControl;
            if (excelEditorUserControl != null)
            {
                // Appeler une méthode sur l'instance de ExcelEditorUserControl
                excelEditorUserControl.OnProduitSelectionneChanged(e);
            }
        }

        public event EventHandler ProduitSelectionneChanged;

        /// <summary>
        /// Handlers get EventArgs.Empty, so they must read ProduitSelectionne to learn the new
        /// value.
        /// </summary>
        protected virtual void OnProduitSelectionneChanged(DependencyPropertyChangedEventArgs e)
        {
            ProduitSelectionneChanged?.Invoke(this, EventArgs.Empty);
        }

       

      



        /// <summary>
        /// Nothing happens unless Application.Current.MainWindow is a MainWindow; the same check
        /// guards every button handler here.
        /// </summary>
        private void OnCreateAndValidateRequested(object sender, EventArgs e)
        {
            // Appeler la méthode sur la fenêtre principale
            if (Application.Current.MainWindow is MainWindow mainWindow)
            {
                mainWindow.CreateAndValidateCertificates();
            }
        }

        public CSVProduits ProduitSelectionne
        {
            get => (CSVProduits)GetValue(ExcelEditorProduitSelectionneProperty);
            set => SetValue(ExcelEditorProduitSelectionneProperty, value);
        }

        public ExcelEditorUserControl()
        {
            InitializeComponent();
            // Bindings inside this control's XAML resolve against its own properties rather than
            // an inherited context.
            this.DataContext = this;


            // Assurez-vous que le FormulaireUserControl n'est pas null
            if (this.FindName("Formulaire") is FormulaireUserControl formulaire)
            {
                // This runs after InitializeComponent because FindName only finds elements once
                // the XAML is loaded; without a FormulaireUserControl named Formulaire, the form's
                // request is never forwarded.
                formulaire.CreateAndValidateRequested += OnCreateAndValidateRequested;
            }

        }



        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void PreviousProduct_Click(object sender, RoutedEventArgs e)
        {
            if (Application.Current.MainWindow is MainWindow mainWindow)
            {
                mainWindow.GetPreviousProduct();
            }
        }

        private void NextProduct_Click(object sender, RoutedEventArgs e)
        {
            if (Application.Current.MainWindow is MainWindow mainWindow)
            {
                mainWindow.GetNextProduct();
            }
        }

        private void NextProduct_Click_IsSelected(object sender, RoutedEventArgs e)
        {
            // ProduitSelectionne is dereferenced without a check, so it must be set. The grid row
            // is updated with the new state before GetNextProduct moves the selection to another
            // product.
            ProduitSelectionne.IsSelected = !ProduitSelectionne.IsSelected;
            if (Application.Current.MainWindow is MainWindow mainWindow)
            {
                mainWindow.RefreshDataGrid(ProduitSelectionne.UniqueId, ProduitSelectionne.IsSelected);
                mainWindow.GetNextProduct();
            }
        }

        public async Task FillAndSaveExcelFileInViewer(CSVProduits produit, bool IsNeutre = false)
        {
            // Appelle la méthode de ExcelViewerUserControl pour remplir et sauvegarder le fichier Excel
            if (ExcelViewer != null)
            {
                // The neutral flag passes straight through; with no ExcelViewer the returned task
                // completes without doing anything.
                await ExcelViewer.FillAndSaveExcelFile(produit, IsNeutre);
            }
        }

        private void ListProduitsBddComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ListProduitsBddComboBox.SelectedItem is Produit selectedProduit)
            {
                TraiterProduitSelectionne(selectedProduit);
            }
        }

        private void TraiterProduitSelectionne(Produit produit)
        {
            // The control deadline is one year after creation on the same day and month; AddYears
            // turns a 29 February creation into 28 February of the following year.
            if (DateTime.TryParseExact(ProduitSelectionne.DateCreation, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dateCreation))
            {
                produit.DateCreation = dateCreation.ToString("dd/MM/yyyy");
                produit.DateLimiteControle = dateCreation.AddYears(1).ToString("dd/MM/yyyy");
            }
            else
            {
                // After this message the method still continues, so the database product keeps its
                // earlier dates while the contact is set, the products are linked and the file is
                // displayed.
                MessageBox.Show("La date de création du produit est invalide ou au mauvais format (dd/MM/yyyy).");
            }

            // Afficher le produit sélectionné dans la console
            Console.WriteLine($"Produit traité : {produit.Designation}");

            // Changer le nomProprietaire par celui du BDD 
            produit.Contact = ProduitSelectionne.NomProprietaire;

            // Mettre à jour les informations dans ExcelEditorUserControl ici
            ProduitSelectionne.ProduitBdd = produit;
            // This runs after ProduitBdd is assigned, so the link uses the product just chosen.
            ProduitSelectionne.BindProduitBddEtProduitCsv();

            // Affichez le fichier Excel
            ExcelViewer.ExcelDisplay(ProduitSelectionne.CodeCertificat);
        }

        /// <summary>
        /// This refreshes the viewer for any certificate code without touching ProduitSelectionne.
        /// </summary>
        public void UpdateDisplay(string codeCertificat)
        {
            ExcelViewer.ExcelDisplay(codeCertificat);
        }

    }
}
