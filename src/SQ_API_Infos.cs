/*
 * Holds app-wide settings and session state for the API layer: the server base URL, credentials,
 * connectivity flags and version checks. Several values load lazily. The user password and user
 * hash come from the Players table on first read while empty. The local database version comes
 * from Parametres, and hasJustUpdate is computed from PlayerPrefs once per session. Other
 * components poll the connectivity flags set here before making requests.
 */
using UnityEngine;

public class SQ_API_Infos : MonoBehaviour
{
		public bool failLogin = false;
		public bool failLoginWithoutInternet = false;
		public bool debugTimeout = false;

		/// <summary>
		/// Nullable so that null means the update check has not run yet this session.
		/// </summary>
		private bool? _hasJustUpdate;
		private string _myAppHash = "60";
		public string moPubAdUnit = "YOUR_MOPUB_AD_UNIT_ID";

		public string baseUrl {
				get {
						return "https://api.quizgame.example/index.php/" + myAppHash;
				}
		}
		public string secretKey {
				get {
						return "YOUR_SECRET_KEY";
				}
		}

		public string myAppHash {
				get{ return _myAppHash; }
		}

		/// <summary>
		/// True when PlayerPrefs has no stored myAppHash or one that differs from the current hash.
		/// Example: stored "59" and current "60" gives true. The result is cached, so later reads
		/// do not touch PlayerPrefs.
		/// </summary>
		public bool hasJustUpdate {
				get {
						if (!_hasJustUpdate.HasValue) {
								bool hasJU = false;
								if (PlayerPrefs.HasKey ("myAppHash")) {
										if (PlayerPrefs.GetString ("myAppHash").Equals (myAppHash)) {
												hasJU = false;
										} else {
												hasJU = true;
										}
								} else {
										hasJU = true;
								}
								
								_hasJustUpdate = hasJU;
								
								Debug.LogWarning ("Has Just Update His AppHash : " + _hasJustUpdate.Value);
								if (_hasJustUpdate.Value)
										Debug.LogWarning ("From " + PlayerPrefs.GetString ("myAppHash") + " to " + myAppHash);
						}
				
				
				
				
						return _hasJustUpdate.Value;
				}
		}

		/// <summary>
		/// Stores the current hash so the next session's check compares equal, and sets the cached
		/// flag to true for the rest of this session.
		/// </summary>
		public void AfterUpdate ()
		{
				_hasJustUpdate = true;
				PlayerPrefs.SetString ("myAppHash", myAppHash);
		}

		public string userName = "MOI";
		public string FBuserName = "FBanonymous";
		private string _userPassword = string.Empty;

		public string userPassword {
				get {
						// Loads from the first Players row only while the field is empty and a row
						// exists; a value assigned through the setter is kept as is.
						if (string.IsNullOrEmpty (_userPassword) && DatabaseHandler.database.SelectItemFromTable ("Players", "playerPassword", string.Empty, -1).Count > 0) {
								_userPassword = DatabaseHandler.database.SelectItemFromTable ("Players", "playerPassword", string.Empty, -1) [0].FindData ("playerPassword").dataValue.ToString ();
						}
						return _userPassword;
				}
				set { _userPassword = value; }
		}

		public string userEmail = "anonymous@mail.example";

		public bool pingHasTimeOut = false;
		public bool needToSeeAds = true;
		public bool _internetReachable = false;

		public bool internetReachable {
				get {
						
						// Either debug flag forces this to false regardless of the stored value.
						return failLogin || debugTimeout ? false : _internetReachable;
				}
				set {
						Debug.Log ("Changing internet reachable:" + value);
						_internetReachable = value;
				}
		}

		public float timeOutTime = 5f;
	
		public bool connectionHasBeenChecked = false;
	
		public string Login_cookie = string.Empty;
		private string _user_hash = string.Empty;
		public string temporary_user_hash = string.Empty;
		public string User_hash {
				get {
						// Same lazy load as userPassword, reading playerHash from the first
						// Players row.
						if (string.IsNullOrEmpty (_user_hash) && DatabaseHandler.database.SelectItemFromTable ("Players", "playerHash", string.Empty, -1).Count > 0) {
								_user_hash = DatabaseHandler.database.SelectItemFromTable ("Players", "playerHash", string.Empty, -1) [0].FindData ("playerHash").dataValue.ToString ();
						}
			
						return _user_hash;
				}
				set { _user_hash = value; }
		}
	
		/// <summary>
		/// Returns true when the key is missing (after writing 0) or when the stored value is 0, so
		/// it stays true until something writes a non-zero value.
		/// </summary>
		public bool firstLaunch {
				get {
						if (PlayerPrefs.HasKey ("firstLaunch"))
								return PlayerPrefs.GetInt ("firstLaunch") == 0 ? true : false;
						else {
								PlayerPrefs.SetInt ("firstLaunch", 0);
								return true;
						}
				}
		}

		public bool levelsLoaded = false;
		public bool FBIDhasBeenSet = false;
	
		/// <summary>
		/// Compares the app hash reported by the APP component with the distantID parameter stored
		/// in the local database.
		/// </summary>
		public bool UpToDate {
				get {
						return App_hash == localBDDVersion;
				}
		}

		/// <summary>
		/// "-2" marks that the local version has not been read yet; the first read takes the first
		/// matching Parametres row.
		/// </summary>
		private string _localVersion = "-2";

		public string localBDDVersion {
				get {
						if (_localVersion == "-2")
								_localVersion = (string)DatabaseHandler.database.SelectItemFromTable ("Parametres", "value", " key = 'distantID'", -1) [0].FindData ("value").dataValue;
	
						return _localVersion;
				}
		}

		public string App_version {
				get {
						return SQ.API.APP.version;
				}
		}

		public string App_hash {
				get {
						return SQ.API.APP.appHash;
				}
		}
	
}
