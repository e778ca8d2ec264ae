/*
 * Holds app-wide flags on a singleton behaviour, with static helpers that open store pages,
 * compose mailto links and list screen resolutions. The store flag picks which listing link and
 * platform name are used, and the lite flag picks which product variant page opens. The mail
 * helpers escape the subject and body and hand the complete mailto address to the system URL
 * handler.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds a width and height pair, where x is the width and y the height.
/// </summary>
public class ResPair {
    public int x;
    public int y;

    public ResPair(int w_,int h_) {
        x = w_;
        y = h_;
    }
}

namespace Discovery {
    public class AppSettings : SingletonMonoBehaviour<AppSettings> {

        public bool IsTrial;
        public bool IsLite = false;
        public bool ForceTouch = false;
        public bool Is512MB = true;
        public bool DebugMode = true;
        public string AssemblyInfo = "1.7.0.0"; 
    
        public bool Amazon = true;
        public static string OSVersion {
            get { return "NOTIMPLEMENTED"; }
        }
        /// <summary>
        /// Reports the engine's platform name, replaced by a fixed device name when the store flag
        /// is set.
        /// </summary>
        public static string Platform {
            get  {

                string osPlatform = Application.platform.ToString();

                if ( SingletonMonoBehaviour<AppSettings>.Instance.Amazon ) {
                    osPlatform = "Kindle Fire";
                }
                
                return osPlatform;
            }
        }

        static string MyEscapeURL( string url ) {
            return WWW.EscapeURL( url ).Replace( "+" , "%20" );
        }

        /// <summary>
        /// Composes a share message with an empty recipient so the user picks one; the link and the
        /// subject suffix depend on the store flag.
        /// </summary>
        public static void SendEmail(string productname) {

            string prodname = MyEscapeURL( productname );
            string url = "https://www.rentaza.com";
            string body = MyEscapeURL( "Hi, check out " + productname + ". Link: " + url );

            prodname = MyEscapeURL( productname + " for Android" );
            url = "https://play.google.com/store/apps/details?id=com.rentaza.discovery";
            body = MyEscapeURL( "Hi, check out " + productname + " for Android. Link: " + url );

            if ( SingletonMonoBehaviour<AppSettings>.Instance.Amazon ) {

                prodname = MyEscapeURL( productname + " for Kindle Fire" );
                url = "http://www.amazon.com/gp/mas/dl/android?p=com.rentaza.discovery";
                body = MyEscapeURL( "Hi, check out " + productname + " for Kindle Fire. Link: " + url );

            }

            string recipt = String.Empty;

            OpenWebBrowser( "mailto:" + recipt + "?subject=" + prodname + "&body=" + body );
            return;
        }

        /// <summary>
        /// The subject carries the product name, a lite marker, the version and the platform. The
        /// body appends the current and previous session logs when those files exist, and the whole
        /// body is escaped once at the end.
        /// </summary>
        public static void SendBugReport( string productname ) {

            string prodname = String.Empty;
            string titlestr = "[" + productname + "]";

            if ( SingletonMonoBehaviour<AppSettings>.Instance.IsLite ) {
                titlestr = "[" + productname + "LITE]";
            }


            prodname = MyEscapeURL( titlestr + " Feedback - "+ "( v" + SingletonMonoBehaviour<AppSettings>.Instance.AssemblyInfo + " ) - " + Platform );
            string body = "Hi Bellatia,\n\n";

            string recipt = "bugreports@mail.example";

            if ( ApplicationStorage.ExistsFile( Application.persistentDataPath + ApplicationStorage.sPathDelimiter + "applog.txt" ) ) {

                body += "---------------------------------------------------------------------------------------\n";
                body += "----------------------------CURRENT SESSION--------------------------------------------\n";
                body += "---------------------------------------------------------------------------------------\n";

                using ( var sr = new StreamReader( Application.persistentDataPath + ApplicationStorage.sPathDelimiter + "applog.txt" ) ) {
                    body = body + sr.ReadToEnd() + "\n";
                }
                body += "---------------------------------------------------------------------------------------\n\n\n";
            }

            if ( ApplicationStorage.ExistsFile( Application.persistentDataPath + ApplicationStorage.sPathDelimiter + "applog_previous.txt" ) ) {
                body += "---------------------------------------------------------------------------------------\n";
                body += "----------------------------PREVIOUS SESSION-------------------------------------------\n";
                body += "---------------------------------------------------------------------------------------\n";

                using ( var sr = new StreamReader( Application.persistentDataPath + ApplicationStorage.sPathDelimiter + "applog_previous.txt" ) ) {
                    body = body + sr.ReadToEnd() + "\n";
                }
                body += "---------------------------------------------------------------------------------------\n\n\n";
            }

            OpenWebBrowser( "mailto:" + recipt + "?subject=" + prodname + "&body=" + MyEscapeURL( body ) );
            return;
        }

        /// <summary>
        /// Opens the listing that matches both the store flag and the lite flag, giving four
        /// combinations in all.
        /// </summary>
        public static void OpenMarketplaceReview() {

            if ( SingletonMonoBehaviour<AppSettings>.Instance.Amazon ) {

                if ( SingletonMonoBehaviour<AppSettings>.Instance.IsLite ) {
                    OpenWebBrowser( "http://www.amazon.com/gp/mas/dl/android?p=com.rentaza.discoverylite" );
                } else {
                    OpenWebBrowser( "http://www.amazon.com/gp/mas/dl/android?p=com.rentaza.discovery" );
                }
            } else {
                
                if ( SingletonMonoBehaviour<AppSettings>.Instance.IsLite ) {
                    OpenWebBrowser( "https://play.google.com/store/apps/details?id=com.rentaza.discoverylite" );
                } else {
                    OpenWebBrowser( "https://play.google.com/store/apps/details?id=com.rentaza.discovery" );
                }
            }
        }

        /// <summary>
        /// Opens the full product listing, chosen only by the store flag, whatever the lite flag
        /// says.
        /// </summary>
        public static void Buy() {

            if ( SingletonMonoBehaviour<AppSettings>.Instance.Amazon ) {
                OpenWebBrowser( "http://www.amazon.com/gp/mas/dl/android?p=com.rentaza.discovery" );            
            }
            else {
                OpenWebBrowser( "https://play.google.com/store/apps/details?id=com.rentaza.discovery" );
            }

        }

        public static void GotoApp( string s ) {

        }

        public static void OpenWebBrowser( string s ) {
            Application.OpenURL(s);
        }

        public static void Init() {

        }

        /// <summary>
        /// Treats the native size as landscape, swapping the sides when it is taller than wide,
        /// then offers quarter, half and native sizes. A quarter width under 400 is raised to 400
        /// with the native aspect ratio. Example: native 800x1280 becomes 1280x800 with ratio
        /// 0.625; the quarter size 320x200 becomes 400x250, half is 640x400, and native stays
        /// 1280x800.
        /// </summary>
        public static List<ResPair> GetSupportedScreenResolutions() {
            List<ResPair> ret = new List<ResPair> ();

            int nativeWidth = Game1.NativeResolution.width;
            int nativeHeight = Game1.NativeResolution.height;
            if ( nativeHeight > nativeWidth ) {
                nativeHeight = nativeWidth;
                nativeWidth = Game1.NativeResolution.height;                              
            }   
            
            float ratio = (float)nativeHeight / nativeWidth;

            int qx = (int)(nativeWidth * 0.25f);
            int qy = (int)(nativeHeight * 0.25f);

            int hx = (int)(nativeWidth * 0.50f);
            int hy = (int)(nativeHeight * 0.50f);

            if ( qx < 400 ) {
                qx = 400;
                qy = (int)(400f*ratio);
            }

            ret.Add ( new ResPair ( qx , qy ) );
            ret.Add ( new ResPair ( hx , hy ) );
            ret.Add ( new ResPair ( nativeWidth , nativeHeight ) );

            return ret;
        }

        /// <summary>
        /// Returns the engine's per-device identifier unchanged.
        /// </summary>
        public static string GetDeviceAnonymousID() {


            return SystemInfo.deviceUniqueIdentifier;
        }

        public static string GetWindowsLiveAnonymousID() {

            return "NotImplementedYet";
        }

        void Start () {
        }

        void Update() {
        }

    }

}
