/*
 * Shows one image in its own window: the constructor stores the given ImageSource, and the Loaded
 * handler assigns it to the imageData control once the window's content exists.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IE_WPF_WinForms
{
    /// <summary>
    /// WindowImage.xaml 的交互逻辑
    /// </summary>
    public partial class WindowImage : Window
    {
        ImageSource image = null;
        public WindowImage(ImageSource imgSource)
        {
            InitializeComponent();
            this.Loaded += WindowImage_Loaded;
            image = imgSource;
        }

        private void WindowImage_Loaded(object sender, RoutedEventArgs e)
        {
            imageData.Source = image;
        }
    }
}
