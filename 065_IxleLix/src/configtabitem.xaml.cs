/*
 * Hosts a configuration tab backed by a ConfigurationData instance, either newly created or
 * supplied by the caller, and subscribes to its change notifications. The web test assembles a URL
 * from the server name, an optional port and an optional path, then loads it into the embedded
 * browser. The server test pings the host, reporting the outcome through a completion event, and
 * separately checks a named service port when host, port and service name are all usable. Editing
 * the alias text box copies its text into AliasText and raises PropertyChanged for it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using IxleLix.Utils;


namespace IxleLix
{
    /// <summary>
    /// Interaction logic for ConfigTabItem.xaml
    /// </summary>
    public partial class ConfigTabItem : UserControl , INotifyPropertyChanged
    {
        #region Properties

        // ========================================================================
        public ConfigurationData ConfigData 
        {
            get { return configData; }
            set { configData = value; }
        }
        /// <summary>
        /// Both constructors replace this initial instance before it is used.
        /// </summary>
        private ConfigurationData configData = new ConfigurationData();

        // ========================================================================
        public string AliasText { get; set; } = "";
        #endregion

        // ========================================================================
        public ConfigTabItem()
        {
            configData = new ConfigurationData();
            // The subscription is made before InitializeComponent, but the handler is empty, so
            // change notifications currently have no effect here.
            configData.PropertyChanged += configData_PropertyChanged;
            InitializeComponent();
        }

        // ========================================================================
        public ConfigTabItem(ConfigurationData confData)
        {
            // confData must not be null, because the next line subscribes to its event.
            configData = confData;
            configData.PropertyChanged += configData_PropertyChanged;
            InitializeComponent();
        }

        // ========================================================================
        void configData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        // ========================================================================
        private void btn_TestWeb_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string parsedUrl = "http://" + webserverName.Text;

            if (!string.IsNullOrWhiteSpace(webserverPort.Text))
                    parsedUrl += ":" + webserverPort.Text;

            if (!string.IsNullOrWhiteSpace(webserverPath.Text))
                    parsedUrl += "/" + webserverPath.Text;

            parsedUrl += "/Application/ppa.aspx";

            // Navigation errors are shown to the user instead of propagating out of the click
            // handler.
            try
            {
                testWebBrowser.Navigate(parsedUrl);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            // The check avoids invoking the event when nothing is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private void AliasNameText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The property mirrors the text box, and raising the change with this name lets
            // anything bound to AliasText refresh.
            this.AliasText = AliasNameText.Text;
            OnPropertyChanged("AliasText");
        }

        private void btn_TestServer_Click(object sender, RoutedEventArgs e)
        {
            // The ping result is shown later by pingServ_PingServerCompleted.
            if (!string.IsNullOrWhiteSpace(alfaServerHost.Text))
            {
                PingServer pingServ = new PingServer();
                pingServ.PingServerCompleted += pingServ_PingServerCompleted;
                pingServ.Ping(alfaServerHost.Text);
            }

            // Check Service Port string hostName, int port, string serviceName
            int port;
            // This check is independent of the ping; a non-numeric port such as "abc" skips it
            // with no message.
            if (!string.IsNullOrWhiteSpace(alfaServerHost.Text) && int.TryParse(alfaServerPort.Text, out port) && !string.IsNullOrWhiteSpace(alfaServerName.Text))
            {
                CheckServerPort serverServiceCheck = new CheckServerPort(alfaServerHost.Text ,
                                                                                    port ,
                                                                                    alfaServerName.Text);
                // Connect, ping and disconnect are attempted only when the checker reports IsOK.
                if (serverServiceCheck.IsOK)
                {
                    serverServiceCheck.TryConnect();
                    string resultStr = serverServiceCheck.Ping();
                    MessageBox.Show(resultStr);
                    serverServiceCheck.TryDisconnect();
                }

            }
        }

        void pingServ_PingServerCompleted(object sender, PingServerEventArgs e)
        {
            // Any other PingState value produces no message.
            switch (e.Status)
            {
                case PingState.Canceled:
                    MessageBox.Show("Ping Canceled!");
                    break;
                case PingState.Failed:
                    MessageBox.Show("Ping Failed!");
                    break;
                case PingState.Success:
                    MessageBox.Show("Ping Success!");
                    break;
            }
        }
    }
}
