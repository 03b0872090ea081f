/*
 * A WPF window built from its XAML by InitializeComponent, with an OK button whose click closes
 * it.
 */
using System.Windows;

namespace IE_WPF_WinForms
{
    /// <summary>
    /// AboutDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
