/*
 * Dialog that activates a licence from an email and a GUID key, or first fetches a trial key. The
 * trial path runs btnTrial_Click, which switches the form to name entry, then btnRequestKey_Click
 * and SetupTrial, which post the request, put the returned key in tbKey and switch the form back
 * to activation. The activation path runs btnActivate_Click and then ActivateLicence, which posts
 * the key with the entry assembly's product name and version. On any status but Invalid it stores
 * the result in Tag and sets DialogResult. The attempts field carries the post count across clicks
 * for the life of the window.
 */
using NLog;
using NLog.LayoutRenderers;
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VallaZa.Wpf.Common.WebAPI;

namespace VallaZa.Wpf.Common.ActivationService
{
    /// <summary>
    /// Interaction logic for ActivateWindow.xaml
    /// </summary>
    public partial class ActivateWindow : Window
    {
        ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Counts activation posts that returned without throwing; it starts at zero for each new
        /// window.
        /// </summary>
        int attempts;
        public ActivateWindow(bool CanCreateTrial)
        {
            InitializeComponent();
            logger.Trace("ActivateWindow()");
            // Borrows the icon of the application's first open window.
            this.Icon = Application.Current.Windows[0].Icon;
            this.tbProduct.Text = this.AssemblyProduct;
            // The trial button is shown only when the caller allows trials; otherwise it is
            // collapsed and takes no layout space.
            this.btnTrial.Visibility = CanCreateTrial ? Visibility.Visible : Visibility.Collapsed;
        }


        public string AssemblyProduct
        {
            get
            {
                // Get all Product attributes on this assembly
                try
                {
                    // If GetEntryAssembly returns null, as in some unmanaged hosts, the
                    // dereference throws; the catch logs it and the property yields an empty
                    // string.
                    object[] attributeObjects = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                    if (attributeObjects.Length == 0)
                        return "";

                    return ((AssemblyProductAttribute)attributeObjects[0]).Product;
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
                return "";
            }
        }

        private void tbKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            logger.Trace("tbKey_TextChanged()");
            // Gives live feedback on the key: an empty box gets the default background, a text
            // that parses as a GUID gets a pale green tint, and anything else gets pale red.
            Guid k = Guid.Empty;
            if (string.IsNullOrEmpty(tbKey.Text))
            {
                this.tbKey.Background = null;
            }
            else if (Guid.TryParse(tbKey.Text, out k))
            {
                this.tbKey.Background = new SolidColorBrush(Color.FromRgb(231, 253, 226));
            }
            else
            {
                this.tbKey.Background = new SolidColorBrush(Color.FromRgb(253, 226, 228));
            }
        }

        private async void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                logger.Trace("btnActivate_Click()");
                btnActivate.IsEnabled = false;
                pbStatus.Visibility = Visibility.Visible;
                await ActivateLicence();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                pbStatus.Visibility = Visibility.Hidden;
                btnActivate.IsEnabled = true;
            }
        }

        private async void btnRequestKey_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                logger.Trace("btnRequestKey_Click()");

                btnRequestKey.IsEnabled = false;
                pbStatus.Visibility = Visibility.Visible;
                await SetupTrial();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                pbStatus.Visibility = Visibility.Hidden;
                btnRequestKey.IsEnabled = true;
            }
        }

        /// <summary>
        /// Email is checked before the key, so only the first problem is shown.
        /// </summary>
        private async Task ActivateLicence()
        {
            logger.Trace("ActivateLicence()");
            // k stays Guid.Empty unless TryParse succeeds, and the final branch is reached only
            // when it has succeeded.
            Guid k = Guid.Empty;
            if (string.IsNullOrEmpty(tbEmail.Text))
            {
                tbMessage.Text = "Email Required";
                tbMessage.Visibility = Visibility.Visible;
            }
            else if (!string.IsNullOrEmpty(tbEmail.Text) && !Guid.TryParse(tbKey.Text, out k))
            {
                tbMessage.Text = "Invalid Key Format";
                tbMessage.Visibility = Visibility.Visible;
            }
            else
            {
                // If the entry assembly has no such attribute, p is null, and reading p.Name below
                // throws before the try, so btnActivate_Click's message box reports it.
                ProductNameAttribute p = Assembly.GetEntryAssembly().GetCustomAttribute(typeof(ProductNameAttribute)) as ProductNameAttribute;
                Version v = Assembly.GetEntryAssembly().GetName().Version;
                Activate av = new Activate()
                {
                    Email = tbEmail.Text,
                    Key = k,
                    ProductName = p.Name,
                    MajorVersion = v.Major,
                    MinorVersion = v.Minor,
                    BuildVersion = v.Build,
                    Fresh = true,
                    MachineName = Environment.MachineName
                };
                try
                {
                    btnActivate.IsEnabled = false;
                    ActivationResults r = await HttpService.HttpPostAsync<ActivationResults>(av, HttpService.endpoint.activate);
                    // Incremented only after the post returns, so a call that throws does not
                    // count.
                    attempts++;
                    // Only Invalid shows the server's message; any other status is taken as
                    // success.
                    if (r.Status == ActivationStatus.Invalid)
                    {
                        tbMessage.Text = r.Message;
                        tbMessage.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // The caller reads the outcome from Tag, where HasExpiry records whether
                        // the server returned an expiry date.
                        this.Tag = new ActivationManager.Activation()
                        {
                            Email = tbEmail.Text,
                            Key = k,
                            ProductName = p.Name,
                            HasExpiry = r.Expiry.HasValue
                        };
                        // Setting DialogResult closes the window when it was opened with
                        // ShowDialog.
                        this.DialogResult = true;
                    }
                }
                catch (Exception ex)
                {
                    // Shows the full exception text, stack trace included, in the message area
                    // instead of a popup.
                    tbMessage.Text = ex.ToString();
                    tbMessage.Visibility = Visibility.Visible;
                }
                finally
                {
                    btnActivate.IsEnabled = true;
                }
                // After the fifth completed post, this message replaces whatever the server
                // returned.
                if(attempts > 4)
                {
                    tbMessage.Text = "Max activation attempts reached. Please contact Fabrikam support.";
                    tbMessage.Visibility = Visibility.Visible;
                    btnActivate.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Name is checked before email, and either failure returns while leaving the form in trial
        /// mode.
        /// </summary>
        private async Task SetupTrial()
        {
            logger.Trace("SetupTrial()");
            if (string.IsNullOrEmpty(tbName.Text))
            {
                tbMessage.Text = "Name Required";
                tbMessage.Visibility = Visibility.Visible;
                return;
            }
            if (string.IsNullOrEmpty(tbEmail.Text))
            {
                tbMessage.Text = "Email Required";
                tbMessage.Visibility = Visibility.Visible;
                return;

            }
            // As in ActivateLicence, a missing ProductNameAttribute makes p null; here the
            // exception reaches btnRequestKey_Click's message box.
            ProductNameAttribute p = Assembly.GetEntryAssembly().GetCustomAttribute(typeof(ProductNameAttribute)) as ProductNameAttribute;

            TrialRequest tr = new TrialRequest()
            {
                Email = tbEmail.Text,
                Name = tbName.Text,
                Product = p.Name
            };
            string s = await HttpService.HttpPostAsync<string>(tr, HttpService.endpoint.trial);
            // Writing the key fires tbKey_TextChanged, so the box is coloured by whether the
            // returned string parses as a GUID.
            this.tbKey.Text = s;
            // Reverses btnTrial_Click's layout: the form returns to activation mode with the key
            // filled in, and the user still has to press Activate.
            this.hcName.Visibility = Visibility.Collapsed;
            this.hcKey.Visibility = Visibility.Visible;
            this.btnTrial.Visibility = Visibility.Collapsed;
            this.tbKey.IsEnabled = true;
            this.gb.Header = "Activate Licence";
            this.tbMessage.Text = "";
            this.tbMessage.Visibility = Visibility.Collapsed;
            this.btnRequestKey.Visibility = Visibility.Collapsed;
            this.btnActivate.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Payload posted to the trial endpoint: the product name from the entry assembly plus the
        /// user's name and email.
        /// </summary>
        public class TrialRequest
        {
            public string Product { get; set; }
            public string Name { get; set; }
            public string Email { get; set; }

        }
        /// <summary>
        /// Switches to trial mode, clears any typed key, disables the key box until a trial key
        /// arrives, and moves focus to the name field.
        /// </summary>
        private void btnTrial_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace("btnTrial_Click()");
            this.hcName.Visibility = Visibility.Visible;
            this.hcKey.Visibility = Visibility.Collapsed;
            this.btnTrial.Visibility = Visibility.Collapsed;
            this.tbKey.IsEnabled = false;
            this.gb.Header = "Setup Trial";
            this.tbMessage.Text = "";
            this.tbMessage.Visibility = Visibility.Collapsed;
            this.tbKey.Text = "";
            this.btnRequestKey.Visibility = Visibility.Visible;
            this.btnActivate.Visibility = Visibility.Collapsed;
            tbName.Focus();
        }
    }
}
