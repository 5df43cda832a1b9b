/*
 * Checks at startup that the running product is activated, using an encrypted token stored per
 * product on the machine. StartAsync loads the token, or asks the user for one through the
 * activation window, and stores it in the static Current. Unless the token skips activation, it
 * posts the key, email, version and machine details through HttpService and reacts to the returned
 * status. Activation writes and reads the token through Cryptography, and OpenActivationWindow
 * saves any token the user enters. On a cancel, an unknown status or an error, the application is
 * asked to shut down.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using VallaZa.Wpf.Common.ActivationService;
using VallaZa.Wpf.Common.Controls;
using VallaZa.Wpf.Common.WebAPI;

namespace VallaZa.Wpf.Common
{
    public class ActivationManager
    {
        private static Logger logger= LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Returns true when startup may go on. It returns false after a cancelled window, a server
        /// error or an unknown status, and most of those paths also call
        /// Application.Current.Shutdown.
        /// </summary>
        public static async Task<bool> StartAsync(Window owner){

            logger.Trace("Starting Activation");
            
            // The product attribute's Name selects the folder the token is loaded from.
            ProductNameAttribute att = Assembly.GetEntryAssembly().GetCustomAttribute<ProductNameAttribute>();
            if (att == null)
                throw new Exception("Product Name not Defined");

            bool found = false;

            logger.Trace("Activation Loading");
            Activation token = Activation.Load(att.Name , out found);
            
            bool IsTrial = false;
            // With no readable token, the window opens empty and allows a trial. Closing it
            // without a result shuts the app down.
            if (token == null)
            {
                IsTrial = false;

                logger.Trace("Open Activation Window");
                token = OpenActivationWindow(null, false, true);

                if (token == null)
                {
                    Application.Current.Shutdown();
                    return false;
                }
            }

            // Current is set before the server check, so a token that then fails to validate is
            // still left in Current.
            Current = token;

            // A token flagged SkipActivation is accepted with no server call.
            if (token.SkipActivation) { 
                logger.Trace("Skiping Activation");
                return true;
            }

            if (IsTrial == false)
            {
                logger.Trace("Loading Version");
                var version = Assembly.GetEntryAssembly().GetName().Version;

                VallaZa.Wpf.Common.WebAPI.Activate activateRequest = new VallaZa.Wpf.Common.WebAPI.Activate()
                {
                    Email = token.Email,
                    Key = token.Key,
                    ProductName = token.ProductName,
                    MajorVersion = version.Major,
                    MinorVersion = version.Minor,
                    BuildVersion = version.Build,
                    MachineName = Environment.MachineName,
                    Username = $"{Environment.UserDomainName}\\{Environment.UserName}"
                };

                ActivationResults results = null;

                try
                {
                    logger.Trace("Connecting to Activation Server");
                    // HttpPostAsync throws on a non-success HTTP code or when the server reports
                    // failure, so both arrive in the catch below.
                    results = await HttpService.HttpPostAsync<ActivationResults>(activateRequest, HttpService.endpoint.activate);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    // Shutdown returns at once, and results stays null, so the method goes on to
                    // the else branch and returns false.
                    Shutdown(owner, "Activation Error", "The Activation server had an issue.  Please try again later.");
                }

                if (results != null)
                {
                    // Only Valid and Invalid are handled. Any other status shows an error and
                    // requests shutdown.
                    switch (results.Status)
                    {
                        case ActivationStatus.Valid:
                            logger.Trace("Valid Activation");

                            //messages take precidence
                            if (!string.IsNullOrEmpty(results.Message))
                            {
                                logger.Trace(results.Message);
                                Dialog.Open(owner, "Notification", results.Message);
                            }
                            else if (results.Expiry.HasValue)
                            {
                                //expiration countdown
                                var time = results.Expiry.Value - DateTime.UtcNow;
                                if (time.Days > 0)
                                    Dialog.Open(owner, "Trial", $"This trial expires in {time.Days} days");
                                else
                                    Dialog.Open(owner, "Trial", $"This trial expires today");
                            }
                            return true;
                        case ActivationStatus.Invalid:
                            logger.Trace("Invalid Activation, Open Activation Window");
                            // The window is pre-filled from the rejected token, shows the server's
                            // message and offers no trial. A token entered here is saved and
                            // accepted with no second server check.
                            token = OpenActivationWindow(token, false, false, results.Message);
                            if (token == null)
                            {
                                Application.Current.Shutdown();
                                return false;
                            }
                            Current = token;
                            return true;
                    }
                    logger.Trace("unknown response");
                    ActivationManager.Shutdown(owner, "Error", "unknown response");
                }
                else
                    logger.Trace("No response from server");
            }

            return false;
        }
        /// <summary>
        /// Holds the token accepted at startup for the rest of the application. StartAsync sets it.
        /// </summary>
        public static Activation Current = null;



        /// <summary>
        /// Returns the saved token when the user confirms. On cancel it returns null, or the
        /// original token if PassOrigionalAsResultIfNoChange is true. The window must put an
        /// Activation in its Tag before closing with a true result.
        /// </summary>
        public static Activation OpenActivationWindow(Activation origional, bool PassOrigionalAsResultIfNoChange, bool CanCreateTrial, string errormsg = "")
        {
            ActivateWindow activateWindow = new ActivateWindow(CanCreateTrial);
            // The owner is the first open application window, so at least one window must exist
            // when this is called.
            activateWindow.Owner = Application.Current.Windows[0];
            activateWindow.tbMessage.Text = errormsg;
            if (origional != null)
            {
                activateWindow.tbEmail.Text = origional.Email;
                // The key is shown as an upper-case GUID string.
                activateWindow.tbKey.Text = origional.Key.ToString().ToUpper();
            }

            activateWindow.Title = "Activate: " + ActivationManager.AssemblyProduct;
            if (activateWindow.ShowDialog().GetValueOrDefault())
            {
                Activation token = activateWindow.Tag as Activation;
                // Saving here means any confirmed token is on disk before a caller sees it.
                token.Save();

                return token;
            }
            else
            {
                if (PassOrigionalAsResultIfNoChange)
                    return origional;
            }

            return null;
        }


        public static string AssemblyProduct
        {
            get
            {
                // Uses the entry assembly's product name unless it is missing or empty. Otherwise
                // it uses the executing assembly's file name, so a CodeBase ending in Foo.dll
                // gives "Foo".
                object[] attributes = System.Reflection.Assembly.GetEntryAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false);
                if (attributes.Length > 0)
                {
                    System.Reflection.AssemblyProductAttribute titleAttribute = (System.Reflection.AssemblyProductAttribute)attributes[0];
                    if (titleAttribute.Product != "")
                        return titleAttribute.Product;
                }
                return System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        /// <summary>
        /// Shows the message first, then requests shutdown. Shutdown does not stop the calling
        /// method, so callers must return themselves.
        /// </summary>
        public static void Shutdown(Window owner, string title, string message)
        {
            Dialog.Open(owner, title, message);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Stored as XML, encrypted, under
        /// CommonApplicationData\VallaZa\&lt;ProductName&gt;\Activation.data. XmlSerializer needs
        /// the public parameterless constructor and public read/write properties.
        /// </summary>
        public class Activation
        {
            public Guid Key { get; set; }
            public string Email { get; set; }
            public string ProductName { get; set; }
            public bool SkipActivation { get; set; }

            public bool HasExpiry { get; set; }

            /// <summary>
            /// found is set true as soon as the file exists, so a file that cannot be decrypted or
            /// deserialized yields null with found still true. Every exception is swallowed into
            /// that null result.
            /// </summary>
            public static Activation Load(string ProductName, out bool found)
            {
                found = false;
                try
                {
                    FileInfo fi = new FileInfo(System.IO.Path.Combine(
                        System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        "VallaZa",
                        ProductName,
                        "Activation.data"));
                    if (fi.Exists)
                    {
                        found = true;
                        using (var fileStream = fi.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // The file holds a 16-byte entropy prefix followed by the protected
                            // XML. DecryptDataFromStream splits and unprotects them.
                            var memoryStream = new MemoryStream(Cryptography.DecryptDataFromStream(fileStream));
                            XmlSerializer xmlSerializer = new XmlSerializer(typeof(Activation));
                            return (Activation)xmlSerializer.Deserialize(memoryStream);
                        }
                    }
                }
                catch { }//if any issues just return default
                return null;
            }

            /// <summary>
            /// The path comes from this token's own ProductName, so Load finds the file only when
            /// called with the same name.
            /// </summary>
            public void Save()
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Activation));
                FileInfo fi = new FileInfo(System.IO.Path.Combine(
                    System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "VallaZa",
                    ProductName,
                    "Activation.data"));

                if (!fi.Directory.Exists)
                    fi.Directory.Create();

                var memoryStream = new MemoryStream();
                xmlSerializer.Serialize(memoryStream, this);

                // FileMode.Create truncates any earlier token, and each save writes fresh entropy.
                using (var fileStream = fi.Open(FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    Cryptography.EncryptDataToStream(memoryStream.ToArray(),fileStream);
                }
            }
        }
    }

    /// <summary>
    /// Posts JSON requests to the activation service and unwraps its response envelope. The static
    /// constructor fixes the base address once for all calls.
    /// </summary>
    public class HttpService
    {
        static readonly string server;
        static HttpService()
        {
                server =  "https://activation.example/api/";
        }

        /// <summary>
        /// The member name is appended to the base address as the request path, so renaming a
        /// member changes the URL it calls.
        /// </summary>
        public enum endpoint
        {
            activate,
            trial,
            errorreport
        }

        /// <summary>
        ///  Shared HTTP Post request that returns a json formatted property 
        /// </summary>
        /// <typeparam name="T">Object you expect returned by the service</typeparam>
        /// <param name="inputObject">Object you send to the service</param>
        /// <param name="urlSuffix">Name of the service method you wish to call</param>
        public static async Task<T> HttpPostAsync<T>(object inputObject, endpoint urlSuffix)
        {
            var client = new HttpClient();
            // Null properties are left out of the JSON body.
            var content = new StringContent(JsonConvert.SerializeObject(inputObject, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), UTF8Encoding.UTF8, "application/json");
            // ConfigureAwait(false) lets the rest of this method run off the UI thread. Callers
            // that await it still resume on their own context.
            var responseMessage = await client.PostAsync(server + urlSuffix.ToString(), content).ConfigureAwait(false);
            var responseString = await responseMessage.Content.ReadAsStringAsync();

            if (responseMessage.IsSuccessStatusCode)
            {
                // The body is parsed twice: first as the plain envelope to read IsSucess, then as
                // ApiResponse<T> for the typed Result. On failure, the Result read as a string
                // becomes the exception message.
                if (JsonConvert.DeserializeObject<WebAPI.ApiResponse>(responseString).IsSucess)
                    return JsonConvert.DeserializeObject<WebAPI.ApiResponse<T>>(responseString).Result;
                else
                    throw new Exception(JsonConvert.DeserializeObject<WebAPI.ApiResponse<string>>(responseString).Result);
            }
            else
                throw new Exception(responseString);
        }

    }
}
