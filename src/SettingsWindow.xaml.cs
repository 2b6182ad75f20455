/*
 * Backs the settings window: a back image closes the window and swaps its picture on hover, and a
 * button opens the common settings dialog modally. Every picture shown is converted from a
 * resource bitmap through a GDI handle by CreateBitmapSource.
 */
namespace CP
{
    using System;
    using System.Runtime.InteropServices;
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
        /// <summary>
        /// Frees the handle GetHbitmap creates; without it every conversion, including each hover,
        /// would keep a GDI object alive.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public SettingsWindow()
        {
            this.InitializeComponent();
            imgBack.Source = CreateBitmapSource(CP.Properties.Resources.back);
        }

        /// <summary>
        /// Copies a resource bitmap into an image source and deletes the HBITMAP that the copy is made from.
        /// </summary>
        internal static BitmapSource CreateBitmapSource(System.Drawing.Bitmap bitmap)
        {
            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                // Sits in finally so the handle is freed even when the conversion throws.
                DeleteObject(hBitmap);
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            CommonSettingsWindow window = new CommonSettingsWindow();
            // ShowDialog blocks input to this window until the common settings dialog closes.
            window.ShowDialog();
        }

        private void imgBack_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void imgBack_MouseEnter(object sender, MouseEventArgs e)
        {
            imgBack.Source = CreateBitmapSource(CP.Properties.Resources.back2);
        }

        private void imgBack_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the picture set in the constructor, undoing the MouseEnter swap.
            imgBack.Source = CreateBitmapSource(CP.Properties.Resources.back);
        }
    }
}
