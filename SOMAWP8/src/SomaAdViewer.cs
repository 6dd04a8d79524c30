/*
 * Shows ads inside a Windows Phone user control, using a SomaAd instance to fetch them. The
 * application sets the targeting and layout properties and then calls StartAds, which copies them
 * into SomaAd, subscribes to its new-ad callback and calls GetAd. Each callback goes to
 * somaAd_NewAdAvailable, which picks a display path. PNG and JPG images go to the Image element.
 * Other images go to an HTML file in isolated storage that the WebBrowser loads. Text ads and
 * errors are built as HTML strings. In popup mode, storyboards slide the ad in, and a one-shot
 * timer slides it out again. Taps on the gesture rectangle raise AdClick and open the ad's link,
 * and StopAds or Dispose detach the callback.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;// for reading BitmapImage
using System.Windows.Navigation;
using System.IO;
using System.Net;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Threading;

namespace SOMAWP8
{
    /// <summary>
    /// Windows Phone XAML control
    /// ## Overview
    /// <para>
    /// The following options are available for every ad request, they are properties of the SomaAdViewer object:
    /// </para>
    /// <para>
    /// Pub - Publisher ID
    /// </para>
    /// <para>
    /// Adspace - Ad space ID
    /// </para>
    /// <para>
    /// Debug - when set to true an ad will be returned in the requested format regardless, when set to false advertisers ads apply.
    /// This should only be used for testing or as part of a support or QA request (eg a publisher complains that they can never see a banner).
    /// Normal publishers should leave this turned off.
    /// </para>
    /// <para>
    /// Format - The rich media, image or text constant for the ad format
    /// </para>
    /// <para>
    /// ModifyRM - This value should always be set to false for publishers and is only needed by 1st party accounts set up by Ralvato.
    /// </para>
    /// <para>
    /// Coppa - Marks the app as subject to the US government’s Children’s Online Privacy Protection Act (COPPA).
    /// </para>
    /// <para>
    /// LocationUseOK - when set to true will attempt to locate the user to a country, state, city etc. Note that this can be pre-set by the application.
    /// </para>
    /// <para>
    /// Age - Age of user
    /// </para>
    /// <para>
    /// Gender - Male or Female
    /// </para>
    /// <para>
    /// Kws - Keywords for ad targeting
    /// </para>
    /// <para>
    /// Qs - Querystring data
    /// </para>
    /// <para>
    /// City - Location of user, if not provided via meta tags
    /// </para>
    /// <para>
    /// Country - Location of user, if not provided via meta tags
    /// </para>
    /// <para>
    /// Countrycode - Location of user, if not provided via meta tags
    /// </para>
    /// <para>
    /// State - Location of user, if not provided via meta tags
    /// </para>
    /// <para>
    /// Zip - Location of user, if not provided via meta tags
    /// </para>
    /// <para>
    /// Gps - latitude and longitude, if this is provided then it overrides values provided for country and countrycode.
    /// </para>
    /// <para>
    /// BackgroundColor - A background hex color in the form of #FFFFFFFF. Note that this is only utilized when your ad space is larger than the ad and will determine the color of the background.
    /// </para>
    /// <para>
    /// AdInterval - time in milliseconds between checks back to the ad server.
    /// </para>
    /// <para>
    /// AdSpaceHeight - Height of the ad space in which an ad will be rendered
    /// </para>
    /// <para>
    /// AdSpaceWidth - Width of the ad space in which an ad will be rendered
    /// </para>
    /// </summary>
    public partial class SomaAdViewer : UserControl
    {

        /// <summary>
        /// Each animation below sets the Height of one element, so the ad slides vertically rather
        /// than fading; the constructor sets them up and popupAd/lowerAd group them.
        /// </summary>
        DoubleAnimation doubleAnimationPopup;
        DoubleAnimation doubleAnimationImagePopup;
        DoubleAnimation doubleAnimationRectangleUp;
        DoubleAnimation doubleAnimationLower;
        DoubleAnimation doubleAnimationImageLower;
        DoubleAnimation doubleAnimationRectangleDown;

        /// <summary>
        /// popupAd runs the three "up" animations together and lowerAd runs the three "down"
        /// animations together; both are built once in the constructor and restarted for each ad.
        /// </summary>
        Storyboard popupAd;
        Storyboard lowerAd;

        /// <summary>
        /// Created on the first StartAds call; until then it is null, so the property setters only
        /// store their values and StartAds pushes them across.
        /// </summary>
        private SomaAd somaAd;

        /************************************************************************
         * Public Properties available to Windows Phone application.
         * 
         ************************************************************************/
        public String contentType;
        public double imageHeight;
        public double imageWidth;

        /// <summary>
        /// Handlers of these events receive a freshly created object as sender, not this control,
        /// so they should hold their own reference to the viewer.
        /// </summary>
        public delegate void OnAdAvailable(object sender, EventArgs e);
        public delegate void OnAdError(object sender,
                                        String ErrorCode,
                                        String ErrorDescription);
        public delegate void OnAdClick(object sender, EventArgs e);

        public event OnAdAvailable NewAdAvailable;
        public event OnAdError AdError;
        public event OnAdClick AdClick;

        /// <summary>
        /// Records which path showed the last ad: "image" for the Image element, "browser" for an
        /// image loaded from a file, "browser-text" for a text ad.
        /// </summary>
        public string displayControl;
        /// <summary>
        /// Counts every callback from SomaAd, error results included.
        /// </summary>
        public int adCounter;

        // Called by the Ralvato Ad Library when a new ad is available
        private void somaAd_NewAdAvailable(object sender,
                                        EventArgs e)
        {
            // Any SystemException or isolated-storage failure below is logged through ErrorLog
            // together with the current SomaAd, and is not rethrown, so the callback always
            // returns normally.
            try
            {
                adCounter++;
                // On an error result the click-through link is cleared, so a later tap raises
                // AdClick but opens no browser.
                if (somaAd.Status == "error")
                {
                    // Used by the Windows Phone application to trap an error.
                    if (AdError != null)
                    {
                        object _Sender = new object();
                        EventArgs _E = new EventArgs();
                        AdError(_Sender,
                                somaAd.ErrorCode,
                                somaAd.ErrorDescription);
                    }
                    adClickThruUri = "";
                    if (_showErrors)
                    {
                        // The error page takes its viewport from AdSpaceWidth and AdSpaceHeight,
                        // and it HTML-encodes the server's code and description before putting
                        // them into the markup.
                        webBrowserAdImage.NavigateToString(doctypeHtml1 +
                                            AdSpaceWidth.ToString() +
                                            showHtml2 +
                                            AdSpaceHeight.ToString() +
                                            errorHtml3 +
                                            HttpUtility.HtmlEncode(somaAd.ErrorCode) +
                                            errorHtml4 +
                                            HttpUtility.HtmlEncode(somaAd.ErrorDescription) +
                                            errorHtml5);
                    }
                }
                else
                {
                    // These are updated before the type switch, so they hold the new ad's values
                    // even when the ad type shows nothing.
                    contentType = somaAd.ContentType;
                    imageHeight = somaAd.AdImage.PixelHeight;
                    imageWidth = somaAd.AdImage.PixelWidth;


                    // Used by the Windows Phone application to trap a new ad.
                    if (NewAdAvailable != null)
                    {
                        object _Sender = new object();
                        EventArgs _E = new EventArgs();
                        NewAdAvailable(_Sender, _E);
                    }

                    // Only this block takes showAdLock in this class, so overlapping callbacks
                    // cannot interleave their changes to the visual elements and the shared HTML
                    // file counter.
                    lock (showAdLock)
                    {

                        switch (somaAd.AdType)
                        {
                            case "IMG":
                                // Only PNG and JPG content goes to the Image element; any other
                                // image content type falls through to the WebBrowser path below.
                                if (somaAd.ContentType == "png" ||
                                    somaAd.ContentType == "jpg")
                                {
                                    imageAdImage.Source = somaAd.AdImage;
                                    if (somaAd.AdImage.PixelHeight < 40 || somaAd.AdImage.PixelWidth < 40)
                                    {
                                        imageHeight = somaAd.AdImage.PixelHeight;
                                        imageWidth = somaAd.AdImage.PixelWidth;
                                    }
                                    imageHeight = somaAd.AdImage.PixelHeight;
                                    imageWidth = somaAd.AdImage.PixelWidth;
                                    // The height keeps the image's aspect ratio at the element's
                                    // width; e.g. a 480-wide element and a 320x50 image give 480 /
                                    // 6.4 = 75, which is then capped at this control's Height.
                                    imageAdImage.Height = imageAdImage.Width / (imageWidth / imageHeight);
                                    if (imageAdImage.Height > this.Height)
                                    {
                                        imageAdImage.Height = this.Height;
                                    }

                                    webBrowserAdImage.Visibility = Visibility.Collapsed;
                                    imageAdImage.Visibility = Visibility.Visible;
                                    displayControl = "image";
                                    adClickThruUri = somaAd.Uri;
                                    // Before starting, the popup retargets the image animations to
                                    // the computed height, so the slide-up stops at the real image
                                    // height and the slide-down starts from it, not from the fixed
                                    // 80.
                                    if (PopupAd == true)
                                    {
                                        doubleAnimationImagePopup.To = imageAdImage.Height;
                                        doubleAnimationImageLower.From = imageAdImage.Height;
                                        popupAd.Begin();
                                        Object stateInfo = new object();
                                        var callback = new TimerCallback(animationTimer_Tick);
                                        // A period of 0 makes the timer fire once, after
                                        // PopupAdDuration milliseconds; its callback then starts
                                        // lowerAd.
                                        animationTimer = new System.Threading.Timer(callback, stateInfo, _popupAdDuration, 0);
                                    }
                                }
                                else
                                {
                                    // Both elements are hidden while the HTML page is prepared.
                                    // webBrowserAdImage_LoadCompleted starts the popup animation
                                    // for this path, because this branch does not start it.
                                    webBrowserAdImage.Visibility = Visibility.Collapsed;
                                    imageAdImage.Visibility = Visibility.Collapsed;
                                    displayControl = "browser";
                                    // This picks the pixel size written into the page. A zero
                                    // height or GIF content gives a fixed 300x50. A height above
                                    // 100 uses the browser's current size. Otherwise the image's
                                    // own size is used, e.g. 320x80 gives width "320" and height
                                    // "80".
                                    if ((somaAd.AdImage.PixelHeight == 0) || (somaAd.ContentType == "gif"))
                                    {
                                        adPixelHeight = "50";
                                        adPixelWidth = "300";
                                    }
                                    else if (somaAd.AdImage.PixelHeight > 100)
                                    {
                                        adPixelHeight = webBrowserAdImage.ActualHeight.ToString();
                                        adPixelWidth = webBrowserAdImage.ActualWidth.ToString();
                                    }
                                    else
                                    {
                                        adPixelHeight = somaAd.AdImage.PixelHeight.ToString();
                                        adPixelWidth = somaAd.AdImage.PixelWidth.ToString();
                                    }
                                    adClickThruUri = somaAd.Uri;
                                    string myBackground;
                                    // "Theme" follows the phone theme: opaque white when the phone
                                    // background is white, otherwise fully transparent; any other
                                    // value is written into BGCOLOR as given.
                                    if (_background != "Theme")
                                        myBackground = _background;
                                    else if (this.Resources["PhoneBackgroundColor"].ToString() == "#FFFFFFFF")
                                        myBackground = "#FFFFFFFF";
                                    else
                                        myBackground = "#00000000";
                                    // The page is assembled from showHtml1 to showHtml5 in order,
                                    // with width, height, background and image path between them.
                                    // The first five characters of AdImageFileName are cut off to
                                    // give the img src, which is resolved against the browser's
                                    // Base folder.
                                    string showHtmlContent = showHtml1 +
                                                    adPixelWidth +
                                                    showHtml2 +
                                                    adPixelHeight +
                                                    showHtml3 +
                                                    myBackground +
                                                    showHtml4 +
                                                    somaAd.AdImageFileName.Substring(5, somaAd.AdImageFileName.Length - 5) +
                                                    showHtml5;

                                    // Write the new HTML content to a file and use Navigate as this is dynamic.

                                    var appStorage = IsolatedStorageFile.GetUserStoreForApplication();
                                    // The folder must exist before GetFileNames and OpenFile can
                                    // use it.
                                    if (!appStorage.DirectoryExists(Globals.appPath))
                                    {
                                        appStorage.CreateDirectory(Globals.appPath);
                                    }
                                    // Only names that start with htmlFile are listed; older ones
                                    // are pruned so storage does not grow by one file per ad.
                                    string myPath = Globals.appPath + "/htmlFile*";
                                    string[] FileNames = appStorage.GetFileNames(myPath);

                                    // Files whose number is below htmlFileCount - 10 are deleted;
                                    // e.g. with a counter of 25, htmlFile0 to htmlFile14 go,
                                    // htmlFile15 to htmlFile24 stay, and htmlFile25 is written
                                    // next.
                                    int filesToKeep = Globals.htmlFileCount - 10;
                                    foreach (string myFile in FileNames)
                                    {
                                        // At least eight characters are needed before the
                                        // "htmlFile" prefix can be compared with Substring(0, 8).
                                        if (myFile.Length > 7)
                                        {
                                            // At least one character must lie between the prefix
                                            // and the first dot; e.g. "htmlFile12.html" has its
                                            // dot at index 10, giving the two-character number
                                            // "12".
                                            if (myFile.Substring(0, 8) == "htmlFile" && (myFile.IndexOf(".") - 8 > 0))
                                            {
                                                // A non-numeric part makes Convert throw
                                                // FormatException, a SystemException, which ends
                                                // this display attempt in the first catch block.
                                                int currentFileCount = System.Convert.ToInt32(myFile.Substring(8, myFile.IndexOf(".") - 8));
                                                if (currentFileCount < filesToKeep)
                                                {
                                                    appStorage.DeleteFile(Globals.appPath + "/" + myFile);
                                                }
                                            }
                                        }
                                    }

                                    // The name uses the counter before it is incremented, so each
                                    // new ad writes a new file and the page currently loaded is
                                    // never overwritten.
                                    string fileName = "/htmlFile" + Globals.htmlFileCount + ".html";
                                    Globals.htmlFileCount++;
                                    // FileMode.Create truncates an existing file of the same name;
                                    // the writer and stream are closed before Navigate so the page
                                    // is fully written when the browser reads it.
                                    IsolatedStorageFileStream isoStream = appStorage.OpenFile(Globals.appPath + fileName,
                                                                FileMode.Create,
                                                                FileAccess.Write);
                                    StreamWriter writeStream = new StreamWriter(isoStream);
                                    writeStream.Write(showHtmlContent.ToString());
                                    writeStream.Close();
                                    writeStream.Dispose();
                                    isoStream.Close();
                                    isoStream.Dispose();

                                    // Setting Base to the app folder makes the relative Navigate
                                    // below, and the relative img src inside the page, resolve
                                    // inside isolated storage.
                                    webBrowserAdImage.Base = Globals.appPath;
                                    webBrowserAdImage.Visibility = Visibility.Visible;
                                    webBrowserAdImage.Navigate(new Uri(fileName, UriKind.Relative));
                                }
                                break;
                            // Rich-media ads change nothing on screen; the previous ad stays
                            // visible and its link stays active.
                            case "RICHMEDIA":
                                break;
                            // Every AdType other than IMG and RICHMEDIA is shown as text. The text
                            // is HTML-encoded into a page sized to the ad space, with the same
                            // viewport pieces as the error page.
                            default: // text
                                webBrowserAdImage.Visibility = Visibility.Visible;
                                imageAdImage.Visibility = Visibility.Collapsed;
                                displayControl = "browser-text";
                                adClickThruUri = somaAd.Uri;
                                webBrowserAdImage.NavigateToString(doctypeHtml1 +
                                              AdSpaceWidth.ToString() +
                                              showHtml2 +
                                              AdSpaceHeight.ToString() +
                                              textHtml3 +
                                              HttpUtility.HtmlEncode(somaAd.AdText) +
                                              textHtml5);
                                break;

                        }

                    }
                }
            }
            catch (SystemException ex)
            {
                // Logged with an empty fourth argument and the current SomaAd, so the log can tie
                // the failure to the ad request that caused it.
                ErrorLog.PutError("Failure while displaying ad",
                    ex.Message,
                    ex.StackTrace,
                    "",
                    somaAd);
            }
            catch (IsolatedStorageException ie)
            {

                ErrorLog.PutError("Isolated Storage failure while displaying ad",
                    ie.Message,
                    ie.StackTrace,
                    "",
                    somaAd);
            }
        }

        /// <summary>
        /// All six animations last 500 ms and set Height. Up goes from 0 to 100 for the browser and
        /// the gesture rectangle and from 0 to 80 for the image; down is the reverse. The image
        /// targets are reset for each image ad.
        /// </summary>
        public SomaAdViewer()
        {
            InitializeComponent();
            doubleAnimationPopup = new DoubleAnimation();
            doubleAnimationImagePopup = new DoubleAnimation();
            doubleAnimationRectangleUp = new DoubleAnimation();
            doubleAnimationLower = new DoubleAnimation();
            doubleAnimationImageLower = new DoubleAnimation();
            doubleAnimationRectangleDown = new DoubleAnimation();
            popupAd = new Storyboard();
            lowerAd = new Storyboard();

            // slide browser up

            doubleAnimationPopup.From = 0.0;
            doubleAnimationPopup.To = 100.0;
            doubleAnimationPopup.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            // SetTarget ties each animation to a named element from InitializeComponent, so the
            // elements must exist first, which is why InitializeComponent is called before this.
            Storyboard.SetTarget(doubleAnimationPopup, webBrowserAdImage);
            Storyboard.SetTargetProperty(doubleAnimationPopup, new PropertyPath("Height"));
            popupAd.Children.Add(doubleAnimationPopup);

            doubleAnimationImagePopup.From = 0.0;
            doubleAnimationImagePopup.To = 80.0;
            doubleAnimationImagePopup.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            Storyboard.SetTarget(doubleAnimationImagePopup, imageAdImage);
            Storyboard.SetTargetProperty(doubleAnimationImagePopup, new PropertyPath("Height"));
            popupAd.Children.Add(doubleAnimationImagePopup);

            doubleAnimationRectangleUp.From = 0.0;
            doubleAnimationRectangleUp.To = 100.0;
            doubleAnimationRectangleUp.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            Storyboard.SetTarget(doubleAnimationRectangleUp, rectangleForGestures);
            Storyboard.SetTargetProperty(doubleAnimationRectangleUp, new PropertyPath("Height"));
            popupAd.Children.Add(doubleAnimationRectangleUp);

            // slide webBrowser down.
            doubleAnimationLower.From = 100.0;
            doubleAnimationLower.To = 0.0;
            doubleAnimationLower.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            Storyboard.SetTarget(doubleAnimationLower, webBrowserAdImage);
            Storyboard.SetTargetProperty(doubleAnimationLower, new PropertyPath("Height"));
            lowerAd.Children.Add(doubleAnimationLower);

            doubleAnimationImageLower.From = 80.0;
            doubleAnimationImageLower.To = 0.0;
            doubleAnimationImageLower.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            Storyboard.SetTarget(doubleAnimationImageLower, imageAdImage);
            Storyboard.SetTargetProperty(doubleAnimationImageLower, new PropertyPath("Height"));
            lowerAd.Children.Add(doubleAnimationImageLower);

            doubleAnimationRectangleDown.From = 100.0;
            doubleAnimationRectangleDown.To = 0.0;
            doubleAnimationRectangleDown.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            Storyboard.SetTarget(doubleAnimationRectangleDown, rectangleForGestures);
            Storyboard.SetTargetProperty(doubleAnimationRectangleDown, new PropertyPath("Height"));
            lowerAd.Children.Add(doubleAnimationRectangleDown);

        }

        // This method is called to signal the event has finshed rendering.
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_adSpaceHeight == 0)
            {
                _adSpaceHeight = (int)Application.Current.Host.Content.ActualHeight;
            }
            if (_adSpaceWidth == 0)
            {
                _adSpaceWidth = (int)Application.Current.Host.Content.ActualWidth;
            }
            if (_adInterval == 0)
            {
                _adInterval = 60000;    // Ad once a minute
            }
        }

        /// <summary>
        /// Set to the current ad's link on display and cleared on error; an empty value means a tap
        /// opens nothing.
        /// </summary>
        private string adClickThruUri = "";

        /// <summary>
        /// Strings, because they are concatenated straight into the HTML viewport; empty until the
        /// first file-based image ad, which is what the first-layout page uses.
        /// </summary>
        private string adPixelHeight = "";
        private string adPixelWidth = "";

        private int _adspace;
        /// <summary>
        /// This setter and the other forwarding setters also push the value into SomaAd once it
        /// exists, so a change made after StartAds applies to later requests; before StartAds only
        /// the field is set.
        /// </summary>
        public int Adspace
        {
            get
            {
                return _adspace;
            }
            set
            {
                _adspace = value;
                if (somaAd != null)
                {
                    somaAd.Adspace = _adspace;
                }
            }
        }

        private int _pub;
        public int Pub
        {
            get
            {
                return _pub;
            }
            set
            {
                _pub = value;
                if (somaAd != null)
                {
                    somaAd.Pub = _pub;
                }
            }
        }


        private int _adSpaceHeight = 0;
        public int AdSpaceHeight
        {
            get
            {
                return _adSpaceHeight;
            }
            set
            {
                _adSpaceHeight = value;
                if (somaAd != null)
                {
                    somaAd.AdSpaceHeight = _adSpaceHeight;
                }
            }
        }

        private int _adSpaceWidth = 0;
        public int AdSpaceWidth
        {
            get
            {
                return _adSpaceWidth;
            }
            set
            {
                _adSpaceWidth = value;
                if (somaAd != null)
                {
                    somaAd.AdSpaceWidth = _adSpaceWidth;
                }
            }
        }

        private int _adInterval = 0;
        /// <summary>
        /// Values at or below 60000 are raised to 60000, so requests are never more frequent than
        /// once a minute; e.g. 30000 becomes 60000 and 90000 is kept.
        /// </summary>
        public int AdInterval
        {
            get
            {
                return _adInterval;
            }
            set
            {
                if (value > 60000)
                {
                    _adInterval = value;
                }
                else
                {
                    _adInterval = 60000;
                }
                if (somaAd != null)
                {
                    somaAd.AdInterval = _adInterval;
                }
            }
        }

        private bool _locationUseOK = true;
        /// <summary>
        /// This setter and those of Debug, Format, ModifyRM and Coppa only store the field; SomaAd
        /// receives these values only when StartAds runs.
        /// </summary>
        public bool LocationUseOK
        {
            get
            {
                return _locationUseOK;
            }
            set
            {
                _locationUseOK = value;
            }
        }

        private bool _debug = false;
        public bool Debug
        {
            get
            {
                return _debug;
            }
            set
            {
                _debug = value;
            }
        }

        private SomaAd.FormatRequested _format = SomaAd.FormatRequested.img;
        public SomaAd.FormatRequested Format
        {
            get
            {
                return _format;
            }
            set
            {
                _format = value;
            }
        }

        private bool _modifyRM = false;
        public bool ModifyRM
        {
            get
            {
                return _modifyRM;
            }
            set
            {
                _modifyRM = value;
            }
        }

        private bool _coppa = false;
        public bool Coppa
        {
            get
            {
                return _coppa;
            }
            set
            {
                _coppa = value;
            }
        }

        private Int32 _age = 0;
        public Int32 Age
        {
            get
            {
                return _age;
            }
            set
            {
                _age = value;
                if (somaAd != null)
                {
                    somaAd.Age = _age;
                }
            }
        }

        private String _gender = null;
        public string Gender
        {
            get
            {
                return _gender;
            }
            set
            {
                // Only "m" or "f" is accepted; any other value, null included, is ignored and the
                // previous gender is kept.
                if (value == "m" || value == "f")
                {
                    _gender = value;
                    if (somaAd != null)
                    {
                        somaAd.Gender = _gender;
                    }
                }
            }
        }

        private string _kws = null;
        public string Kws
        {
            get
            {
                return _kws;
            }
            set
            {
                _kws = value;
                if (somaAd != null)
                {
                    somaAd.Kws = _kws;
                }
            }
        }

        private string _qs = null;
        public string Qs
        {
            get
            {
                return _qs;
            }
            set
            {
                _qs = value;
                if (somaAd != null)
                {
                    somaAd.Qs = _qs;
                }
            }
        }

        private string _city = null;
        public string City
        {
            get
            {
                return _city;
            }
            set
            {
                _city = value;
                if (somaAd != null)
                {
                    somaAd.City = _city;
                }
            }
        }

        private string _country = null;
        public string Country
        {
            get
            {
                return _country;
            }
            set
            {
                _country = value;
                if (somaAd != null)
                {
                    somaAd.Country = _country;
                }
            }
        }

        private string _countrycode = null;
        public string Countrycode
        {
            get
            {
                return _countrycode;
            }
            set
            {
                _countrycode = value;
                if (somaAd != null)
                {
                    somaAd.Countrycode = _countrycode;
                }
            }
        }

        private string _state = null;
        public string State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                if (somaAd != null)
                {
                    somaAd.State = _state;
                }
            }
        }

        private string _zip = null;
        public string Zip
        {
            get
            {
                return _zip;
            }
            set
            {
                _zip = value;
                if (somaAd != null)
                {
                    somaAd.Zip = _zip;
                }
            }
        }

        private string _gps = null;
        public string Gps
        {
            get
            {
                return _gps;
            }
            set
            {
                _gps = value;
                if (somaAd != null)
                {
                    somaAd.Gps = _gps;
                }
            }
        }

        private string _background = "Theme";
        /// <summary>
        /// Read each time a file-based image page is built: "Theme" means follow the phone theme,
        /// and any other string goes into the page's BGCOLOR unchanged.
        /// </summary>
        public string BackgroundColor
        {
            get
            {
                return _background;
            }
            set
            {
                _background = value;
            }
        }

        private bool _showErrors = false;
        /// <summary>
        /// When true, error results are drawn as an HTML page in the browser; when false, errors
        /// only raise AdError.
        /// </summary>
        public bool ShowErrors
        {
            get
            {
                return _showErrors;
            }
            set
            {
                _showErrors = value;
            }
        }

        private bool _popupAd = false;
        /// <summary>
        /// Read at StartAds, to collapse the ad to zero height, and on each ad, to decide whether
        /// to run the slide-up and the timed slide-down.
        /// </summary>
        public bool PopupAd
        {

            get
            {
                return _popupAd;
            }
            set
            {
                _popupAd = value;
            }

        }

        private int _popupAdDuration = 10000;
        public int PopupAdDuration
        {

            get
            {
                return _popupAdDuration;
            }
            // Values below 10000 are raised to 10000, so a popup ad stays up for at least ten
            // seconds before it slides down.
            set
            {
                _popupAdDuration = value;
                if (_popupAdDuration < 10000)
                {
                    _popupAdDuration = 10000;
                }
            }

        }

        /// <summary>
        /// Only StartAds and StopAds change this value within the control; it is not read elsewhere
        /// in this class.
        /// </summary>
        private string _status = "stopped";
        public string Status
        {

            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }

        }

        /// <summary>
        /// Starts the banner-ad request cycle
        /// </summary>
        public void StartAds()
        {
            // Hide ads until they are downloaded
            _status = "started";
            if (_popupAd)
            {
                webBrowserAdImage.Height = 0;
                rectangleForGestures.Height = 0;
            }
            // Reusing an existing SomaAd lets StartAds be called again after StopAds without
            // creating a second ad source.
            if (somaAd == null)
            {
                somaAd = new SomaAd();
            }
            somaAd.NewAdAvailable += new SomaAd.OnNewAdAvailable(somaAd_NewAdAvailable);
            // The ad-space height is set to 100 on every start, replacing any value set by the
            // property or by UserControl_Loaded; the width and interval keep earlier values and
            // default only when zero.
            _adSpaceHeight = 100;
            if (_adSpaceWidth == 0)
            {
                _adSpaceWidth = 480;
            }
            if (_adInterval == 0)
            {
                _adInterval = 60000;    // Ad once a minute
            }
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
            // Optional targeting values are copied only when set (age non-zero, strings non-null),
            // so SomaAd keeps its own defaults for anything the application left unset.
            if (_age != 0)
            {
                somaAd.Age = _age;
            }
            if (_city != null)
            {
                somaAd.City = _city;
            }
            if (_country != null)
            {
                somaAd.Country = _country;
            }
            if (_countrycode != null)
            {
                somaAd.Countrycode = _countrycode;
            }
            if (_gender != null)
            {
                somaAd.Gender = _gender;
            }
            if (_gps != null)
            {
                somaAd.Gps = _gps;
            }
            if (_kws != null)
            {
                somaAd.Kws = _kws;
            }
            if (_qs != null)
            {
                somaAd.Qs = _qs;
            }
            if (_state != null)
            {
                somaAd.State = _state;
            }
            if (_zip != null)
            {
                somaAd.Zip = _zip;
            }
            // GetAd is called last, after every setting has been copied, so the first request
            // already uses them.
            somaAd.GetAd();
        }

        /// <summary>
        /// Stops the banner-ad request cycle
        /// </summary>
        public void StopAds()
        {
            // Stop the ad from working
            // Hide ads
            _status = "stopped";
            // Removal matches on target and method, so a new delegate instance detaches the
            // handler added in StartAds; ads that arrive afterwards no longer reach this control.
            if (somaAd != null)
            {
                somaAd.NewAdAvailable -= new SomaAd.OnNewAdAvailable(somaAd_NewAdAvailable);
            }
            webBrowserAdImage.Visibility = Visibility.Collapsed;
            imageAdImage.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Stops the banner-ad request cycle and release all of the resources it has.
        /// Call this when banner lifecycle ends.
        /// </summary>
        public void Dispose()
        {
            // Stop the ad from working, release resources
            if (somaAd != null)
            {
                somaAd.NewAdAvailable -= new SomaAd.OnNewAdAvailable(somaAd_NewAdAvailable);
                somaAd.Dispose();
            }
        }

        /// <summary>
        /// Used only by somaAd_NewAdAvailable, to guard the display block.
        /// </summary>
        private Object showAdLock = new Object();

        private void webBrowserAdImage_LoadCompleted(object sender,
                                                NavigationEventArgs e)
        {
            webBrowserAdImage.Visibility = Visibility.Visible;
            imageAdImage.Visibility = Visibility.Collapsed;
            if (PopupAd == true)
            {
                popupAd.Begin();
                Object stateInfo = new object();
                var callback = new TimerCallback(animationTimer_Tick);
                animationTimer = new System.Threading.Timer(callback, stateInfo, _popupAdDuration, 0);
            }
        }

        /// <summary>
        /// Replaced with a new one-shot timer each time a popup starts; the tick handler stops it
        /// after its first run.
        /// </summary>
        Timer animationTimer;

        private void animationTimer_Tick(Object myState)
        {
            // The callback runs on a thread-pool thread, so the storyboard is started through the
            // UI dispatcher rather than directly.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                lowerAdOnTime();
            });
            // Change(-1, -1) disables the timer so it cannot fire again.
            animationTimer.Change(-1, -1);
        }

        private void lowerAdOnTime()
        {
            lowerAd.Begin();
        }

        private void rectangle_MouseLeftButtonDown(object sender,
                                                MouseButtonEventArgs e)
        {
            if (AdClick != null)
            {
                object _Sender = new object();
                EventArgs _E = new EventArgs();
                AdClick(_Sender, _E);
            }

            if (adClickThruUri != "")
            {
                WebBrowserTask wbTask = new WebBrowserTask();
                wbTask.Uri = new Uri(adClickThruUri);
                wbTask.Show();
            }
        }

        /// <summary>
        /// Writes the empty page once, on the first layout pass; later passes, which follow every
        /// animation and navigation, leave the ad that is shown.
        /// </summary>
        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            // The handler removes itself before navigating, so the layout pass caused by this
            // navigation does not call it again.
            this.LayoutUpdated -= UserControl_LayoutUpdated;
            string myBackground;
            // The theme check matches the "Theme" branch used for ads, so the empty page blends
            // with the phone background before the first ad.
            if (this.Resources["PhoneBackgroundColor"].ToString() == "#FFFFFFFF")
                myBackground = "#FFFFFFFF";
            else
                myBackground = "#00000000";
            // The page has only the viewport and the coloured body, and no image; the size values
            // are still empty at this point unless an image ad has already been written.
            webBrowserAdImage.NavigateToString(showHtml1 +
                                      adPixelWidth +
                                      showHtml2 +
                                      adPixelHeight +
                                      showHtml3 +
                                      myBackground +
                                      "> " +
                                      "\r\n              </a>" +
                                      "\r\n              </body>" +
                                      "\r\n              </html>");

        }


        /// <summary>
        /// The showHtml pieces are joined in order 1, width, 2, height, 3, background, 4, image
        /// src, 5; the width and height become the viewport's width and height entries.
        /// </summary>
        private const string showHtml1 = "<html>" +
                                  "<head>" +
                                  "<meta name=\"viewport\"" +
                                  " content=\" width=";
        /// <summary>
        /// This separator is shared by the image, error and text pages, because each writes its
        /// width and height in the same viewport form.
        /// </summary>
        private const string showHtml2 = ", height=";

        /// <summary>
        /// The image page allows user zoom at a starting scale of 1.5; the error and text pages
        /// below use the same scale but disable zoom.
        /// </summary>
        private const string showHtml3 = ", initial-scale=1.5, user-scalable=yes\"/>" +
                                                "<title>Ralvato Ad Image</title>" +
                                                "</head><p style=\"text-align: center\" />" +
                                                "<body BGCOLOR=";

        private const string showHtml4 = "><img src=\"";

        private const string showHtml5 = "\" style=\"vertical-align:middle\"/>" +
                                  "</body>" +
                                  "</html>";

        /// <summary>
        /// Starts the error and text pages: the XHTML doctype, then the viewport meta left open for
        /// the width, which is followed by showHtml2 and the height.
        /// </summary>
        private const string doctypeHtml1 = "\r\n          <!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">" +
                                  "\r\n          <html>" +
                                  "\r\n          <meta name=\"viewport\" content=\"width=";

        /// <summary>
        /// Closes the viewport opened by doctypeHtml1 and opens the paragraph that receives the
        /// encoded error code; errorHtml4 and errorHtml5 then hold the description.
        /// </summary>
        private const string errorHtml3 = ", initial-scale=1.5, user-scalable=no\"/>" +
                                  "\r\n          <head><title>Ralvato Ad Error</title></head>" +
                                  "\r\n          <body>" +
                                  "\r\n          <p>Error Code: ";

        private const string errorHtml4 = "</p>\r\n          <p> ";

        private const string errorHtml5 = "\r\n          </p></body>" +
                                  "\r\n          </html>" +
                                  "\r\n          ";

        /// <summary>
        /// Closes the viewport and opens the body for the encoded ad text; textHtml5 closes the
        /// page after the text.
        /// </summary>
        private const string textHtml3 = ", initial-scale=1.5, user-scalable=no\"/>" +
                                  "\r\n          <head><title>Ralvato Ad Text</title></head>" +
                                  "\r\n          <body>";

        private const string textHtml5 = "        \r\n          </body>" +
                                  "\r\n          </html>" +
                                  "\r\n          ";


    }

}
