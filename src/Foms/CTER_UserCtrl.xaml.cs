/*
 * Holds the selected product as a bindable property. When its lost-focus handler runs, it commits
 * a text box's text to its binding source and sends the product's certificate code to the
 * ExcelEditor control in the main window.
 */
using System.Windows;
using System.Windows.Controls;
using WPFControleSytabex.Model;
using System.Windows.Diagnostics;
using System.Windows.Controls.Primitives;

namespace WPFControleSytabex.Foms
{
    public partial class CTER_UserCtrl : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the value is null until a host binds or sets it, and the
        /// handler then does nothing beyond committing text.
        /// </summary>
        public static readonly DependencyProperty ProduitSelectionneProperty =
            DependencyProperty.Register("ProduitSelectionne", typeof(CSVProduits), typeof(CTER_UserCtrl));

        public CSVProduits ProduitSelectionne
        {
            get { return (CSVProduits)GetValue(ProduitSelectionneProperty); }
            set { SetValue(ProduitSelectionneProperty, value); }
        }


        public CTER_UserCtrl()
        {
            InitializeComponent();
        }

        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {

                // Force the binding to update
                textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }

            // Vérifie que ProduitSelectionne n'est pas null et envoie la valeur CodeCertificat
            if (ProduitSelectionne != null && ProduitSelectionne.ProduitBdd != null)
            {
                // Read only after UpdateSource, so any edit bound to the product is already
                // applied when the code is taken.
                string codeCertificat = ProduitSelectionne.CodeCertificat;

                var excelEditor = FindExcelEditor();
                if (excelEditor != null)
                {
                    excelEditor.UpdateDisplay(codeCertificat);
                }
            }
        }

        private ExcelEditorUserControl FindExcelEditor()
        {
            // Yields null if there is no main window or nothing named ExcelEditor of this type in
            // its namescope, and the caller then skips the update.
            return Application.Current.MainWindow?.FindName("ExcelEditor") as ExcelEditorUserControl;
        }
    }
}
