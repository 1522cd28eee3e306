/*
 * Code-behind for a user control that keeps a selected CSVProduits in a dependency property. On
 * each text-box focus loss, it commits the edited text to the binding source. It then sends the
 * product's CodeCertificat to the main window's ExcelEditor control, provided a ProduitBdd is
 * present.
 */
using System.Windows;
using System.Windows.Controls;
using WPFControleSytabex.Model;

namespace WPFControleSytabex.Foms
{
    public partial class CEER_UserCtrl : UserControl
    {
        public static readonly DependencyProperty ProduitSelectionneProperty =
            DependencyProperty.Register(nameof(ProduitSelectionne), typeof(CSVProduits), typeof(CEER_UserCtrl), new PropertyMetadata(null));

        public CSVProduits ProduitSelectionne
        {
            get { return (CSVProduits)GetValue(ProduitSelectionneProperty); }
            set { SetValue(ProduitSelectionneProperty, value); }
        }

        public CEER_UserCtrl()
        {
            InitializeComponent();
        }



        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // Done first so the binding source is written before the editor is asked to
                // update.
                textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }

            if (ProduitSelectionne != null && ProduitSelectionne.ProduitBdd != null)
            {

                string codeCertificat = ProduitSelectionne.CodeCertificat;
                var excelEditor = FindExcelEditor();
                // The null-conditional call does nothing when the lookup found no editor.
                excelEditor?.UpdateDisplay(codeCertificat);
            }
        }

        private ExcelEditorUserControl? FindExcelEditor()
        {
            var mainWindow = Application.Current.MainWindow;
            return mainWindow?.FindName("ExcelEditor") as ExcelEditorUserControl;
        }


    }
}
