/*
 * Keeps a client's link to a game server over plain HTTP GET queries and records what the server
 * replies. The constructor stores the server address and sends a status query at once, and
 * CheckUserID asks for the account id. Every query goes through SendRequest, which appends it to
 * the address and starts an asynchronous request. Its callback runs ReadAnswer to parse key=value
 * lines, stores values such as status, version, message of the day or account id, sets the
 * connected flag and raises ConnectStatusChanged. The server address and the user permissions are
 * static, so all instances share them.
 */
using System;
using System.Security.Cryptography;
using System.Net;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using System.ComponentModel;


namespace CloudService
{
    /// <summary>
    /// Class for server connections 
    /// </summary>
    [DefaultEvent("ConnectStatusChanged")]
    public class ConnectionManager
    {
       
        // instance data
        #region private_instance_data

        string mUserID;
        string mUserName;
        string mPassWord;
        /// <summary>
        /// Static: each constructor call overwrites it, so the last ConnectionManager built decides
        /// where every instance sends its requests.
        /// </summary>
        static string mServerAdress = String.Empty;
        bool mLoggedIn;
        bool mConnected;
        /// <summary>
        /// Shared by all instances; the UserPerm setter changes it for every ConnectionManager at
        /// once.
        /// </summary>
        static UserPermissions mUserPerm = UserPermissions.Default;

        #endregion

        #region public_fields

        /// <summary>
        /// Receives each log line with a colour; Log hands over ansColor for every line, request
        /// lines included.
        /// </summary>
        public delegate void LogDelegate(string result, Color col);
        public LogDelegate mLogDelegate;

        public delegate void UpdateAccountDelegate(int result);
        public UpdateAccountDelegate mUpdateAccountDelegate;

        #endregion

        // connection internal data
        #region connection_internal

        private List<ConnectionInfo> mActiveRequests = new List<ConnectionInfo>();
        /// <summary>
        /// Stays -1 until a status answer arrives and is set back to -1 when a status check fails;
        /// only 0 makes SystemOnline true.
        /// </summary>
        private int mServerStatus = -1;
        /// <summary>
        /// These defaults are what the getters return until the first status answer replaces them.
        /// </summary>
        private string mServerStatusMessage = "No Server Status available";
        private string mServerMOTD = "Welcome to Discovery!";

        private Stream mFileStream;
        private byte[] mBoundaryBytes;
        /// <summary>
        /// Remains -1 until a CheckUserID answer parses; a failed check keeps whatever value it had
        /// before.
        /// </summary>
        private int mAccountID = -1;
        private int mServerVersion;

        /// <summary>
        /// Raw body of the most recent answer read by any callback, written on the callback thread,
        /// so it reflects whichever request finished last.
        /// </summary>
        private string mLastServerResponse = String.Empty;

        private Color reqColor = new Color(0.0f,1.0f,0.0f);
        private Color ansColor = new Color(0.3f,0.3f,1.0f);

        private int createAccountResult = -1;

        #endregion
        
        // Constructor

        #region constructors
        public ConnectionManager(
            string serverAdress, 
            string userID, 
            string deviceID,
            string platform, 
            string OSVersion, 
            int appVersion, 
            int subVersion)
        {
            // Written before the status query because SendRequest reads it; a null or empty
            // address makes every request, this first one included, do nothing.
            mServerAdress = serverAdress;
            mUserID = userID;

            mUserName = String.Empty;
            mPassWord = String.Empty;

			// The answer comes back later on a callback, so right after construction ServerStatus
			// is still -1 and Connected is false.
			CheckServerStatus(platform, OSVersion, appVersion, subVersion);
        }

        public ConnectionManager(
            string serverAdress,
            string userID, 
            string deviceID,
            string platform, 
            string OSVersion, 
            int appVersion, 
            int subVersion,
            LogDelegate logDelegate) : this(serverAdress, userID, deviceID, platform, OSVersion, appVersion, subVersion)
        {
            // Assigned only after the chained constructor has already sent the status query, so
            // that query's "Request:" line is not logged; the answer is logged on the callback if
            // the delegate is set by then.
            mLogDelegate = logDelegate;
        }
        #endregion

        #region Connection Status
        
        /// <summary>
        /// address of the server
        /// </summary>
        public string ServerAdress
        {
            get { return mServerAdress; }
        }
               
        /// <summary>
        /// permission of this useraccount
        /// </summary>
        public UserPermissions UserPerm
        {
            get { return mUserPerm; }
            // Writes the static field, so the change is visible through every instance.
            set { mUserPerm = value; }

        }
       
        public string UserID
        {
            get { return mUserID; }
        }
        public string UserName
        {
            get { return mUserName; }
        }
        public string PassWord
        {
            get { return mPassWord; }
        }

        public int ServerStatus
        {
            get { return mServerStatus; }
        }

        public string ServerStatusMessage
        {
            get { return mServerStatusMessage; }
        }

        public string ServerMOTD
        {
            get { return mServerMOTD; }
            set { mServerMOTD = value; }
        }
       
        public bool LoggedIn
        {
            get { return mLoggedIn; }
        }

        public bool Connected
        {
            get { return mConnected; }
        }

        public bool SystemOnline
        {
            // True only for status exactly 0; the initial -1 and the reset after a failed check
            // both read as offline.
            get { return mServerStatus == 0; }
        }

        public int AccountID
        {
            get { return mAccountID; }
        }

        public string LastServerResponse
        {
            get { return mLastServerResponse; }
        }


        /// <summary>
        /// Raised after every status or user-id callback, on success and on failure alike, and on
        /// the thread that runs that callback.
        /// </summary>
        public event EventHandler ConnectStatusChanged;

        /// <summary>
        /// Change event handler
        /// </summary>
        protected virtual void RaiseConnectStatusChanged(EventArgs e)
        {
            if (ConnectStatusChanged != null)
            {
                ConnectStatusChanged(this, e);
            }
        }
        #endregion

        // Connection Functions

        #region Async_Calls

        public void Abort()
        {
            // abort all requests
            List<ConnectionInfo> cloned = new List<ConnectionInfo>(mActiveRequests);
            // Loops over a copy so the loop cannot fail if an entry's Abort changes
            // mActiveRequests while it runs.
            foreach (ConnectionInfo ci in cloned)
            {
                ci.Abort();
            }
        }


        /// <summary>
        /// Linear search comparing request references; returns null when req was never registered
        /// and throws on a null argument.
        /// </summary>
        private ConnectionInfo FindRequest(HttpWebRequest req)
        {
            if (req == null)
                throw new ArgumentNullException();

            foreach (ConnectionInfo ci in mActiveRequests)
            {
                if (ci.Request == req)
                    return ci;
            }
            return null;
        }

        public void AbortRequest(HttpWebRequest req)
        {
            // Precondition: req must have been registered through AddRequest, because FindRequest
            // returns null otherwise.
            ConnectionInfo ci = FindRequest(req);
            ci.Abort();
        }

        internal ConnectionInfo RemoveRequest(HttpWebRequest req)
        {
            ConnectionInfo ci = FindRequest(req);
            // Unlike FindRequest, a request that is not registered is an error here rather than a
            // null result.
            if (ci == null)
                throw new Exception("HttpWebRequest not found");
            mActiveRequests.Remove(ci);
            return ci;
        }

        public void AddRequest(HttpWebRequest req)
        {
            // Registers the request with no requesting object attached.
            mActiveRequests.Add(new ConnectionInfo(req, null));
        }


        /// <summary>
        /// Pairs a running HttpWebRequest with the object that asked for it, so requests can be
        /// found and removed by their HttpWebRequest.
        /// </summary>
        public class ConnectionInfo
        {
            private HttpWebRequest mRequest;
            private object mRequestingObject;

            public ConnectionInfo(HttpWebRequest req, object reqo)
            {
                mRequest = req;
                mRequestingObject = reqo;
            }

            public HttpWebRequest Request { get { return mRequest; } }
            public object RequestingObject { get { return mRequestingObject; } }

            public bool Abort()
            {
                    return false;
            }
        }
         

      
        #endregion

        #region Log

        public void Log(string s)
        {         
            if (mLogDelegate != null)
                mLogDelegate(s,ansColor);
        }
        #endregion



        /// <summary>
        /// Finialize the httpwebrequest.
        /// </summary>
        /// <param name="req"></param>
        public static void FinalizeRequest(HttpWebRequest req)
        {

        }

        #region Login
       
        /// <summary>
        /// Callback
        /// </summary>
        /// <param name="result"></param>
        private void CheckUserCallBack(IAsyncResult result)
        {
            try
            {
                // Any failure here ends in the catch: a network or HTTP error from EndGetResponse,
                // a missing accountid key, or a value int.Parse rejects; in each case Connected is
                // cleared and mAccountID keeps its old value.
                mAccountID = int.Parse(ReadAnswer(result)["accountid"]);
                mConnected = true;
            }
            catch (Exception e)
            {
                mConnected = false;
                Log("CheckUserID failed: " + e.Message);
            }
            // Raised on success and failure alike, so listeners must check Connected to tell the
            // two apart.
            RaiseConnectStatusChanged(EventArgs.Empty);
        }

        public void CheckUserID(string deviceID)
        {
            // Escaping keeps characters such as '&' or spaces in the device id from splitting the
            // query string; the result arrives later in CheckUserCallBack.
            SendRequest("checkuser?deviceid=" + WWW.EscapeURL(deviceID), CheckUserCallBack);
        }


        #endregion Login

        /// <summary>
        /// Callback Function Called After the Response has been read
        /// </summary>
        /// <param name="result"></param>
        private void CheckServerStatusCallBack(IAsyncResult result)
        {
            try
            {
                // All four keys must be present; a missing one throws KeyNotFoundException, so
                // values assigned before it keep their new values while the catch sets the status
                // back to -1.
                Dictionary<string, string> answer = ReadAnswer(result);
                mServerVersion = int.Parse(answer["version"]);
                mServerStatusMessage = answer["message"];
                mServerMOTD = answer["motd"];
                // Set last: once the status reads online, the other answers are in place.
                mServerStatus = int.Parse(answer["status"]);
                mConnected = true;
            }
            catch (Exception e)
            {
                mServerStatus = -1;
                mConnected = false;
                Log("CheckServerStatus failed: " + e.Message);
            }
            RaiseConnectStatusChanged(EventArgs.Empty);
        }


        /// <summary>
        /// Check the StatusServer
        /// </summary>
        public void CheckServerStatus(string platform, string OSVersion, int appVersion, int subVersion)
        {
            // For platform "Android", OS "8.1", appVersion 3 and subVersion 2 the query is
            // status?platform=Android&os=8.1&version=3.2; the two integers are not escaped.
            SendRequest("status?platform=" + WWW.EscapeURL(platform) + "&os=" + WWW.EscapeURL(OSVersion) + "&version=" + appVersion + "." + subVersion, CheckServerStatusCallBack);
        }

        /// <summary>
        /// Starts a GET of ServerAdress + query; the callback runs on another thread. Without an
        /// address nothing is sent and the game stays offline.
        /// </summary>
        private void SendRequest(string query, AsyncCallback callBack)
        {
            if (String.IsNullOrEmpty(mServerAdress))
                return;
            try
            {
                // The query is appended directly with no separator, so the address must already
                // end with whatever precedes the query, such as a slash.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(mServerAdress + query);
                Log("Request: " + req.RequestUri);
                // The request itself is the async state: ReadAnswer casts AsyncState back to
                // HttpWebRequest to end it, so these two must stay paired.
                req.BeginGetResponse(callBack, req);
            }
            catch (Exception e)
            {
                // Errors while creating or starting the request are only logged; no callback runs
                // then, so Connected and the status keep their values and no event is raised.
                Log("Request failed: " + e.Message);
            }
        }

        /// <summary>
        /// Ends the request and reads its answer: one key=value a line.
        /// </summary>
        private Dictionary<string, string> ReadAnswer(IAsyncResult result)
        {
            // EndGetResponse throws on network or HTTP errors; the callers catch this and treat it
            // as a failed check.
            HttpWebRequest req = (HttpWebRequest)result.AsyncState;
            using (WebResponse resp = req.EndGetResponse(result))
            using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
            {
                // Stored before parsing, so LastServerResponse shows the body even when a later
                // key lookup fails.
                mLastServerResponse = reader.ReadToEnd();
            }
            Log("Answer: " + mLastServerResponse);

            Dictionary<string, string> answer = new Dictionary<string, string>();
            // Lines are split on '\n' only, and Trim removes a trailing '\r'. The first '='
            // separates key from value, so "motd=a=b" gives key "motd" and value "a=b". Lines with
            // no '=' or starting with '=' are skipped, and a repeated key keeps its last value.
            foreach (string line in mLastServerResponse.Split('\n'))
            {
                int split = line.IndexOf('=');
                if (split > 0)
                    answer[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
            }
            return answer;
        }

        #region Server Account update

        /// <summary>
        /// Update the account
        /// </summary>
        public int UpdateAccount(string username, string password, UpdateAccountDelegate deferredAction)
        {
            return -1;
        }

        void GetAccountStatusCallBack(IAsyncResult result)
        {
           
        }


        #endregion


        #region Mesh_Module_Upload 

        string mContentType = "application/x-zip-compressed";
        string mFileName = String.Empty;
        string mBoundary = String.Empty;
        Dictionary<string, string> mNVC = new Dictionary<string, string>();

        public delegate void UploadFinishedDelegate(int result, int file_id);
        public UploadFinishedDelegate mUploadFinishedDelegate = null;

        /// <summary>
        /// wrapper for the uploadfile function
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="filename"></param>
        /// <param name="contentType"></param>
        /// <param name="nvc"></param>
        public void HttpUploadFile(Stream stream, string filename, string contentType, Dictionary<string, string> nvc, UploadFinishedDelegate uploadFinishedDelegate)
        {
        }

        public void HttpUploadFile(string url, Stream stream, string filename, string contentType, Dictionary<string, string> nvc, UploadFinishedDelegate uploadFinishedDelegate)
        {

        }

        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {



        }

        /// <summary>
        /// Callback
        /// </summary>
        /// <param name="asynchronousResult"></param>
        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
         

        }


        #endregion

        #region Download

        private Stream mDownloadStream;
        public delegate void DownloadFinishedDelegate(Stream downloadStream,string filename);
        public DownloadFinishedDelegate mDownloadFinishedDelegate;

        public void HttpDownloadFile(string file,DownloadFinishedDelegate downloadFinishedDelegate)
        {
         
        }

        
        /// <summary>
        /// Copies 32 KB at a time until Read returns 0 at the end of input; it does not rewind,
        /// flush or close either stream.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
        byte[] buffer = new byte[32768];
        int read;
        while ((read = input.Read(buffer, 0, buffer.Length)) > 0) 
        {
            output.Write(buffer, 0, read);
        }
    }

        /// <summary>
        /// DownloadCallBack
        /// </summary>
        /// <param name="result"></param>
        public void DownloadCallBack(IAsyncResult result)
        {
         }

        #endregion



        /// <summary>
        /// The values are powers of two so they combine with |; for example DebugUpload | Admin is
        /// 9, and Default (0) means no flag is set.
        /// </summary>
        [Flags()]
        public enum UserPermissions
        {
            Default = 0,
            DebugUpload = 1,
            UploadIgnore = 2,
            UploadOverWriteCreator = 4,
            Admin = 8,
        }




    }


}
