/*
 * A WPF user control that exposes the selected CSVProduits through a dependency property. When a
 * text box wired to OnTextBoxLostFocus loses focus, it first pushes the typed text into that box's
 * binding source. It then asks the main window's ExcelEditor control to refresh for the product's
 * CodeCertificat.
 */
using System.Windows;
using System.Windows.Controls;
using WPFControleSytabex.Model;

namespace WPFControleSytabex.Foms
{
    /// <summary>
    /// Logique d'interaction pour CECABLE_UserCtrl.xaml
    /// </summary>
    public partial class CECABLE_UserCtrl : UserControl
    {
        /// <summary>
        /// Registered with a null default, so ProduitSelectionne stays null until something binds
        /// or sets it; the lost-focus handler checks for that before using it.
        /// </summary>
        public static readonly DependencyProperty ProduitSelectionneProperty =
       DependencyProperty.Register("ProduitSelectionne", typeof(CSVProduits),
           typeof(CECABLE_UserCtrl), new PropertyMetadata(null));

        public CSVProduits ProduitSelectionne
        {
            get { return (CSVProduits)GetValue(ProduitSelectionneProperty); }
            set { SetValue(ProduitSelectionneProperty, value); }
        }
        public CECABLE_UserCtrl()
        {
            InitializeComponent();
        }

        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // On Lost Focus, update the binding
            if (sender is TextBox textBox)
            {
                // UpdateSource writes the text now instead of waiting for the binding's own
                // trigger, so the bound object holds the edit before the editor is refreshed
                // below; the ?. skips a text box whose Text has no binding.
                var bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
                bindingExpression?.UpdateSource();
            }

            // Call the UpdateDisplay method on the ExcelEditorUserControl
            if (ProduitSelectionne != null && ProduitSelectionne.ProduitBdd != null)
            {
                // The refresh runs only when a product is selected and its ProduitBdd is set.
                string codeCertificat = ProduitSelectionne.CodeCertificat;
                var excelEditorUserControl = FindExcelEditor();
                excelEditorUserControl?.UpdateDisplay(codeCertificat);
            }
        }

        /// <summary>
        /// Looks up the element named "ExcelEditor" in the main window's name scope. It returns
        /// null when there is no main window, no such name, or the element is not an
        /// ExcelEditorUserControl, and the caller then skips the refresh.
        /// </summary>
        private ExcelEditorUserControl FindExcelEditor()
        {
            // Assuming MainWindow is your main window class and it contains ExcelEditorUserControl
            return Application.Current.MainWindow?.FindName("ExcelEditor") as ExcelEditorUserControl;
        }
    }
}
