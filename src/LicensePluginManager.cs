/// <summary>
/// Runs a license check against a native licensing plugin and broadcasts the outcome as
/// LicensedEvent or LicenseFailedEvent. StartLicensing loads key material and persisted retry
/// state, then sends Init; the plugin's init callback triggers RequestLicenseCheck, which sends
/// CheckLicense with a fresh nonce and arms a 30-second timeout that UpdateOrdered advances. A data
/// callback is verified in ProcessResponse and mapped to a LicenseState, which ApplyLicenseState
/// turns into an event. The retry counter and time of the last successful check persist in
/// PlayerPrefs, encrypted with a cipher keyed by the bundle's ASCII bytes and Base64-encoded.
/// </summary>
public class LicensePluginManager : PluginManager
{
	/// <summary>
	/// Filled by ParseResponse from the signed data, whose fields run
	/// code|nonce|package|version|user|timestamp.
	/// </summary>
	protected class LicenseResponse
	{
		public string ExtraData;

		public int Nonce;

		public string PackageName;

		public LicensePluginManager.LicenseResponseCode ResponseCode;

		public long Timestamp;

		public string UserId;

		public string VersionCode;
	}

	/// <summary>
	/// Callback casts the plugin's number straight to this type, so a value not listed here falls
	/// to ProcessResponse's default branch.
	/// </summary>
	public enum LicenseResponseCode
	{
		LICENSED = 0,
		LICENSED_OLD_KEY = 2,
		NOT_LICENSED = 1,
		ERROR_CONTACTING_SERVER = 257,
		ERROR_INVALID_PACKAGE_NAME = 258,
		ERROR_MISMATCHED_USER_IDENTIFIER = 259,
		ERROR_NON_MATCHING_UID = 5,
		ERROR_SERVER_FAILURE = 4,
		ERROR_NOT_MARKET_MANAGED = 3
	}

	public enum LicenseState
	{
		Licensed = 0,
		NotLicensed = 1,
		Retry = 2
	}

	public class LicensedEvent
	{
	}

	public class LicenseFailedEvent
	{
		/// <summary>
		/// Carries Deny's argument: false for a NotLicensed answer, true when retries are exhausted
		/// or the state is invalid.
		/// </summary>
		public bool Terminal;
	}

	/// <summary>
	/// Equal to int.MaxValue; it is both the retry ceiling and the value stored after a NotLicensed
	/// answer, so the next Retry is denied.
	/// </summary>
	private const int MAX_RETRIES = 2147483647;

	private const string LK_LICENSE_MAX_RETRIES = "licenseMaxRetries";

	private const string LK_LICENSE_TIMESTAMP = "licenseTimestamp";

	private const double LICENSE_CHECK_TIMEOUT = 30.0;

	/// <summary>
	/// 168 hours is seven days: a Retry is tolerated only while the last successful check is newer
	/// than this.
	/// </summary>
	private const int RETRY_TIMEOUT_IN_HOURS = 168;

	/// <summary>
	/// Persisted retry counter: incremented on each tolerated Retry, reset to 0 on Licensed, set to
	/// MAX_RETRIES on NotLicensed.
	/// </summary>
	private int mMaxRetries;

	/// <summary>
	/// UTC time of the last Licensed result; StartLicensing backdates it by 168 hours, so without a
	/// stored value a Retry is denied.
	/// </summary>
	private System.DateTime mLastLicenseCheck;

	private string mPackage;

	/// <summary>
	/// Sent with CheckLicense; the signed response must echo it.
	/// </summary>
	private int mNonce;

	private System.Security.Cryptography.RandomNumberGenerator mRandom;

	private byte[] mSalt;

	private byte[] mPublicKey;

	private bool mInitialized;

	/// <summary>
	/// Set while a check is pending and cleared by LogReturnParams and Deny; a RequestLicenseCheck
	/// made meanwhile is ignored.
	/// </summary>
	private bool mInProgress;

	private LicensePluginManager.LicenseState mLicenseState;

	private App.Configuration.XorCipher mObfuscator;

	/// <summary>
	/// Holds the pending timeout callback, which can fire only because UpdateOrdered calls its
	/// Update.
	/// </summary>
	private AppConfig.Scheduler mTimeout;

	private string mBundle;

	private string mVersion;

	public LicensePluginManager()
	{
		mRandom = System.Security.Cryptography.RandomNumberGenerator.Create();
		mTimeout = new AppConfig.Scheduler();
	}

	[System.Runtime.CompilerServices.SpecialName]
	protected override string PluginClassName()
	{
		return "LicenseForwarder";
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		// Runs after the base update, which may already have delivered a queued callback and
		// cleared the timeout.
		mTimeout.Update();
	}

	protected override void Callback(string message)
	{
		if (!string.IsNullOrEmpty(message))
		{
			this.ReturnParams = message.Split(';');
		}
		// An empty message leaves ReturnParams as it was; if nothing is there, only a warning is
		// logged.
		if (this.ReturnParams != null && this.ReturnParams.Length > 0)
		{
			int value;
			switch (this.ReturnParams[0])
			{
			// Field 1 is the plugin's version code, which a signed response must later match; the
			// first license check starts here.
			case "init":
				App.Core.Global.LogCategoryInfo(LogCat.PLUGINS, "got init callback, performing license check", null);
				mVersion = this.ReturnParams[1];
				mInitialized = true;
				RequestLicenseCheck(false);
				break;
			case "data":
				// Field 1 is the response code (0, LICENSED, if unparseable, which still goes
				// through the signature checks), field 2 the signed data and field 3 the
				// signature.
				int.TryParse(this.ReturnParams[1], out value);
				ProcessResponse((LicensePluginManager.LicenseResponseCode)value, this.ReturnParams[2], this.ReturnParams[3]);
				break;
			case "error":
				ApplyLicenseState(LicensePluginManager.LicenseState.Retry);
				break;
			}
		}
		else
		{
			App.Core.Global.LogCategoryWarning(LogCat.PLUGINS, "empty callback", null);
		}
	}

	public void RequestLicenseCheck(bool isServerReachable)
	{
		// Applies Licensed without contacting the plugin; StartLicensing passes true in the
		// editor.
		if (isServerReachable)
		{
			App.Core.Global.LogCategoryInfo(LogCat.PLUGINS, "36", null);
			ApplyLicenseState(LicensePluginManager.LicenseState.Licensed);
		}
		else if (this.mInProgress)
		{
			App.Core.Global.LogCategoryInfo(LogCat.PLUGINS, "License check in progress", null);
		}
		else
		{
			this.mInProgress = true;
			// The timeout is armed before the initialization check, so the uninitialized path
			// still reaches ApplyLicenseState(Retry), which clears it.
			mTimeout.AddAfterSeconds(OnCheckTimeout, LICENSE_CHECK_TIMEOUT);
			if (this.mInitialized)
			{
				this.mNonce = NextNonce();
				this.SendCommand("CheckLicense", new string[1]
				{
					this.mNonce.ToString()
				});
			}
			else
			{
				App.Core.Global.LogCategoryError(LogCat.PLUGINS, "37", null);
				ApplyLicenseState(LicensePluginManager.LicenseState.Retry);
			}
		}
	}

	private int NextNonce()
	{
		byte[] bytes = new byte[4];
		mRandom.GetBytes(bytes);
		// Masking the sign bit keeps the nonce non-negative; e.g. bytes that read as -5
		// (0xFFFFFFFB) become 2147483643.
		return System.BitConverter.ToInt32(bytes, 0) & int.MaxValue;
	}

	/// <summary>
	/// Slices the Base64-decoded blob: the 256 bytes starting at offset 33 become the public key
	/// and the last 3 bytes the salt, so the blob must hold at least 289 bytes or indexing throws.
	/// </summary>
	protected void LoadKeys(string pk)
	{
		byte[] array = System.Convert.FromBase64String(pk);
		this.mPublicKey = new byte[256];
		this.mSalt = new byte[3];
		for (int i = 0; i < 256; i++)
		{
			this.mPublicKey[i] = array[i + 33];
		}
		for (int j = 0; j < this.mSalt.Length; j++)
		{
			this.mSalt[j] = array[array.Length - this.mSalt.Length + j];
		}
	}

	/// <summary>
	/// Hides the base boolean check; here it marks a response as unusable and treats it as a Retry.
	/// </summary>
	protected new void HasReturnParams()
	{
		ApplyLicenseState(LicensePluginManager.LicenseState.Retry);
	}

	/// <summary>
	/// Every branch ends in LogReturnParams or Deny, which both broadcast an event, clear
	/// mInProgress and cancel the timeout.
	/// </summary>
	protected void ApplyLicenseState(LicensePluginManager.LicenseState state)
	{
		switch (state)
		{
		case LicensePluginManager.LicenseState.Licensed:
			SetRetryCount(0);
			SaveLastCheck();
			if (this.mLicenseState != LicensePluginManager.LicenseState.Licensed)
			{
				App.Core.Global.LogCategoryInfo(LogCat.PLUGINS, "sending 'licensed' upon server response 'licensed'", null);
				this.mLicenseState = LicensePluginManager.LicenseState.Licensed;
			}
			LogReturnParams();
			break;
		case LicensePluginManager.LicenseState.Retry:
			// Both conditions must hold; e.g. with the last success 100 hours ago and 3 retries so
			// far, the counter becomes 4 and LicensedEvent is broadcast, while at 170 hours the
			// check is denied.
			if (this.mMaxRetries < MAX_RETRIES && this.mLastLicenseCheck.AddHours(RETRY_TIMEOUT_IN_HOURS) > System.DateTime.UtcNow)
			{
				SetRetryCount(this.mMaxRetries + 1);
				if (this.mLicenseState != LicensePluginManager.LicenseState.Licensed)
				{
					App.Core.Global.LogCategoryInfo(LogCat.PLUGINS, "sending 'licensed' upon server response 'retry'", null);
					this.mLicenseState = LicensePluginManager.LicenseState.Licensed;
				}
				LogReturnParams();
			}
			else
			{
				App.Core.Global.LogCategoryInfo(LogCat.PLUGINS, "38", null);
				this.mLicenseState = LicensePluginManager.LicenseState.NotLicensed;
				Deny(true);
			}
			break;
		case LicensePluginManager.LicenseState.NotLicensed:
			this.mLicenseState = LicensePluginManager.LicenseState.NotLicensed;
			// Storing the ceiling makes every later Retry deny until a Licensed answer resets the
			// count to 0.
			SetRetryCount(MAX_RETRIES);
			App.Core.Global.LogCategoryInfo(LogCat.PLUGINS, "39", null);
			Deny(false);
			break;
		default:
			App.Core.Global.LogCategoryError(LogCat.PLUGINS, "invalid license response " + state, null);
			Deny(true);
			break;
		}
	}

	/// <summary>
	/// Logs the bytes as one lowercase hex string, two digits per byte; e.g. {0x0a, 0xff} logs
	/// "0aff".
	/// </summary>
	protected void LogBytes(byte[] salt)
	{
		string empty = string.Empty;
		byte[] values = salt;
		App.Core.Global.LogInfo(string.Join(empty, System.Array.ConvertAll<byte, string>(values, ByteToHex)), null);
	}

	/// <summary>
	/// Keys and cipher are set up before LoadRetryCount and LoadLastCheck read encrypted prefs, and
	/// the defaults set here remain only when no stored value parses.
	/// </summary>
	public void StartLicensing(string pkg, string bundle, string pk)
	{
		this.mPackage = pkg;
		this.mNonce = 0;
		this.mVersion = string.Empty;
		this.mBundle = bundle;
		LoadKeys(pk);
		this.mObfuscator = new App.Configuration.XorCipher(System.Text.Encoding.ASCII.GetBytes(this.mBundle));
		this.mMaxRetries = MAX_RETRIES;
		this.mLastLicenseCheck = System.DateTime.UtcNow.AddHours(-RETRY_TIMEOUT_IN_HOURS);
		// In the editor the plugin is never contacted and the check succeeds at once.
		bool flag = UnityEngine.Application.isEditor;
		if (flag)
		{
			this.mInitialized = true;
			RequestLicenseCheck(flag);
		}
		else
		{
			LoadRetryCount();
			LoadLastCheck();
			App.Core.Global.LogCategoryInfo(LogCat.PLUGINS, "initializing " + this.mMaxRetries + ", " + this.mLastLicenseCheck + ", " + bundle, null);
			// Covers the Init round trip: if no init callback arrives in 30 seconds,
			// OnCheckTimeout applies Retry.
			mTimeout.AddAfterSeconds(OnCheckTimeout, LICENSE_CHECK_TIMEOUT);
			this.SendCommand("Init", new string[1]
			{
				pkg
			});
		}
	}

	/// <summary>
	/// Splits the text at ':' and the first part at '|'. Returns null when fewer than six fields
	/// precede the first ':'; unparseable numbers become 0, and extra data is kept only when
	/// exactly one ':' appears.
	/// </summary>
	protected LicensePluginManager.LicenseResponse ParseResponse(string data)
	{
		string[] array = data.Split(':');
		if (array.Length == 0)
		{
			App.Core.Global.LogError("blank response", null);
			return null;
		}
		string[] array2 = array[0].Split('|');
		if (array2.Length < 6)
		{
			App.Core.Global.LogError("wrong number of fields in response data", null);
			return null;
		}
		LicensePluginManager.LicenseResponse result = new LicensePluginManager.LicenseResponse();
		int value;
		int.TryParse(array2[0], out value);
		result.ResponseCode = (LicensePluginManager.LicenseResponseCode)value;
		int.TryParse(array2[1], out result.Nonce);
		result.PackageName = array2[2];
		result.VersionCode = array2[3];
		result.UserId = array2[4];
		long.TryParse(array2[5], out result.Timestamp);
		if (array.Length == 2)
		{
			result.ExtraData = array[1];
		}
		return result;
	}

	/// <summary>
	/// Hides the base logger; here it broadcasts success and ends the pending check.
	/// </summary>
	protected new void LogReturnParams()
	{
		ControlNode.Broadcast(new LicensePluginManager.LicensedEvent(), true);
		this.mInProgress = false;
		this.mTimeout.Clear();
	}

	protected void Deny(bool terminal = true)
	{
		ControlNode.Broadcast(new LicensePluginManager.LicenseFailedEvent
		{
			Terminal = terminal
		}, true);
		this.mInProgress = false;
		this.mTimeout.Clear();
	}

	protected void SetRetryCount(int maxRetries)
	{
		this.WriteEncryptedPref(LK_LICENSE_MAX_RETRIES, maxRetries.ToString());
		this.mMaxRetries = maxRetries;
	}

	/// <summary>
	/// Fired through mTimeout when no answer arrives within 30 seconds, and counted as a Retry.
	/// </summary>
	public void OnCheckTimeout()
	{
		App.Core.Global.LogCategoryInfo(LogCat.PLUGINS, "license check timeout", null);
		this.mTimeout.Clear();
		ApplyLicenseState(LicensePluginManager.LicenseState.Retry);
	}

	protected void ProcessResponse(LicensePluginManager.LicenseResponseCode response, string signedData, string signature)
	{
		// Only the three answers that carry signed data are verified; error codes go straight to
		// the switch. The signed data must verify and then match, field by field, the code
		// received, the nonce sent, the package from StartLicensing and the version from the init
		// callback, and name a user; any failure becomes a Retry through HasReturnParams.
		if (response == LicensePluginManager.LicenseResponseCode.LICENSED || response == LicensePluginManager.LicenseResponseCode.NOT_LICENSED || response == LicensePluginManager.LicenseResponseCode.LICENSED_OLD_KEY)
		{
			if (!this.VerifySignature(signedData, signature))
			{
				App.Core.Global.LogError("40", null);
				HasReturnParams();
				return;
			}
			LicensePluginManager.LicenseResponse responseData = ParseResponse(signedData);
			if (responseData == null)
			{
				App.Core.Global.LogError("could not parse response", null);
				HasReturnParams();
				return;
			}
			if (responseData.ResponseCode != response)
			{
				App.Core.Global.LogError("response codes do not match, " + responseData.ResponseCode + " != " + response, null);
				HasReturnParams();
				return;
			}
			if (responseData.Nonce != this.mNonce)
			{
				App.Core.Global.LogError("nonce does not match", null);
				HasReturnParams();
				return;
			}
			if (!responseData.PackageName.Equals(this.mPackage))
			{
				App.Core.Global.LogError("package name does not match", null);
				HasReturnParams();
				return;
			}
			if (!responseData.VersionCode.Equals(this.mVersion))
			{
				App.Core.Global.LogError("version codes do not match, " + responseData.VersionCode + " != " + this.mVersion, null);
				HasReturnParams();
				return;
			}
			if (string.IsNullOrEmpty(responseData.UserId))
			{
				App.Core.Global.LogError("user identifier is empty", null);
				HasReturnParams();
				return;
			}
		}
		switch (response)
		{
		case LicensePluginManager.LicenseResponseCode.LICENSED:
		case LicensePluginManager.LicenseResponseCode.LICENSED_OLD_KEY:
			App.Core.Global.LogInfo("licensed", null);
			ApplyLicenseState(LicensePluginManager.LicenseState.Licensed);
			break;
		case LicensePluginManager.LicenseResponseCode.NOT_LICENSED:
			App.Core.Global.LogInfo("not licensed", null);
			ApplyLicenseState(LicensePluginManager.LicenseState.NotLicensed);
			break;
		case LicensePluginManager.LicenseResponseCode.ERROR_CONTACTING_SERVER:
			App.Core.Global.LogError("error contacting licensing server", null);
			ApplyLicenseState(LicensePluginManager.LicenseState.Retry);
			break;
		case LicensePluginManager.LicenseResponseCode.ERROR_SERVER_FAILURE:
			App.Core.Global.LogError("an error has occured on the licensing server", null);
			ApplyLicenseState(LicensePluginManager.LicenseState.Retry);
			break;
		case LicensePluginManager.LicenseResponseCode.ERROR_NON_MATCHING_UID:
			App.Core.Global.LogError("41", null);
			ApplyLicenseState(LicensePluginManager.LicenseState.Retry);
			break;
		case LicensePluginManager.LicenseResponseCode.ERROR_INVALID_PACKAGE_NAME:
			App.Core.Global.LogError("invalid package name", null);
			// Like the three error branches above, these end as a Retry, here by way of
			// HasReturnParams.
			HasReturnParams();
			break;
		case LicensePluginManager.LicenseResponseCode.ERROR_MISMATCHED_USER_IDENTIFIER:
			App.Core.Global.LogError("user identifier not matching", null);
			HasReturnParams();
			break;
		case LicensePluginManager.LicenseResponseCode.ERROR_NOT_MARKET_MANAGED:
			App.Core.Global.LogError("application is not market managed", null);
			HasReturnParams();
			break;
		default:
			App.Core.Global.LogError("unknown response code for license check", null);
			HasReturnParams();
			break;
		}
	}

	/// <summary>
	/// Hashes the UTF-8 data, runs the Base64-decoded signature through a transform keyed by the
	/// salt and public key, and compares the hash with the last hash.Length bytes of the output;
	/// e.g. a 20-byte hash is matched against the final 20 bytes.
	/// </summary>
	protected bool VerifySignature(string data, string signature)
	{
		App.Configuration.Hasher hasher = new App.Configuration.Hasher();
		byte[] hash = hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(data));
		byte[] array = System.Convert.FromBase64String(signature);
		App.Configuration.CipherTransform transform = new App.Configuration.CipherTransform(new App.Configuration.KeyBytes(this.mSalt), new App.Configuration.KeyBytes(this.mPublicKey), false);
		byte[] array2 = new byte[transform.A()];
		transform.a(array, 0, array2, 0);
		bool flag = true;
		for (int i = 0; i < hash.Length; i++)
		{
			flag = flag && hash[i] == array2[array2.Length - hash.Length + i];
		}
		return flag;
	}

	/// <summary>
	/// A missing key, an empty value, bad Base64 and a decoding error all yield an empty string,
	/// which the callers' TryParse rejects, so the defaults stay.
	/// </summary>
	private string ReadEncryptedPref(string key)
	{
		if (!UnityEngine.PlayerPrefs.HasKey(key))
		{
			App.Core.Global.LogInfo("readEncryptedPref, key " + key + " not found", null);
			return string.Empty;
		}
		string @string = UnityEngine.PlayerPrefs.GetString(key, string.Empty);
		if (string.IsNullOrEmpty(@string))
		{
			App.Core.Global.LogInfo("readEncryptedPref (" + key + "): value is empty", null);
			return string.Empty;
		}
		try
		{
			byte[] bytes = System.Convert.FromBase64String(@string);
			byte[] bytes2 = this.mObfuscator.Decrypt(bytes, 0);
			return System.Text.Encoding.UTF8.GetString(bytes2);
		}
		catch (System.Exception)
		{
			App.Core.Global.LogInfo("readEncryptedPref (" + key + "): decoding error", null);
			return string.Empty;
		}
	}

	private void LoadRetryCount()
	{
		string value = ReadEncryptedPref(LK_LICENSE_MAX_RETRIES);
		int result;
		if (int.TryParse(value, out result))
		{
			mMaxRetries = result;
		}
	}

	private void LoadLastCheck()
	{
		string value = ReadEncryptedPref(LK_LICENSE_TIMESTAMP);
		System.DateTime result;
		if (System.DateTime.TryParse(value, out result))
		{
			mLastLicenseCheck = result;
		}
	}

	private void WriteEncryptedPref(string key, string value)
	{
		// Deletes, writes, then reads back to confirm; a mismatch is only logged.
		UnityEngine.PlayerPrefs.DeleteKey(key);
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(value);
		byte[] inBuf = this.mObfuscator.Encrypt(bytes, 0);
		string encoded = System.Convert.ToBase64String(inBuf);
		UnityEngine.PlayerPrefs.SetString(key, encoded);
		if (!UnityEngine.PlayerPrefs.GetString(key).Equals(encoded))
		{
			App.Core.Global.LogError("error, could not write player prefs value for " + key, null);
		}
	}

	private void SaveLastCheck()
	{
		mLastLicenseCheck = System.DateTime.UtcNow;
		// Stored in the current culture's DateTime.ToString format, which LoadLastCheck reads back
		// with DateTime.TryParse.
		WriteEncryptedPref(LK_LICENSE_TIMESTAMP, mLastLicenseCheck.ToString());
	}

	private static string ByteToHex(byte value)
	{
		return value.ToString("x2");
	}
}
