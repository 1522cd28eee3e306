/*
 * Hosts a product form that swaps in a certificate-specific sub-form whenever the selected product
 * changes, chosen by the product's certificate code. The same change also pre-fills a
 * duplicate-count box from the product's quantity; the duplicate button later reads that box and
 * asks the main window to duplicate the certificate. A separate button asks for confirmation,
 * disables the control, raises an event so outside handlers can run the batch generation, then
 * reports success or the error message. Two read-only properties expose the state of the print and
 * neutral checkboxes to callers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WPFControleSytabex.Foms;
using WPFControleSytabex.Model;

namespace WPFControleSytabex
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Controls.Primitives;

    public partial class FormulaireUserControl : UserControl
    {
        /// <summary>
        /// String dependency property whose default is the empty string rather than null, so it can
        /// be bound in XAML.
        /// </summary>
        public static readonly DependencyProperty ProprieteAtransfererProperty =
    DependencyProperty.Register("ProprieteAtransferer", typeof(string), typeof(FormulaireUserControl),
    new PropertyMetadata(string.Empty));

        public string ProprieteAtransferer
        {
            get { return (string)GetValue(ProprieteAtransfererProperty); }
            set { SetValue(ProprieteAtransfererProperty, value); }
        }
        /// <summary>
        /// IsChecked is nullable; an indeterminate or unset checkbox reads as false here and in
        /// IsNeutre.
        /// </summary>
        public bool ImprimerCertificats => PrintCertificatesCheckBox.IsChecked ?? false;
        public bool IsNeutre => IsNeutreCheckBox.IsChecked ?? false;
        public event EventHandler CreateAndValidateRequested;
        public FormulaireUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered under the name "ProduitSelectionne", which matches the CLR property below, so
        /// XAML bindings resolve against that name. Each value change fires
        /// OnProduitSelectionneChanged.
        /// </summary>
        public static readonly DependencyProperty FormulaireProduitSelectionneProperty =
        DependencyProperty.Register(
            "ProduitSelectionne",
            typeof(CSVProduits),
            typeof(FormulaireUserControl),
            new PropertyMetadata(null, OnProduitSelectionneChanged)       );

        /// <summary>
        /// Produit à afficher dans le formulaire dynamique. Changer cette propriété met à jour l'UI.
        /// </summary>
        public CSVProduits ProduitSelectionne
        {
            get { return (CSVProduits)GetValue(FormulaireProduitSelectionneProperty); }
            set { SetValue(FormulaireProduitSelectionneProperty, value); }
        }

        /// <summary>
        /// WPF calls property-change callbacks statically, so this forwards to the instance
        /// overload on the control that owns the value.
        /// </summary>
        private static void OnProduitSelectionneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FormulaireUserControl control)
            {
                control.OnProduitSelectionneChanged(e);
            }
        }

        /// <summary>
        /// Rebuilds the sub-form only for a non-null product that differs from the old value.
        /// Setting the property to null leaves the current sub-form in place.
        /// </summary>
        protected virtual void OnProduitSelectionneChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is CSVProduits newProduit && !Equals(e.OldValue, e.NewValue))
            {
                // Named XAML elements are assigned during InitializeComponent; if they are not yet
                // set, nothing is updated.
                if (DynamicContentControl != null)
                {
                    // An empty or null quantity leaves the duplicate box unchanged.
                    if (!string.IsNullOrEmpty(newProduit.Quantite))
                    {
                        if (int.TryParse(newProduit.Quantite, out int result))
                        {
                            // The box shows quantity minus one, with a floor of 1. For example, a
                            // quantity of 5 gives 4, while 1 or 0 gives 0 or -1, which becomes 1.
                            int newTextBoxNumber = result - 1;
                            if (newTextBoxNumber > 0)
                            {
                                DuplicateCountTextBox.Text = newTextBoxNumber.ToString();
                            }
                            else
                            {
                                newTextBoxNumber = 1;
                                DuplicateCountTextBox.Text = newTextBoxNumber.ToString();
                            }
                        }
                        else
                        {
                            // This non-numeric text is later rejected by Duplicate_Click with a
                            // warning.
                            DuplicateCountTextBox.Text = "Valeur invalide";
                        }
                    }

                    // Rewrites the code on the product object itself, so every other holder of
                    // this instance also sees "CEELCAB" afterwards.
                    if (newProduit.CodeCertificat == "CEELCABLE")
                    {
                        newProduit.CodeCertificat = "CEELCAB";
                    }
                    // Matching is exact and case-sensitive. Each case builds a fresh sub-form
                    // bound to the same product instance, which replaces the previous sub-form.
                    switch (newProduit.CodeCertificat)
                    {
                        case "CTELCH":
                            DynamicContentControl.Content = new CTELCH_UserCtrl { ProduitSelectionne = newProduit };
                            break;
                        case "CEELCH":
                            DynamicContentControl.Content = new CEELCH_UserCtrl { ProduitSelectionne = newProduit };
                            break;
                        case "CTEP":
                            DynamicContentControl.Content = new CTEP_UserCtrl { ProduitSelectionne = newProduit };
                            break;
                        case "CEEP":
                            DynamicContentControl.Content = new CEEP_UserCtrl { ProduitSelectionne = newProduit };
                            break;

                        case "CTER":
                            DynamicContentControl.Content = new CTER_UserCtrl { ProduitSelectionne = newProduit };
                            break;
                        case "CEER":
                            DynamicContentControl.Content = new CEER_UserCtrl { ProduitSelectionne = newProduit };
                            break;
                        case "CEELCAB":
                            DynamicContentControl.Content = new CEELCAB_UserCtrl { ProduitSelectionne = newProduit };
                            break;
                        case "CTELCAB":
                            DynamicContentControl.Content = new CTELCAB_UserCtrl { ProduitSelectionne = newProduit };
                            break;
                        case "CEHARN":
                            DynamicContentControl.Content = new CEHARN_UserCtrl { ProduitSelectionne = newProduit };
                            break;
                        case "CTHARN":
                            DynamicContentControl.Content = new CTHARN_UserCtrl { ProduitSelectionne = newProduit };
                            break;
                        case "CECABLE":
                            DynamicContentControl.Content = new CECABLE_UserCtrl { ProduitSelectionne = newProduit };
                            break;
                        case "CTCABLE":
                            DynamicContentControl.Content = new CTCABLE_UserCtrl { ProduitSelectionne = newProduit };
                            break;
                        case "CEPINCE":
                            DynamicContentControl.Content = new CEPINCE_UserCtrl { ProduitSelectionne = newProduit };
                            break;
                        case "CTPINCE":
                            DynamicContentControl.Content = new CTPINCE_UserCtrl { ProduitSelectionne = newProduit };
                            break;
                        case "CEGENERAL":
                            DynamicContentControl.Content = new CEGENERAL_UserCtrl { ProduitSelectionne = newProduit };
                            break;
                        case "CTGENERAL":
                            DynamicContentControl.Content = new CTGENERAL_UserCtrl { ProduitSelectionne = newProduit };
                            break;
                        case "CTCEKMAN":
                            DynamicContentControl.Content = new CTCEKMAN_UserCtrl { ProduitSelectionne = newProduit };
                            break;
                        case "CECEKMAN":
                            DynamicContentControl.Content = new CECEKMAN_UserCtrl { ProduitSelectionne = newProduit };
                            break;


                        // Any unrecognised code, including null, clears the dynamic area.
                        default:
                            DynamicContentControl.Content = null;
                            break;
                    }
                }
            }
        }

        private void Duplicate_Click(object sender, RoutedEventArgs e)
        {

            // Only a strictly positive integer is accepted. Text such as "Valeur invalide", 0 or a
            // negative value shows the warning instead.
            if (int.TryParse(DuplicateCountTextBox.Text, out int count) && count > 0)
            {
                // Récupérer l'instance de MainWindow
                var mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                if (mainWindow != null)
                {
                    // Passes the current product as it stands, which may be null if none has been
                    // selected yet.
                    mainWindow.DupliquerCertificat(count, ProduitSelectionne);
                }
                else
                {
                    MessageBox.Show("Erreur : Impossible de trouver la fenêtre principale.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show("Veuillez entrer un nombre valide.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // Fonction avec popup de confirmation et traitement asynchrone
        private async void CreateAndValidate_Confirm_Click(object sender, RoutedEventArgs e)
        {
            // The batch runs only on an explicit Yes; No or closing the dialog returns without
            // changing anything.
            var result = MessageBox.Show(
                "Vous êtes sur le point de lancer la génération en lot des certificats sélectionnés. Continuer ?",
                "Lancement de la moulinette",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (result != MessageBoxResult.Yes)
                return;

            try
            {
                // Disabling the whole control blocks its buttons from being clicked again while
                // the awaited work runs.
                this.IsEnabled = false;
                // An exception thrown by any event handler reaches the catch below, which shows
                // only its message text.
                await CreateAndValidateCertificatesAsync();
                MessageBox.Show("Traitement terminé avec succès.", "Moulinette terminée", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur critique durant la génération : " + ex.Message, "Erreur Moulinette", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on success and on failure, so the control is never left disabled after the
                // handler finishes.
                this.IsEnabled = true;
            }
        }


        // Méthode asynchrone
        private async Task CreateAndValidateCertificatesAsync()
        {

            // Subscribers run synchronously on the UI thread before the delay starts. With no
            // subscribers, only the delay happens.
            CreateAndValidateRequested?.Invoke(this, EventArgs.Empty);
            // The success message therefore appears at least one second after the handlers return.
            await Task.Delay(1000);
        }

    }
}
