/*
 * Stores a selected product as a bindable property and responds when a text box loses focus. The
 * box's text is committed to the bound source before the main window's editor control is told to
 * redisplay the product's certificate code, so the editor reads the committed value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WPFControleSytabex.Model;

namespace WPFControleSytabex.Foms
{
    /// <summary>
    /// Interaction logic for CTELCH_UserCtrl.xaml
    /// </summary>
    public partial class CTELCH_UserCtrl : UserControl
    {
        public CTELCH_UserCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to null; without a change callback, setting it does nothing in this control on
        /// its own.
        /// </summary>
        public static readonly DependencyProperty ProduitSelectionneProperty =
            DependencyProperty.Register("ProduitSelectionne", typeof(CSVProduits), typeof(CTELCH_UserCtrl), new PropertyMetadata(null));

        public CSVProduits ProduitSelectionne
        {
            get { return (CSVProduits)GetValue(ProduitSelectionneProperty); }
            set { SetValue(ProduitSelectionneProperty, value); }
        }

        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // When the sender is not a TextBox, no commit occurs, though the refresh below can
            // still run.
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                BindingExpression bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
                if (bindingExpression != null)
                {
                    // Mettez à jour explicitement la source de liaison
                    bindingExpression.UpdateSource();
                }
            }

            // Vérification que le produit est bien valide
            if (ProduitSelectionne != null && ProduitSelectionne.ProduitBdd != null)
            {
                // The refresh needs a non-null product and ProduitBdd; CodeCertificat is passed on
                // without being checked itself.
                string codeCertificat = ProduitSelectionne.CodeCertificat;

                // Trouver l'instance de ExcelEditorUserControl
                ExcelEditorUserControl excelEditor = FindExcelEditor();

                // Vérifier que excelEditor est non-null avant de l'utiliser
                if (excelEditor != null)
                {
                    excelEditor.UpdateDisplay(codeCertificat);
                }
            }
        }

        private ExcelEditorUserControl FindExcelEditor()
        {
            // Null comes back if there is no main window or no ExcelEditor element of this type in
            // it.
            return Application.Current.MainWindow?.FindName("ExcelEditor") as ExcelEditorUserControl;
        }
    }
}
