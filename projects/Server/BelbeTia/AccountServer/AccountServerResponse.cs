/*
 * Defines the records that AccountServerManager keeps in its pending lists while a web call runs,
 * and the delegate types those calls are started through with BeginInvoke and finished with
 * EndInvoke.
 */
using System.IO;

namespace BelbeTia.AccountServer
{
    public partial class AccountServerManager
    {
        /// <summary>
        /// Pairs the IAsyncResult from BeginInvoke with the delegate that started it, because
        /// EndInvoke has to be called on that same delegate to get the reply string.
        /// </summary>
        public class AccountServerResponse<T>
        {
            public System.IAsyncResult result { get; set; }
            public T requestDelegate { get; set; }
        }

        /// <summary>
        /// Keeps the request's arguments, so a caller of ProcessNotificationResponses can tell
        /// which registration each finished record belongs to.
        /// </summary>
        public class NotificationRegistryResponse : AccountServerResponse<AsyncMethodCallerNotificationRegistry>
        {
            public string ServerId { get; set; }
            public string TokenId { get; set; }
            public string Protocol { get; set; }
            public string Game { get; set; }
            public string Topics { get; set; }
        }

        #region "AccountDataResponsePOST"
        /// <summary>
        /// SearchData sets Model; ProcessPostResponses stores the reply text, with JSON nulls made
        /// empty, in Value.
        /// </summary>
        public class AccountDataResponsePOST : AccountServerResponse<AsyncMethodCallerAccountDataPOST>
        {
            public UserPropertyType Model;
            public string Key;
            public string Value;
            public Stream BlobValue;
            public bool Failed = false; 
        }
        #endregion
        

        #region "AccountDataResponseCoins"
        /// <summary>
        /// ProcessCoinsResponses fills Coins from data.value, or 0 when it is missing, and
        /// CoinsChange from coins_change.
        /// </summary>
        public class AccountDataResponseCoins : AccountServerResponse<AsyncMethodCallerAccountDataPOST>
        {
            public int Coins { get; set; }
            public int CoinsChange { get; set; }
            public bool Failed { get; set; }        }
        #endregion
        

        #region "AccountDataResponseGET"

        /// <summary>
        /// GetCloudData sets Model and, in its keyed form, Key. ProcessGetResponses puts the
        /// decoded result in Value.
        /// </summary>
        public class AccountDataResponseGET : AccountServerResponse<AsyncMethodCallerAccountDataGET>
        {
            public UserPropertyType Model;
			public string Key;
			public string Value;
            public Stream BlobValue;
            public bool Failed = false;
        }
        #endregion

        #region "AsyncMethodCaller delegate"
        // AsyncMethodCaller delegate definitions
        public delegate string AsyncMethodCallerAccountDataGET(string RESTURL);

        /// <summary>
        /// The POST delegates are bound to WebServiceClient.PostData and take the full URL and a
        /// JSON body.
        /// </summary>
        public delegate string AsyncMethodCallerAccountDataPOST(string RESTURL, string content);

        public delegate string AsyncMethodCallerNotificationRegistry(string RESTURL, string content);

        #endregion
    }
}
