/*
 * Requests ads over HTTP, either once or on a repeating timer, and hands each result to the app
 * through two events. GetAd or GetInterstitialAd clears old image files and calls getAdFile, which
 * builds a query string from the targeting properties and asks DataAccess for the XML reply.
 * DataAccess_NewFileAvailable parses that reply into the underscore fields and, for image ads,
 * asks DataAccess again for the image. myDataAccess_NewAdImageAvailable saves the image bytes to
 * isolated storage, and processReturnedImage loads them into AdImage on the UI thread. The
 * handlers read each reply through the public returnStream, returnContentType and errorMessage
 * fields, because this instance is passed to every DataAccess call. notifyUser raises
 * NewAdAvailable or GetAdError, requests the tracking beacons and restarts the paused timer unless
 * the request was interstitial.
 */
using System;
using System.Windows;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Device.Location;
using System.Threading;
using System.Text;
using System.Globalization;
using System.Security.Cryptography;

namespace SOMAWP8
{
    /// <summary>
    /// Holds the request settings and the last parsed reply in one set of fields, so one instance
    /// works on one ad at a time; getAdFile resets the reply fields before each request. Dispose
    /// stops the timer and the location watcher.
    /// </summary>
    public class SomaAd : IDisposable
    {
        /// <summary>
        /// Server error numbers. The handlers report their own failures as the string "108", the
        /// value of Communications_Error, through ErrorCode and GetAdError.
        /// </summary>
        public enum ErrorCodes
        {
            No_Ad_Available = 42,
            Missing_Parameters = 84,
            User_ID_Invalid = 101,
            Unknown_Publisher_Id = 106,
            Various_Errors = 107,
            Communications_Error = 108,
        }
        /// <summary>
        /// Chooses the format parameter in getAdFile: all, img, txt and richmedia are sent as
        /// format=all, IMG, txt and richmedia.
        /// </summary>
        public enum FormatRequested
        {
            all = 0,
            img = 1,
            txt = 2,
            richmedia = 3,

        }
        /// <summary>
        /// Held while old image files are pruned and the new image is written in
        /// myDataAccess_NewAdImageAvailable.
        /// </summary>
        private object lockIso = new object();
        /// <summary>
        /// Held while the XML reply is parsed into the shared reply fields.
        /// </summary>
        private object lockXml = new object();
        public delegate void OnNewAdAvailable(object sender, EventArgs e);
        /// <summary>
        /// Raised through the Dispatcher after a reply without error status; the sender is a fresh
        /// object, not this instance.
        /// </summary>
        public event OnNewAdAvailable NewAdAvailable;
        public delegate void OnGetAdError(object sender, string ErrorCode, string ErrorDescription);
        /// <summary>
        /// Raised through the Dispatcher with the code and description as strings, for example
        /// "108" and "Invalid XML was retrieved".
        /// </summary>
        public event OnGetAdError GetAdError;

        /// <summary>
        /// class to provide ad serving from the Ralvato Soma ad server.
        /// </summary>

        private DataAccess myDataAccess;
        /// <summary>
        /// Counts image replies whose suffix is neither jpg nor png; processReturnedImage
        /// increments it instead of loading those images into AdImage.
        /// </summary>
        public int gifImageCount = 0;
        /// <summary>
        /// Created by GetAd, paused at each tick and restarted by notifyUser, so the next timed
        /// request waits until the current ad has been handled. Null before GetAd and after
        /// Dispose.
        /// </summary>
        private System.Threading.Timer getAdLoop;
        /// <summary>
        /// True only while a GetInterstitialAd request is in progress; notifyUser clears it and
        /// skips restarting the timer.
        /// </summary>
        private bool interstitialAd = false;

        // variables for SOMA Ad call
        private int _adspace = 0;
        private int _pub = 0;
        private int _age = 0;
        /// <summary>
        /// Holds only "m", "f" or null, because the Gender setter ignores any other value.
        /// </summary>
        private string _gender;
        private string _kws;
        private string _qs;
        private string _city;
        private string _country;
        private string _countrycode;
        private string _state;
        private string _zip;
        /// <summary>
        /// Latitude and longitude joined by an encoded comma, set by MyStatusChanged or the Gps
        /// property, and sent without further escaping.
        /// </summary>
        private string _gps;
        /// <summary>
        /// Default ad size of 480 by 80, sent as the width and height parameters.
        /// </summary>
        private int _adSpaceHeight = 80;
        private int _adSpaceWidth = 480;
        private string _adType = "image";
        private string _link;
        private string _adText;
        /// <summary>
        /// Created once in the constructor and refilled through SetSource for each jpg or png ad,
        /// not replaced.
        /// </summary>
        private BitmapImage _adImage;
        private string _status;
        private string _id;
        private string _adId;
        private string _logId;
        private string _validStart;
        private string _validEnd;
        private string _validMax;
        private string _actionTarget;
        private string _actionType;
        private string _actionAcc;
        private string _mediaData;
        /// <summary>
        /// Public because this instance is passed to DataAccess. An empty errorMessage1 counts as a
        /// successful fetch, and the value NotFound stops a failed image fetch from being logged.
        /// </summary>
        public string errorMessage1 = "";
        public string errorMessage2 = "";
        public string errorMessage3 = "";
        /// <summary>
        /// Tracking URLs from the last reply; cleared at each request and requested one by one in
        /// notifyUser.
        /// </summary>
        private List<string> beacons;
        /// <summary>
        /// Body and content type of the last DataAccess fetch, read by both callbacks.
        /// </summary>
        public Stream returnStream;
        public string returnContentType;
        private string _errorCode;
        private string _errorDescription;
        private int _adInterval = 60000;  // min and default value for the getAd call
        private bool _debug = false;
        /// <summary>
        /// Set to false before an image is written and to true once its copy to isolated storage
        /// has finished.
        /// </summary>
        private bool _imageOK = false;

        // parameters for Soma calls
        private bool _locationUseOK = true;
        private bool _modifyRM = false;
        private bool _coppa = false;
        /// <summary>
        /// Copy of returnContentType, taken in processReturnedImage on the UI thread.
        /// </summary>
        private string _returnContentType = "";
        private FormatRequested _format = FormatRequested.img;
        /// <summary>
        /// Prefix of every stored image file. Files are named prefix, running number, dot and
        /// suffix, for example adImage7.png.
        /// </summary>
        private string adImageFileName = "adImage";
        /// <summary>
        /// Full isolated storage path of the newest image file, exposed through AdImageFileName.
        /// </summary>
        private string _adImageFileName;
        /// <summary>
        /// jpg, png or gif, chosen from the content type and exposed through ContentType.
        /// </summary>
        private string _adImageFileNameSuffix;
        private GeoCoordinateWatcher watcher;
        /// <summary>
        /// Readable text for the last location status; this class only writes it.
        /// </summary>
        private string geoStatus;
        /// <summary>
        /// Sent as the portrait parameter and chooses the interstitial dimension; true by default.
        /// </summary>
        private bool _portrait = true;
        /// <summary>
        /// Hex form of a SHA-256 hash of the construction time, sent as session with every request
        /// from this instance.
        /// </summary>
        private string _session = null;
        /// <summary>
        /// Count and last value of content types that matched no known image type and were
        /// therefore saved as png.
        /// </summary>
        private int unknownContentTypeCounter = 0;
        private string unknownContentType = "";
        /// <summary>
        /// Instantiate a Soma Ad class and return it (used for getting ads from Ralvato's SOMA ad server
        /// </summary>
        public SomaAd()
        {
            // Sets up Globals first, because the request and storage code reads Globals.appPath,
            // HttpUrl, client, mySettings and adImageCount.
            Globals.InitializeGlobals(this);

            myDataAccess = new DataAccess();
            _adImage = new BitmapImage();
            beacons = new List<string>();
            // Each hash byte is written as uppercase hex without zero padding, so 0x0F gives "F"
            // and 0xAB gives "AB". The 32-byte hash therefore yields an id of 32 to 64 characters.
            SHA256Managed SHA = new SHA256Managed();
            byte[] hash = SHA.ComputeHash(Encoding.UTF8.GetBytes(DateTime.UtcNow.ToString()));
            StringBuilder Hex = new StringBuilder();
            foreach (byte B in hash)
            {
                Hex.Append(string.Format("{0:X}", B));
            }
            _session = Hex.ToString();
            // _locationUseOK still holds its initial true here, because no setter can run before
            // the constructor, so every instance starts the watcher. Setting LocationUseOK to
            // false later only keeps gps out of the request.
            if (_locationUseOK)
            {
                watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.Default);
                // MovementThreshold is measured in metres.
                watcher.MovementThreshold = 20;
                watcher.StatusChanged += watcher_StatusChanged;
                watcher.Start();
            }

        }
        void watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {

            // Status changes are handled on the UI thread through the Dispatcher.
            Deployment.Current.Dispatcher.BeginInvoke(() => MyStatusChanged(e));

        }

        private void MyStatusChanged(GeoPositionStatusChangedEventArgs e)
        {
            // Every status except Ready only updates geoStatus. Ready reads one position and stops
            // the watcher, which nothing here starts again.
            switch (e.Status)
            {
                case GeoPositionStatus.Disabled:
                    // The Location Service is disabled or unsupported.
                    // Check to see whether the user has disabled the Location Service.
                    if (watcher.Permission == GeoPositionPermission.Denied)
                    {
                        // The user has disabled the Location Service on their device.
                        geoStatus = "you have disabled the Location Service on your device.";
                    }
                    else
                    {
                        geoStatus = "location is not functioning on this device";
                    }
                    break;

                case GeoPositionStatus.Initializing:
                    // The Location Service is initializing.
                    geoStatus = "location is initializing";
                    break;

                case GeoPositionStatus.NoData:
                    // The Location Service is working, but it cannot get location data.
                    geoStatus = "Location data is not available.";
                    break;

                case GeoPositionStatus.Ready:
                    // The Location Service is working and is receiving location data.
                    geoStatus = "Location data is available.";
                    GeoCoordinate c = watcher.Position.Location;
                    // "%2C" is a URL-encoded comma. For example, 47.6 and -122.3 give
                    // "47.6%2C-122.3", with a dot whatever the phone's culture.
                    _gps = c.Latitude.ToString(CultureInfo.InvariantCulture) + "%2C" + c.Longitude.ToString(CultureInfo.InvariantCulture);
                    // Stopping at the first position means all later requests reuse that one
                    // reading.
                    watcher.Stop();
                    break;
            }
        }

        public int Adspace
        {
            get { return _adspace; }
            set { _adspace = value; }
        }
        public int Pub
        {
            get { return _pub; }
            set { _pub = value; }
        }
        public int AdSpaceHeight
        {
            get { return _adSpaceHeight; }
            set { _adSpaceHeight = value; }
        }
        public int AdSpaceWidth
        {
            get { return _adSpaceWidth; }
            set { _adSpaceWidth = value; }
        }
        public int AdInterval
        {
            get { return _adInterval; }
            // Clamped to at least 60000 ms: 30000 becomes 60000 and 90000 stays 90000. notifyUser
            // reads the current value whenever it restarts the timer.
            set { if (value > 60000) { _adInterval = value; } else { _adInterval = 60000; } }
        }
        public bool LocationUseOK
        {
            get { return _locationUseOK; }
            set { _locationUseOK = value; }
        }
        public bool Debug
        {
            get { return _debug; }
            set { _debug = value; }
        }
        public FormatRequested Format
        {
            get { return _format; }
            set { _format = value; }
        }
        public bool ModifyRM
        {
            get { return _modifyRM; }
            set { _modifyRM = value; }
        }
        public bool Coppa
        {
            get { return _coppa; }
            set { _coppa = value; }
        }

        public int Age
        {
            get { return _age; }
            set { _age = value; }
        }
        public string Gender
        {
            get { return _gender; }
            // Only "m" or "f" is stored, so "M" or "x" leaves the previous value in place.
            set { if (value == "m" || value == "f") { _gender = value; } }
        }
        public string Kws
        {
            get { return _kws; }
            set { _kws = value; }
        }
        public string Qs
        {
            get { return _qs; }
            set { _qs = value; }
        }
        public string City
        {
            get { return _city; }
            set { _city = value; }
        }
        public string Country
        {
            get { return _country; }
            set { _country = value; }
        }
        public string Countrycode
        {
            get { return _countrycode; }
            set { _countrycode = value; }
        }
        public string State
        {
            get { return _state; }
            set { _state = value; }
        }
        public string Zip
        {
            get { return _zip; }
            set { _zip = value; }
        }
        public string Gps
        {
            get { return _gps; }
            set { _gps = value; }
        }
        /// <summary>
        /// Uri reads and writes the target attribute of the last ad's action element. AdImageUri is
        /// its link element, which serves as the image URL for IMG ads.
        /// </summary>
        public string Uri
        {
            get { return _actionTarget; }
            set { _actionTarget = value; }
        }
        public string AdImageUri
        {
            get { return _link; }
            set { _link = value; }
        }
        public string MediaData
        {
            get { return _mediaData; }
            set { _mediaData = value; }
        }
        public string AdType
        {
            get { return _adType; }
            set { _adType = value; }
        }
        public string AdText
        {
            get { return _adText; }
            set { _adText = value; }
        }
        public BitmapImage AdImage
        {
            get { return _adImage; }
            set { _adImage = value; }
        }
        public string AdImageFileName
        {
            get { return _adImageFileName; }
            set { _adImageFileName = value; }
        }
        public string ContentType
        {
            // Returns the chosen file suffix (jpg, png or gif), not the HTTP content type.
            get { return _adImageFileNameSuffix; }
        }
        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }
        public string ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }
        public string ErrorDescription
        {
            get { return _errorDescription; }
            set { _errorDescription = value; }
        }
        public bool ImageOK
        {
            get { return _imageOK; }
            set { _imageOK = value; }
        }
        /// <summary>
        /// setup a loop to call getAdFile every AdInterval milliseconds.
        /// </summary>
        public void GetAd()
        {
            // Deletes every stored ad image before the first request.
            cleanUpIsoStore();
            object myLock = new object();
            TimerCallback timerCallback = new TimerCallback(adTimer_Tick);
            // A due time of 0 fires the first request at once. Each tick pauses the timer, and
            // notifyUser restarts it with the interval as both delay and period once the ad is
            // handled.
            getAdLoop = new System.Threading.Timer(timerCallback, myLock, 0, _adInterval);
        }
        /// <summary>
        /// if an interstitial ad is requested only one ad is requested and the adTimer is not set for future calls.
        /// </summary>

        public void GetInterstitialAd()
        {
            // The flag makes getAdFile add the full-screen dimension parameters and makes
            // notifyUser skip the timer restart.
            interstitialAd = true;
            cleanUpIsoStore();
            // Runs the request on the caller's thread, unlike timed requests.
            getAdFile();
        }
        /// <summary>
        /// removes stored ad image files from isolated storage.
        /// </summary>

        private void cleanUpIsoStore()
        {
            // GetFileNames returns bare names, so each match is checked against the prefix and
            // joined with appPath again before deletion. Errors inside the try are swallowed, so a
            // failed delete does not stop the request.
            IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
            iso.CreateDirectory(Globals.appPath);
            try
            {
                string name = Globals.appPath + "/" + adImageFileName + "*.*";

                string[] files;
                files = iso.GetFileNames(name);

                foreach (string file in files)
                {
                    // The length test guards the Substring, and a file named exactly adImage is
                    // kept.
                    if (file.Length > adImageFileName.Length)
                    {
                        if (file.Substring(0, adImageFileName.Length) == adImageFileName)
                        {
                            iso.DeleteFile(Globals.appPath + "/" + file);
                        }
                    }
                }
            }
            catch
            {
                // we failed to clean ISO Store
            }
        }


        /// <summary>
        /// called by timer to request an ad from Ralvato SOMA server
        /// </summary>

        private void adTimer_Tick(Object myState)
        {
            // process this ad tick
            if (getAdLoop != null)
            {
                // Pause the timer so no new tick starts while this request and its image download
                // are running; notifyUser restarts it.
                getAdLoop.Change(Timeout.Infinite, Timeout.Infinite);
            }
            else
            {
                // getAdLoop is null after Dispose, so a tick that was already queued does nothing.
                return;
            }

            getAdFile();
        }
        private void getAdFile()
        {
            // Reset the reply fields so values from the previous ad do not carry into this one. A
            // reply without a field leaves it empty, and later checks such as _link ==
            // string.Empty depend on that.
            _status = string.Empty;
            _id = string.Empty;
            _adId = string.Empty;
            _adType = string.Empty;
            _logId = string.Empty;
            _validEnd = string.Empty;
            _validMax = string.Empty;
            _validStart = string.Empty;
            _link = string.Empty;
            _actionAcc = string.Empty;
            _actionTarget = string.Empty;
            _actionType = string.Empty;
            _adText = string.Empty;
            _errorCode = string.Empty;
            _errorDescription = string.Empty;
            beacons.Clear();
            // With Adspace 5, Pub 7 and the default settings the query begins
            // HttpUrl?adspace=5&pub=7&beacon=true&client=...&apiver=413&format=IMG&modifyrm=false&coppa=0.
            StringBuilder requestString = new StringBuilder();

            requestString.Append(Globals.HttpUrl);
            requestString.Append("?adspace=" + _adspace);
            requestString.Append("&pub=" + _pub);
            requestString.Append("&beacon=true");
            requestString.Append("&client=" + Globals.client);
            requestString.Append("&apiver=413");
            if (_format == FormatRequested.all)
            {
                requestString.Append("&format=all");
            }
            else if (_format == FormatRequested.img)
            {
                requestString.Append("&format=IMG");
            }
            else if (_format == FormatRequested.richmedia)
            {
                requestString.Append("&format=richmedia");
            }
            else if (_format == FormatRequested.txt)
            {
                requestString.Append("&format=txt");
            }
            else
            {
                // Any value outside the four names also asks for IMG.
                requestString.Append("&format=IMG");
            }
            if (_modifyRM)
            {
                requestString.Append("&modifyrm=true");
            }
            else
            {
                requestString.Append("&modifyrm=false");
            }
            if (_coppa)
            {
                requestString.Append("&coppa=1");
            }
            else
            {
                requestString.Append("&coppa=0");
            }
            // ownid and msisdnhash are read from Globals.mySettings.
            requestString.Append("&ownid=" + Globals.mySettings.ownId);
            requestString.Append("&response=XML");
            requestString.Append("&height=" + _adSpaceHeight);
            requestString.Append("&width=" + _adSpaceWidth);
            requestString.Append("&msisdnhash=" + Globals.mySettings.phoneNumberHash);
            // Optional targeting is sent only when it is set. Age is sent only when above zero,
            // and strings only when neither null nor empty, with free text percent-encoded.
            if (_age > 0)
            {
                requestString.Append("&age=" + _age.ToString());
            }
            if (_gender != string.Empty && _gender != null)
            {
                requestString.Append("&gender=" + _gender);
            }
            if (_kws != string.Empty && _kws != null)
            {
                requestString.Append("&kws=" + System.Uri.EscapeDataString(_kws));
            }
            if (_qs != string.Empty && _qs != null)
            {
                requestString.Append("&qs=" + System.Uri.EscapeDataString(_qs));
            }
            if (_city != string.Empty && _city != null)
            {
                requestString.Append("&city=" + System.Uri.EscapeDataString(_city));
            }
            if (_country != string.Empty && _country != null)
            {
                requestString.Append("&country=" + System.Uri.EscapeDataString(_country));
            }
            if (_countrycode != string.Empty && _countrycode != null)
            {
                requestString.Append("&countrycode=" + System.Uri.EscapeDataString(_countrycode));
            }
            // gps is the only field gated by LocationUseOK. It is sent as stored, because
            // MyStatusChanged already encodes its comma.
            if (_gps != string.Empty && _gps != null && _locationUseOK)
            {
                requestString.Append("&gps=" + _gps);
            }
            if (_state != string.Empty && _state != null)
            {
                requestString.Append("&state=" + System.Uri.EscapeDataString(_state));
            }
            if (_zip != string.Empty && _zip != null)
            {
                requestString.Append("&zip=" + System.Uri.EscapeDataString(_zip));
            }
            // bool.ToString gives "True" or "False" with a capital letter.
            requestString.Append("&portrait=" + _portrait.ToString());
            requestString.Append("&session=" + _session);
            requestString.Append("&adcount=1");
            // Interstitial requests ask for a fixed full-screen size, 320x480 in portrait and
            // 480x320 otherwise, together with dimensionstrict=true.
            if (interstitialAd)
            {
                if(_portrait)
                {
                    requestString.Append("&dimension=full_320x480");
                }
                else
                {
                    requestString.Append("&dimension=full_480x320");
                }
                requestString.Append("&dimensionstrict=true");
            }

            // Subscribe before making the call. The handler removes itself first thing, which
            // leaves the event free for the image fetch that follows.
            myDataAccess.NewFileAvailable += new DataAccess.OnFileAvailable(DataAccess_NewFileAvailable);
            myDataAccess.GetFileAsync(requestString.ToString(), this);
            // Logs an error if errorMessage1 is already set when GetFileAsync returns; the
            // callback checks it again.
            if (errorMessage1 != "")
            {
                ErrorLog.PutError("GetAd adImage XML failed", errorMessage1, errorMessage2, errorMessage3, this);
            }
        }

        private void DataAccess_NewFileAvailable()
        {
            // Unsubscribe first, so that once the image fetch below subscribes its own handler,
            // this handler does not also run for the image.
            myDataAccess.NewFileAvailable -= new DataAccess.OnFileAvailable(DataAccess_NewFileAvailable);
            XDocument document = null;
            try
            {
                lock (lockXml)
                {
                    // The reply is parsed only when no error message is set and the stream holds
                    // more than 100 bytes. A shorter or null stream parses nothing and leaves
                    // _adType empty, so the request ends in the unknown type branch with error
                    // 108.
                    if (errorMessage1 == "")
                    {
                        if (returnStream != null)
                        {
                            if (returnStream.Length > 100)
                            {
                                document = XDocument.Load(returnStream, LoadOptions.PreserveWhitespace);
                                if (document != null)
                                {
                                    XElement xroot = document.Root;
                                    // Expected layout: a root holding status, error (code, desc),
                                    // user (id) and ads. Each ad has id and type attributes and
                                    // log-id, valid, mediadata, link, action, adtext and beacons
                                    // children. Other elements are skipped.
                                    IEnumerable<XElement> children = xroot.Elements();

                                    foreach (XElement child in children)
                                    {
                                        if (child.Name.LocalName == "status")
                                        {
                                            _status = child.Value;
                                        }
                                        else if (child.Name.LocalName == "error")
                                        {
                                            IEnumerable<XElement> p_children = child.Elements();
                                            foreach (XElement p_child in p_children)
                                            {
                                                if (p_child.Name.LocalName == "code")
                                                {
                                                    _errorCode = p_child.Value;
                                                }
                                                else if (p_child.Name.LocalName == "desc")
                                                {
                                                    _errorDescription = p_child.Value;
                                                }
                                            }
                                        }
                                        else if (child.Name.LocalName == "user")
                                        {
                                            IEnumerable<XElement> p_children = child.Elements();
                                            foreach (XElement p_child in p_children)
                                            {
                                                if (p_child.Name.LocalName == "id")
                                                {
                                                    _id = p_child.Value;
                                                }
                                            }
                                        }
                                        else if (child.Name.LocalName == "ads")
                                        {
                                            IEnumerable<XElement> p_children = child.Elements();
                                            foreach (XElement p_child in p_children)
                                            {
                                                // When several ad elements arrive, each overwrites
                                                // the fields set by the one before it, while the
                                                // beacons of all of them accumulate.
                                                if (p_child.Name.LocalName == "ad")
                                                {
                                                    IEnumerable<XAttribute> pa_children = p_child.Attributes();
                                                    foreach (XAttribute pa_child in pa_children)
                                                    {
                                                        if (pa_child.Name.LocalName == "id")
                                                        {
                                                            _adId = pa_child.Value;
                                                        }
                                                        else if (pa_child.Name.LocalName == "type")
                                                        {
                                                            _adType = pa_child.Value;
                                                        }
                                                    }
                                                    IEnumerable<XElement> pp_children = p_child.Elements();
                                                    foreach (XElement pep_children in pp_children)
                                                    {
                                                        if (pep_children.Name.LocalName == "log-id")
                                                        {
                                                            _logId = pep_children.Value;
                                                        }
                                                        else if (pep_children.Name.LocalName == "valid")
                                                        {
                                                            IEnumerable<XAttribute> pea_children = pep_children.Attributes();
                                                            foreach (XAttribute pea_child in pea_children)
                                                            {
                                                                if (pea_child.Name.LocalName == "start")
                                                                {
                                                                    _validStart = pea_child.Value;
                                                                }
                                                                else if (pea_child.Name.LocalName == "end")
                                                                {
                                                                    _validEnd = pea_child.Value;
                                                                }
                                                                else if (pea_child.Name.LocalName == "max")
                                                                {
                                                                    _validMax = pea_child.Value;
                                                                }
                                                            }
                                                        }
                                                        else if (pep_children.Name.LocalName == "mediadata")
                                                        {
                                                            _mediaData = pep_children.Value;
                                                        }
                                                        else if (pep_children.Name.LocalName == "link")
                                                        {
                                                            // For IMG ads this link is the image URL fetched
                                                            // next.
                                                            _link = pep_children.Value;                                                            
                                                        }
                                                        else if (pep_children.Name.LocalName == "action")
                                                        {
                                                            IEnumerable<XAttribute> pea_children = pep_children.Attributes();
                                                            foreach (XAttribute pea_child in pea_children)
                                                            {
                                                                if (pea_child.Name.LocalName == "target")
                                                                {
                                                                    _actionTarget = pea_child.Value;
                                                                }
                                                                else if (pea_child.Name.LocalName == "type")
                                                                {
                                                                    _actionType = pea_child.Value;
                                                                }
                                                                else if (pea_child.Name.LocalName == "acc")
                                                                {
                                                                    _actionAcc = pea_child.Value;
                                                                }
                                                            }
                                                        }
                                                        else if (pep_children.Name.LocalName == "adtext")
                                                        {
                                                            _adText = pep_children.Value;
                                                        }
                                                        else if (pep_children.Name.LocalName == "beacons")
                                                        {
                                                            IEnumerable<XElement> peb_children = pep_children.Elements();
                                                            foreach (XElement peb_child in peb_children)
                                                            {
                                                                if (peb_child.Name.LocalName == "beacon")
                                                                {
                                                                    // Each beacon URL is kept for notifyUser to request.
                                                                    beacons.Add(peb_child.Value);                                                                    
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A failed fetch becomes error status with code 108, and the first message
                        // is appended to the description.
                        ErrorLog.PutError("Error occurred during retrieval of ad XML", errorMessage1, errorMessage2, errorMessage3, this);
                        _status = "error";
                        _errorCode = "108";
                        _errorDescription = "Communications failure retrieving ad: " + errorMessage1;
                    }
                }
            }
            catch (Exception fileException)
            {
                // When parsing got as far as a document, its text replaces the inner exception in
                // the log, showing what failed to parse.
                string Error2 = "";
                if (fileException.InnerException != null)
                {
                    Error2 = fileException.InnerException.ToString();
                }
                if (document != null)
                {
                    Error2 = document.ToString();
                }
                ErrorLog.PutError("Parsing Soma Response XML has failed", fileException.Message, Error2, fileException.StackTrace, this);
                _status = "error";
                _errorCode = "108";
                _errorDescription = "Invalid XML was retrieved";

            }
            // Any error status, whether from the server or set above, goes straight to the user
            // and skips the ad type checks.
            if (_status == "error")
            {
                notifyUser();
                return;
            }
            // Type comparisons are case sensitive, so only IMG, TXT and RICHMEDIA match; img would
            // fall to the unknown type branch.
            if (_adType == "IMG")
            {
                // An image ad without an image link is logged and reported as error 108.
                if (_link == string.Empty)
                {
                    // we will log this error and do our best to do nothing to annoy the user
                    string Error2 = "";
                    if (document != null)
                    {
                        Error2 = document.ToString();
                    }
                    ErrorLog.PutError("no Image url specified in Response XML", "", "", Error2, this);
                    _status = "error";
                    _errorCode = "108";
                    _errorDescription = "No image link in the ad reply";
                    notifyUser();
                }
                else
                {
                    try
                    {
                        // Second fetch on the same DataAccess. myDataAccess_NewAdImageAvailable
                        // reads the image from returnStream and returnContentType.
                        myDataAccess.NewFileAvailable += new DataAccess.OnFileAvailable(myDataAccess_NewAdImageAvailable);
                        myDataAccess.GetFileAsync(_link, this);
                    }
                    catch (Exception notFound)
                    {
                        string Error2 = "";
                        if (notFound.InnerException != null)
                        {
                            Error2 = notFound.InnerException.ToString();
                        }
                        ErrorLog.PutError("HTTP Get for Ad Image failed", notFound.Message, Error2, notFound.StackTrace, this);
                    }
                }
            }
            else if (_adType == "TXT" || _adType == "RICHMEDIA")
            {
                // Text and rich media ads need no download, so listeners are told at once; their
                // content is in AdText and MediaData.
                notifyUser();
            }
            else
            {
                string Error2 = "";
                if (document != null)
                {
                    Error2 = document.ToString();
                }

                // Any other type, including an empty one, is logged together with the document and
                // reported as 108.
                ErrorLog.PutError("Unknown AdType: " + _adType, "", "Response Ignored", Error2, this);
                _status = "error";
                _errorCode = "108";
                _errorDescription = "Unknown ad type from Ralvato:" + _adType;
                notifyUser();
            }
        }
        private void myDataAccess_NewAdImageAvailable()
        {
            try
            {
                // Unsubscribe first, so the next request's XML reply is not handled as an image.
                myDataAccess.NewFileAvailable -= new DataAccess.OnFileAvailable(myDataAccess_NewAdImageAvailable);
                if (errorMessage1 == "")
                {
                    lock (lockIso)
                    {
                        IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
                        Int64 length = returnStream.Length;
                        string name = Globals.appPath + "/" + adImageFileName + "*.*";

                        string[] files;
                        files = iso.GetFileNames(name);

                        // clean out unused ad image files
                        int deleteLessThan = Globals.adImageCount - 10;
                        // Prunes older images. With Globals.adImageCount at 25, deleteLessThan is
                        // 15 and files numbered below 15 are deleted, keeping the ten newest
                        // numbers. The number is the text between the prefix and a four-character
                        // suffix, so adImage12.png gives 12.
                        foreach (String file in files)
                        {
                            if (file.Length > adImageFileName.Length)
                            {
                                if (file.Substring(0, adImageFileName.Length) == adImageFileName)
                                {
                                    int fileNameLength = file.Length - adImageFileName.Length - 4;
                                    // A stored name whose middle part is not a number throws here
                                    // and ends in the catch below as a storage failure.
                                    int fileNameNumber = Convert.ToInt32(file.Substring(adImageFileName.Length, fileNameLength));
                                    if (fileNameNumber < deleteLessThan)
                                    {
                                        iso.DeleteFile(Globals.appPath + "/" + file); 
                                    }
                                }
                            }
                        }

                        _imageOK = false;
                        _adImageFileNameSuffix = "";
                        // The suffix comes from prefix tests run in order, later matches
                        // overwriting earlier ones. image/jpeg or jpeg gives jpg, image/png or png
                        // gives png, and image/gif or gif gives gif. Each length test guards its
                        // Substring.
                        if (returnContentType.Length > 6)
                        {
                            if (returnContentType.Substring(0, 7) == "image/j")
                            {
                                _adImageFileNameSuffix = "jpg";
                            }
                        }
                        if (returnContentType.Length > 3)
                        {
                            if (returnContentType.Substring(0, 4) == "jpeg")
                            {
                                _adImageFileNameSuffix = "jpg";
                            }
                        }
                        if (returnContentType.Length > 8)
                        {
                            if (returnContentType.Substring(0, 9) == "image/png")
                            {
                                _adImageFileNameSuffix = "png";
                            }
                        }
                        if (returnContentType.Length > 2)
                        {
                            if (returnContentType.Substring(0, 3) == "png")
                            {
                                _adImageFileNameSuffix = "png";
                            }
                        }
                        if (returnContentType.Length > 2)
                        {
                            if (returnContentType.Substring(0, 3) == "gif")
                            {
                                _adImageFileNameSuffix = "gif";
                            }
                        }

                        if (returnContentType.Length > 8)
                        {
                            if (returnContentType.Substring(0, 9) == "image/gif")
                            {
                                _adImageFileNameSuffix = "gif";
                            }
                        }

                        // Unrecognised types are saved as png and counted; text/html, for example,
                        // gives a png file.
                        if (_adImageFileNameSuffix == "")
                        {
                            _adImageFileNameSuffix = "png";
                            unknownContentTypeCounter++;
                            unknownContentType = returnContentType;
                        }
                        // With adImageCount at 25 the path is appPath/adImage25.png. The count is
                        // then raised, so the next image gets 26.
                        _adImageFileName = Globals.appPath + "/" + adImageFileName + Globals.adImageCount.ToString() + "." + _adImageFileNameSuffix;

                        Globals.adImageCount++;

                        BinaryReader reader = new BinaryReader(returnStream);

                        // Create the destination file and writer
                        BinaryWriter dest = new BinaryWriter(new IsolatedStorageFileStream(_adImageFileName, FileMode.Create, iso));

                        // Read the source file into a byte array and write it to the destination.
                        byte[] buffer = reader.ReadBytes(1024);
                        // Copies in 1024-byte chunks. ReadBytes returns an empty array at the end
                        // of the stream, which ends the loop.
                        while (buffer.Length > 0)
                        {
                            dest.Write(buffer);
                            buffer = reader.ReadBytes(1024);
                        }
                        dest.Close();
                        reader.Close();
                        iso.Dispose();
                        _imageOK = true;
                        // The image is loaded into AdImage on the UI thread through the
                        // Dispatcher, and listeners are notified from there.
                        Deployment.Current.Dispatcher.BeginInvoke(delegate() { processReturnedImage(_adImageFileName); });
                    }
                }
                else
                {
                    // A missing image is not logged, but is reported like any other failure.
                    if (errorMessage1 != "NotFound")
                        ErrorLog.PutError("Error occurred during retrieval of ad Image", errorMessage1, errorMessage2, errorMessage3, this);

                    // Reported as 108, with the message and the content type in the description.
                    _status = "error";
                    _errorCode = "108";
                    _errorDescription = "Communications failure retrieving the ad image: " + errorMessage1 + " for Content Type: " + returnContentType.ToString();
                    notifyUser();
                }
            }
            catch (Exception fileException)
            {
                // Covers failures while pruning, naming and copying, and reads returnContentType
                // again for the description.
                string Error2 = "";
                if (fileException.InnerException != null)
                {
                    Error2 = fileException.InnerException.ToString();
                }
                ErrorLog.PutError("Saving Ad Image in Isolated Storage failed", fileException.Message, Error2, fileException.StackTrace, this);
                _status = "error";
                _errorCode = "108";
                _errorDescription = "Saving Ad Image in Isolated Storage has failed, " + fileException.Message + " for Content Type: " + returnContentType.ToString();
                notifyUser();

            }
        }
        
        private void processReturnedImage(string myAdImageFilename)
        {
            try
            {
                // Keeps the content type of the image now being shown.
                _returnContentType = returnContentType;
                // Only jpg and png are decoded into AdImage. For a gif the file stays in storage
                // and gifImageCount goes up; listeners are still told of a new ad, and ContentType
                // reports gif.
                if (_adImageFileNameSuffix == "jpg" || _adImageFileNameSuffix == "png")
                {
                    byte[] pix;
                    using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (IsolatedStorageFileStream source = iso.OpenFile(_adImageFileName, FileMode.Open, FileAccess.Read))
                        {
                            // The whole file is read into memory and handed to SetSource as a
                            // MemoryStream, so the storage file is closed while the image is
                            // shown.
                            pix = new byte[source.Length];
                            source.Read(pix, 0, pix.Length);
                            source.Close();
                        }
                    }
                    MemoryStream myStream = new MemoryStream(pix);
                    AdImage.SetSource(myStream);
                }
                else
                {
                    gifImageCount++;
                }
            }
            catch (SystemException systemSetException)
            {
                // SystemException and all other exceptions are logged the same way and marked as
                // 108.
                string Error2 = "";
                if (systemSetException.InnerException != null)
                {
                    Error2 = systemSetException.InnerException.ToString();
                }
                ErrorLog.PutError("Assigning stream from Isolated Storage to adImage has failed", systemSetException.Message, Error2, systemSetException.StackTrace, this);
                _status = "error";
                _errorCode = "108";
                _errorDescription = "Getting Ad Image from Isolated Storage has failed, " + systemSetException.Message;
            }
            catch (Exception setException)
            {
                string Error2 = "";
                if (setException.InnerException != null)
                {
                    Error2 = setException.InnerException.ToString();
                }
                ErrorLog.PutError("Assigning stream from Isolated Storage to adImage has failed", setException.Message, Error2, setException.StackTrace, this);
                _status = "error";
                _errorCode = "108";
                _errorDescription = "Getting Ad Image from Isolated Storage has failed, " + setException.Message;
            }
            finally
            {

                // notifyUser runs in finally, so listeners hear of every loaded image or failure
                // at this point and the timer is restarted.
                notifyUser();
            }
        }
        private void notifyUser()
        {
            try
            {
                // GetAdError is raised only when it has a subscriber and the status is error. With
                // no error subscriber, an error still raises NewAdAvailable, so a listener can
                // check Status.
                if (GetAdError != null && _status == "error")
                {
                    object sender = new object();
                    Deployment.Current.Dispatcher.BeginInvoke(() => GetAdError(sender, _errorCode, _errorDescription));
                }
                else if (NewAdAvailable != null)
                {
                    object sender = new object();
                    EventArgs e = new EventArgs();
                    Deployment.Current.Dispatcher.BeginInvoke(() => NewAdAvailable(sender, e));
                }
                // Beacons are requested after the event is queued, one per URL from the reply,
                // whichever event was raised.
                foreach (string myBeacon in beacons)
                {
                    myDataAccess.GetBeaconAsync(myBeacon, this);
                }
            }
            catch (Exception beaconException)
            {
                string Error2 = "";
                if (beaconException.InnerException != null)
                {
                    Error2 = beaconException.InnerException.ToString();
                }
                ErrorLog.PutError("Notifying User of new ad has failed", beaconException.Message, Error2, beaconException.StackTrace, this);
                // A failure here is logged and recorded in the fields but not reported, because
                // notifying is the step that failed.
                _status = "error";
                _errorCode = "108";
                _errorDescription = "Notifying User of new ad has failed, " + beaconException.Message;

            }
            finally
            {
                // Decides the next request. An interstitial only clears its flag; otherwise the
                // paused timer restarts with the current AdInterval as both delay and period.
                if (interstitialAd)
                {
                    interstitialAd = false;
                }
                else
                {
                    if (getAdLoop != null)
                    {
                        getAdLoop.Change(_adInterval, _adInterval);
                    }
                }
            }
        }
        #region IDisposable Members

        public void Dispose()
        {
            if (getAdLoop != null)
            {
                // Disposing and clearing the timer makes any queued tick return at once.
                getAdLoop.Dispose();
                getAdLoop = null;
            }
            if (watcher != null)
            {
                // The watcher is unhooked and stopped so no status change runs after disposal.
                watcher.StatusChanged -= watcher_StatusChanged;
                watcher.Stop();
            }
            // Globals is released last, once the timer can no longer start a request.
            Globals.Dispose();
        }

        #endregion

    }
}
