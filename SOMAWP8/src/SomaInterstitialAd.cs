/*
 * Wraps a SomaAd to fetch one interstitial ad and show it in a Popup. Properties keep request
 * parameters in private fields, and once a SomaAd exists most of them also pass the new value to
 * it at once. LoadInterstitial creates the SomaAd on first use, copies every cached value onto it
 * and starts a request. When the SomaAd signals, the handler detaches itself and raises AdError or
 * NewAdAvailable according to its status. ShowInterstitial reads the SomaAd's image, so it needs a
 * completed load first, and the shown ad closes through the close button, CloseInterstitial or the
 * page's back key.
 */
using System;
using System.ComponentModel;
using System.Device.Location;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Phone.Tasks;
using System.Net.NetworkInformation;

namespace SOMAWP8
{
    public class SomaInterstitialAd
    {
        // Our enclosing Popup
        private Popup popup;

        // The Control that displays the AdViewer
        private AdViewer adViewer;

        // The SomaAd Ad getter
        private SomaAd somaAd;

        public int adCounter;

        public SomaInterstitialAd()
        {
            // A single Popup serves every showing, and ShowInterstitial puts a fresh AdViewer in
            // as its child each time.
            popup = new Popup();
        }

        // Fields used by properties to set defaults that will be associated with the Ad Request
        private int _adSpaceHeight = 0;
        private int _adSpaceWidth = 0;
        private int _adInterval = 0;
        private string _background = "Theme";
        private int _adspace = 0;
        private int _pub = 0;
        private int _age = 0;
        private string _gender = null;
        private string _kws = null;
        private string _qs = null;
        private string _city = null;
        private string _country = null;
        private string _countrycode = null;
        private string _state = null;
        private string _zip = null;
        private string _gps = null;
        private bool _locationUseOK = true;
        private bool _showErrors = false;
        private bool _debug = false;
        private SomaAd.FormatRequested _format = SomaAd.FormatRequested.img;
        private bool _modifyRM = false;
        private bool _coppa = false;
        
        // Properties to set variables for controlling the AdRequests
        public int Adspace { 
            get { return _adspace; } 
            // Stores the value and, if an earlier LoadInterstitial already created the SomaAd,
            // passes it on at once; otherwise the next LoadInterstitial copies it from the field.
            set { 
                _adspace = value;
                if (somaAd != null) somaAd.Adspace = _adspace;
            } 
        }
        public int Pub { 
            get { return _pub; } 
            set { 
                _pub = value;
                if (somaAd != null) somaAd.Pub = _pub;
            } 
        }
        public int AdSpaceHeight { 
            get { return _adSpaceHeight; } 
            set { 
                _adSpaceHeight = value;
                if (somaAd != null) somaAd.AdSpaceHeight = _adSpaceHeight;
            } 
        }
        public int AdSpaceWidth { 
            get { return _adSpaceWidth; } 
            set { 
                _adSpaceWidth = value;
                if (somaAd != null) somaAd.AdSpaceWidth = _adSpaceWidth;
            } 
        }
        /// <summary>
        /// Unlike the properties above, these setters only store the value, which reaches the
        /// SomaAd at the next LoadInterstitial call.
        /// </summary>
        public bool LocationUseOK { get { return _locationUseOK; } set { _locationUseOK = value; } }
        public bool Debug { get { return _debug; } set { _debug = value; } }
        public SomaAd.FormatRequested Format { get { return _format; } set { _format = value; } }
        public bool ModifyRM { get { return _modifyRM; } set { _modifyRM = value; } }
        public bool Coppa { get { return _coppa; } set { _coppa = value; } }
        public int Age { 
            get { return _age; } 
            set { 
                _age = value;
                if (somaAd != null) somaAd.Age = _age;
            } 
        }
        public string Gender { 
            get { return _gender; } 
            set { 
                // Values other than exactly "m" or "f" are ignored, so setting "M" or null keeps
                // the previous gender instead of clearing it.
                if (value == "m" || value == "f")
                {
                    _gender = value;
                    if (somaAd != null) somaAd.Gender = _gender;
                }
            } 
        }
        public string Kws { 
            get { return _kws; } 
            set { 
                _kws = value;
                if (somaAd != null) somaAd.Kws = _kws;
            } 
        }
        public string Qs { 
            get { return _qs; }
            set { 
                _qs = value;
                if (somaAd != null) somaAd.Qs = _qs;
            } 
        }
        public string City { 
            get { return _city; }
            set { 
                _city = value;
                if (somaAd != null) somaAd.City = _city;
            } 
            }
        public string Country { 
            get { return _country; }
            set { 
                _country = value;
                if (somaAd != null) somaAd.Country = _country;
            } 
        }
        public string Countrycode { 
            get { return _countrycode; }
            set { 
                _countrycode = value;
                if (somaAd != null) somaAd.Countrycode = _countrycode;
            } 
        }
        public string State { 
            get { return _state; }
            set { 
                _state = value;
                if (somaAd != null) somaAd.State = _state;
            } 
        }
        public string Zip { 
            get { return _zip; }
            set { 
                _zip = value;
                if (somaAd != null) somaAd.Zip = _zip;
            } 
        }
        public string Gps { 
            get { return _gps; }
            set { 
                _gps = value;
                if (somaAd != null) somaAd.Gps = _gps;
            } 
        }
        public bool ShowErrors { get { return _showErrors; } set { _showErrors = value; } }
        
        /// <summary>
        /// Subscribers to these events get a new plain object as sender, not this instance.
        /// </summary>
        public delegate void OnAdAvailable(object sender, EventArgs e);
        public event OnAdAvailable NewAdAvailable;
        public delegate void OnAdError(object sender, string ErrorCode, string ErrorDescription);
        public event OnAdError AdError;
        public delegate void OnAdClick(object sender, EventArgs e);
        public event OnAdClick AdClick;

        private object showAdLock = new object();

        /// <summary>
        /// Reuses an existing somaAd. The handler is attached once, however often this is called,
        /// and removes itself when it fires, so each request produces a single callback.
        /// </summary>
        public void LoadInterstitial()
        {

            // The SomaAd is created once and reused by later loads, so values passed on by the
            // property setters stay on it between requests.
            if (somaAd == null) somaAd = new SomaAd();
            somaAd.NewAdAvailable -= new SomaAd.OnNewAdAvailable(somaAd_NewAdAvailable);
            somaAd.NewAdAvailable += new SomaAd.OnNewAdAvailable(somaAd_NewAdAvailable);
            somaAd.Adspace = _adspace;
            somaAd.Pub = _pub;
            somaAd.AdSpaceHeight = _adSpaceHeight;
            somaAd.AdSpaceWidth = _adSpaceWidth;
            somaAd.AdInterval = _adInterval;
            somaAd.Debug = _debug;
            somaAd.LocationUseOK = _locationUseOK;
            somaAd.Format = _format;
            somaAd.ModifyRM = _modifyRM;
            somaAd.Coppa = _coppa;
            // Optional targeting values are passed on only when set: an age of 0 or a null string
            // is skipped, which leaves whatever the SomaAd already holds, such as a city set on an
            // earlier load.
            if (_age != 0) somaAd.Age = _age;
            if (_city != null) somaAd.City = _city;
            if (_country != null) somaAd.Country = _country;
            if (_countrycode != null) somaAd.Countrycode = _countrycode;
            if (_gender != null) somaAd.Gender = _gender;
            if (_gps != null) somaAd.Gps = _gps;
            if (_kws != null) somaAd.Kws = _kws;
            if (_qs != null) somaAd.Qs = _qs;
            if (_state != null) somaAd.State = _state;
            if (_zip != null) somaAd.Zip = _zip;
            // The result arrives later through somaAd_NewAdAvailable, which raises NewAdAvailable
            // or AdError for the caller.
            somaAd.GetInterstitialAd();

        }

        void imageInterstitialAdIMage_Tap(object sender, GestureEventArgs e)
        {
            // AdClick is raised before the browser opens, so a subscriber runs even when the ad
            // has no link.
            if (AdClick != null)
            {
                object senderx = new object();
                EventArgs ex = new EventArgs();
                AdClick.Invoke(senderx, ex);
            }

            // An empty Uri means the ad has no target, so the tap only reports the click.
            if (somaAd.Uri != "")
            {
                WebBrowserTask webBrowserTask = new WebBrowserTask();
                webBrowserTask.Uri = new Uri(somaAd.Uri);
                webBrowserTask.Show();
            }

        }

        void buttonCloseAd_Tap(object sender, GestureEventArgs e)
        {
            CloseInterstitial();
        }

        /// <summary>
        /// Opens the popup with the loaded ad's image; a tap on the image follows the ad, and the
        /// close button or the game page's back key closes it again.
        /// </summary>
        public void ShowInterstitial()
        {
            // A new viewer is built on every call and the tap handlers are attached to it, so each
            // showing has its own image and close button.
            adViewer = new AdViewer();
            adViewer.imageInterstitialAdIMage.Source = somaAd.AdImage;
            adViewer.imageInterstitialAdIMage.Tap += imageInterstitialAdIMage_Tap;
            adViewer.buttonCloseAd.Tap += buttonCloseAd_Tap;
            // The root visual should be a PhoneApplicationFrame showing a PhoneApplicationPage; if
            // either cast fails, the back key is not hooked and only the close button closes the
            // ad.
            var frame = Application.Current.RootVisual as Microsoft.Phone.Controls.PhoneApplicationFrame;
            var page = frame == null ? null : frame.Content as Microsoft.Phone.Controls.PhoneApplicationPage;
            if (page != null)
            {
                // Removing before adding keeps one subscription on the page, however many times
                // the ad is shown.
                page.BackKeyPress -= page_BackKeyPress;
                page.BackKeyPress += page_BackKeyPress;
            }
            this.popup.Child = adViewer;
            this.popup.IsOpen = true;
        }

        public void CloseInterstitial()
        {
            // Only hides the popup; the viewer, the SomaAd and the page's back-key handler all
            // stay in place for a later ShowInterstitial.
            this.popup.IsOpen = false;
        }

        public void Dispose()
        {
            // The handler is detached before the SomaAd is disposed, so this object no longer
            // reacts to its NewAdAvailable event.
            if (somaAd != null)
            {
                somaAd.NewAdAvailable -= somaAd_NewAdAvailable;
                somaAd.Dispose();
            }
        }

        void page_BackKeyPress(object sender, CancelEventArgs e)
        {
            // The back key is used up only while the ad is open, where it closes the ad instead of
            // leaving the page; otherwise navigation goes on as usual.
            if (popup.IsOpen == true)
            {
                e.Cancel = true;
                popup.IsOpen = false;
            }
        }

        void somaAd_NewAdAvailable(object sender, EventArgs e)
        {
            somaAd.NewAdAvailable -= somaAd_NewAdAvailable;
            try
            {
                // A Status of "error" sends the SomaAd's code and description to AdError; any
                // other status counts as a loaded ad that is ready for ShowInterstitial.
                if (somaAd.Status == "error")
                {
                    if (AdError != null)
                    {
                        object senderx = new object();
                        AdError.Invoke(senderx, somaAd.ErrorCode, somaAd.ErrorDescription);
                    }

                }
                else
                {
                    if (NewAdAvailable != null)
                    {
                        object senderx = new object();
                        EventArgs ex = new EventArgs();
                        NewAdAvailable.Invoke(senderx, ex);
                    }
                }
            }
            catch (SystemException ex)
            {
                // Exceptions derived from SystemException, including ones thrown by subscribers'
                // handlers, are logged against the SomaAd and not passed on, while other
                // exceptions propagate.
                ErrorLog.PutError("Failure while displaying ad", ex.Message, ex.StackTrace, "", somaAd);
            }

        }
    }
}
