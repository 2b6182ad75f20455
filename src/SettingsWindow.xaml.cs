namespace CP
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            this.InitializeComponent();
            // A new HBITMAP is created on every call and never released, so each image swap
            // allocates a GDI handle.
            imgBack.Source = Imaging.CreateBitmapSourceFromHBitmap(CP.Properties.Resources.back.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            CommonSettingsWindow window = new CommonSettingsWindow();
            // The window is modal, so this window waits until the common settings window is
            // closed.
            window.ShowDialog();
        }

        private void imgBack_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void imgBack_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hover image back2 replaces back while the pointer is over the image; MouseLeave
            // restores it.
            imgBack.Source = Imaging.CreateBitmapSourceFromHBitmap(CP.Properties.Resources.back2.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        private void imgBack_MouseLeave(object sender, MouseEventArgs e)
        {
            imgBack.Source = Imaging.CreateBitmapSourceFromHBitmap(CP.Properties.Resources.back.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
