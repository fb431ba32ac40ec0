/*
 * A window that shows two QR codes, one for the live-control information and one for the app
 * download, along with a Wi-Fi network name. Buttons switch between the two views or close the
 * window. Callers can replace the control code and the network name while the window stays open,
 * and can read IsClosed to learn whether it has been closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WelneVel.CommonUtils.QRCode;

namespace WelneVel.App.MobileTerminal.ScanCode
{
    /// <summary>
    /// RTControlQRWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RTControlQRWindow : Window
    {
        public RTControlQRWindow(string qrCodeInfo,string ssid)
        {
            InitializeComponent();
            this.IsClosed = false;

            // Each code is rendered at the image element's own Width and Height, cast to uint.
            this.qrCodeRtControlImage.Source = QRCodeHelper.GenerateQRCodeEx(qrCodeInfo, (uint)this.qrCodeRtControlImage.Width, (uint)this.qrCodeRtControlImage.Height);
            this.tbWifiSsid.Text = ssid;
        }

        /// <summary>
        /// Set only by Window_Closed, so it stays false for the whole life of an open window.
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// Renders the fixed download address into the second QR image once the window has loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string url = "http://mobile-app.example/download.jsp";
            qrCodeDownloadImage.Source = QRCodeHelper.GenerateQRCodeEx(url, (uint)qrCodeDownloadImage.Width, (uint)qrCodeDownloadImage.Height);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Shows the download view and hides the live-control view. Button_Click_2 does the
        /// reverse.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.vbDownload.Visibility = Visibility.Visible;
            this.vbRTControl.Visibility = Visibility.Hidden;
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            this.vbRTControl.Visibility = Visibility.Visible;
            this.vbDownload.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Regenerates the control code at the image's current size, replacing the previous code.
        /// </summary>
        public void UpdateRtControlQrCode(string qrCodeInfo)
        {
            this.qrCodeRtControlImage.Source = QRCodeHelper.GenerateQRCodeEx(qrCodeInfo, (uint)this.qrCodeRtControlImage.Width, (uint)this.qrCodeRtControlImage.Height);
        }

        public void UpdateHighestPrioritySSID(string ssid)
        {
            this.tbWifiSsid.Text = ssid;
        }


        private void Window_Closed(object sender, EventArgs e)
        {
            this.IsClosed = true;
        }
    }
}
