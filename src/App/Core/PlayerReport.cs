/*
 * Gathers hardware and platform details into a report and derives a device id from it. The
 * constructor first builds the report: NativeHardware joins model, OS, CPU, memory, graphics and
 * network details as key=value pairs, and ReportBuilder encodes that text as Base64 UTF-8. It then
 * hashes the Unity device identifier on iPhone and Android, or the encoded report elsewhere, so on
 * other platforms the id depends on every reported detail. The static helpers read Android proc
 * and sysfs files or iOS strings and return fallbacks when these are unavailable.
 */
using System;
using System.Text;
using UnityEngine;
using AppConfig;

namespace App.Core
{
	public class DeviceInfo
	{
		private string _info;
		private string _deviceId;

		public DeviceInfo()
		{
			// Must run before the switch, because the non-mobile branch hashes GetInfo; run later,
			// it would hash null.
			this.GetInfo = ReportBuilder();

			switch (Application.platform)
			{
				case RuntimePlatform.IPhonePlayer:
				case RuntimePlatform.Android:
					this.DeviceId = HashUtility.Md5OfString( SystemInfo.deviceUniqueIdentifier );
					break;
				default:
					this.DeviceId = HashUtility.Md5OfString( this.GetInfo );
					break;
			}
		}

		#region Properties
		public string GetInfo
		{
			get { return this._info; }
			private set { this._info = value; }
		}

		public string DeviceId
		{
			get { return this._deviceId; }
			private set { this._deviceId = value; }
		}
		#endregion

		public string GetHardwareInfo() { return this.GetInfo; }

		public string GetDeviceHash() { return this.DeviceId; }

		/// <summary>The servers the game talks to: the address its requests try first and the update server.</summary>
		public string GetServerInfo()
		{
			string ip;
			int port;
			AssetLoader.A(out ip, out port);
			// A null or empty address prints as "-" and the port is left out.
			return "Server " + (string.IsNullOrEmpty(ip) ? "-" : ip + ":" + port) + ", update server " + Global.UpdateServer();
		}

		#region Static Methods
		/// <summary>
		/// On Android, the result is implementer;architecture;variant;part;revision from
		/// /proc/cpuinfo, with a field left empty when no line matches, so a file with none of
		/// those lines gives ";;;;". Elsewhere, or when the file cannot be read, it is
		/// SystemInfo.processorType.
		/// </summary>
		public static string GetCpuInfo()
		{
			string processorType = SystemInfo.processorType;

			if( Application.platform == RuntimePlatform.Android )
			{
				const string cpuInfoFile = "/proc/cpuinfo";

				string data = Global.ReadText( cpuInfoFile );
				if( data == null )
				{
					Global.LogError( "could not read cpu info.", null );
					return processorType;
				}

				string cpu_implementer = String.Empty;
				string cpu_architecture = String.Empty;
				string cpu_variant = String.Empty;
				string cpu_part = String.Empty;
				string cpu_revision = String.Empty;

				string[] lines = data.Split( '\n' );
				// When the file lists several cores, each later matching line overwrites the
				// earlier value, so the last core's values are kept.
				foreach( var line in lines )
				{
					if( line.StartsWith( "CPU implementer" ) ) {
						cpu_implementer = ExtractValue( line );
					} else if( line.StartsWith( "CPU architecture" ) ) {
						cpu_architecture = ExtractValue( line );
					} else if( line.StartsWith( "CPU variant" ) ) {
						cpu_variant = ExtractValue( line );
					} else if( line.StartsWith( "CPU part" ) ) {
						cpu_part = ExtractValue( line );
					} else if( line.StartsWith( "CPU revision" ) ) {
						cpu_revision = ExtractValue( line );
					}
				}

				processorType = cpu_implementer + ";" + cpu_architecture + ";" + cpu_variant + ";" + cpu_part + ";" + cpu_revision;
			}

			return processorType;
		}

		/// <summary>
		/// Android only: returns the raw text of the cpu0 maximum frequency file; other platforms
		/// and read failures give an empty string.
		/// </summary>
		public static string GetMaxCpuFrequency()
		{
			string processorFreq = String.Empty;

			if( Application.platform == RuntimePlatform.Android )
			{
				const string cpuFreqFile = "/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq";

				string data = Global.ReadText( cpuFreqFile );
				if( data == null ) {
					Global.LogError( "could not read cpu frequency.", null );
					return processorFreq;
				}

				processorFreq = data;
			}

			return processorFreq;
		}

		/// <summary>
		/// Same pattern as GetMaxCpuFrequency, reading the current scaling frequency of cpu0.
		/// </summary>
		public static string GetCurrentCpuFrequency()
		{
			string processorFreq = String.Empty;
			
			if( Application.platform == RuntimePlatform.Android )
			{
				const string cpuFreqCurrentFile = "/sys/devices/system/cpu/cpu0/cpufreq/scaling_cur_freq";

				string data = Global.ReadText( cpuFreqCurrentFile );
				if( data == null ) {
					Global.LogError( "could not read current cpu frequency.", null );
					return processorFreq;
				}

				processorFreq = data;
			}

			return processorFreq;
		}

		/// <summary>
		/// Returns the major iOS version, or -1 on other platforms. For "iPhone OS 9.3" the prefix
		/// is removed, the text before the first dot is "9", and the result is 9. If parsing fails,
		/// TryParse leaves version at 0.
		/// </summary>
		public static float GetIosVersion()
		{
			float version = -1.0f;
			
			if( Application.platform == RuntimePlatform.IPhonePlayer )
			{
				string os = SystemInfo.operatingSystem.Replace( "iPhone OS ", String.Empty );

				int dot = os.IndexOf( '.' );
				float.TryParse( dot > 0 ? os.Substring( 0, dot ) : os, out version );
			}
			
			return version;
		}

		/// <summary>
		/// On iPhone a non-empty PlayerPrefs "platform" string replaces SystemInfo.deviceModel.
		/// </summary>
		public static string GetDeviceModel()
		{
			string model = SystemInfo.deviceModel;
			
			if( Application.platform == RuntimePlatform.IPhonePlayer ) {
				string real = PlayerPrefs.GetString( "platform" );
				
				if( !String.IsNullOrEmpty( real ) )
					model = real;
			}

			return model;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Joins the entries from AssetLoader.GetNetworkInterfaces with "/" and no trailing
		/// separator, so entries a, b, c give "a/b/c"; a null array gives an empty string.
		/// </summary>
		private string NetworkInterfaces()
		{
			string macAddresses = String.Empty;

			string[] interfaces = AssetLoader.GetNetworkInterfaces();
			if( interfaces != null ) {
				for( int i = 0; i < interfaces.Length; i++ ) {
					macAddresses += interfaces[ i ];
					if( i < interfaces.Length - 1 ) {
						macAddresses += "/";
					}
				}
			}

			return macAddresses;
		}

		/// <summary>
		/// Fields follow the "U1&amp;" prefix as KEY=value pairs joined by "&amp;"; the non-mobile
		/// DeviceId hashes this exact text, so reordering or adding fields changes that id.
		/// </summary>
		private string NativeHardware {
			get {
				return "U1&" +
						"MODEL="             + GetDeviceModel() + "&" +
						"OS="                + SystemInfo.operatingSystem + "&" +
						"CPU="               + GetCpuInfo() + "&" +
						"CPU_COUNT="         + SystemInfo.processorCount + "&" +
						"CPU_FREQ="          + GetMaxCpuFrequency() + "&" +
						"SYS_MEM="           + SystemInfo.systemMemorySize + "&" +
						"VIDEO_MEMSIZE="     + SystemInfo.graphicsMemorySize + "&" +
						"VIDEO="             + SystemInfo.graphicsDeviceName + "&" +
						"GFX_VENDOR="        + SystemInfo.graphicsDeviceVendor + "&" +
						"GFX_DEVICEID="      + SystemInfo.graphicsDeviceID + "&" +
						"GFX_VENDORID="      + SystemInfo.graphicsDeviceVendorID + "&" +
						"GFX_APIVERSION="    + SystemInfo.graphicsDeviceVersion + "&" +
						"GFX_SHADERVERSION=" + SystemInfo.graphicsShaderLevel + "&" +
						"GFX_CAP_SHADOWS="   + SystemInfo.supportsShadows + "&" +
						"GFX_CAP_RENDERTEX=" + SystemInfo.supportsRenderTextures + "&" +
						"GFX_CAP_IMAGEFX="   + SystemInfo.supportsImageEffects + "&" +
						"MAC="               + NetworkInterfaces() + "&" +
						"DEVICE="            + SystemInfo.deviceUniqueIdentifier;
			}
		}

		private string ReportBuilder()
		{
			string plain = NativeHardware;
			byte[] plainBytes = System.Text.Encoding.UTF8.GetBytes( plain );
			return Convert.ToBase64String( plainBytes );
		}

		/// <summary>
		/// Returns the trimmed text after the first colon, so "CPU variant : 0x0" gives "0x0"; a
		/// line without a colon gives an empty string.
		/// </summary>
		private static string ExtractValue( string line )
		{
			string val = String.Empty;
			
			int index = line.IndexOf( ':' );
			if( index >= 0 ) {
				val = line.Substring( index + 1 );
				val = val.Trim();
			}

			return val;
		}
		#endregion
	}
}
