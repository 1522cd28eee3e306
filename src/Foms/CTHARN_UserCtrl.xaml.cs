/*
 * Lets a parent bind the selected product. When a text box loses focus, it writes the box's text
 * back to its binding and then gives the product's certificate code to the main window's editor
 * control, if both are present.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using WPFControleSytabex.Model;
using System.Windows.Diagnostics;
using System.Windows.Controls.Primitives;

namespace WPFControleSytabex.Foms
{
    public partial class CTHARN_UserCtrl : UserControl
    {
        /// <summary>
        /// With no metadata, the property defaults to null and raises no change callback here.
        /// </summary>
        public static readonly DependencyProperty ProduitSelectionneProperty =
            DependencyProperty.Register("ProduitSelectionne", typeof(CSVProduits), typeof(CTHARN_UserCtrl));

        public CSVProduits ProduitSelectionne
        {
            get { return (CSVProduits)GetValue(ProduitSelectionneProperty); }
            set { SetValue(ProduitSelectionneProperty, value); }
        }

        public CTHARN_UserCtrl()
        {
            InitializeComponent();
        }

        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // A sender that is not a TextBox skips this step, but the certificate code is
                // still sent.
                textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }

            if (ProduitSelectionne != null && ProduitSelectionne.ProduitBdd != null)
            {
                string codeCertificat = ProduitSelectionne.CodeCertificat;

                var excelEditor = FindExcelEditor();
                if (excelEditor != null)
                {
                    // The editor is given the code only, not the product, so it receives a null
                    // code unchanged if the product holds none.
                    excelEditor.UpdateDisplay(codeCertificat);
                }
            }

        }
        private ExcelEditorUserControl FindExcelEditor()
        {
            // Casting with as turns a missing or differently typed element into null rather than
            // an exception.
            return Application.Current.MainWindow?.FindName("ExcelEditor") as ExcelEditorUserControl;
        }
    }
}
