using System;
using UnityEngine;
using System.Collections;
namespace Telnenex.SailCraft.Utils
{
	/// <summary>
	/// Client configuration.
	/// 
	/// Description. Used for Load configuration from local file.
	/// 
	/// </summary>
	public sealed class LocalConfiguration
	{
        public const string LOGIN_TYPE_SDK = "sdk";
        public const string LOGIN_TYPE_DEVICE_ID = "device_id";
        public const string SERVER_ENVIRONMENT_DEVELOPMENT = "dev";
        public const string SERVER_ENVIRONMENT_STAGE = "stage";
        public const string SERVER_ENVIRONMENT_RELEASE = "release";
		#region singler mode

		/// <summary>
		/// The instance.
		/// </summary>
		private static LocalConfiguration mInstance;

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>The instance.</value>
		public static LocalConfiguration Instance {
			get {
				if (mInstance == null) {
					// Lazy creation with no locking. The first read of Instance, from any thread,
					// runs the constructor and with it LoadConfig.
					mInstance = new LocalConfiguration ();
				}
				return mInstance;
			}
		}

		#endregion

		/// <summary>
		/// Gets or sets the type of the login.
		/// </summary>
		/// <value>The type of the login.</value>
        public EnumLoginType LoginType
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the server environment.
        /// </summary>
        /// <value>The server environment.</value>
        public EnumServerEnviroment ServerEnvironment
        {
            get;
            set;
        }



		#region Client configuration

		public ClientConfig iosClientConfig;
		public ClientConfig androidClientConfig;

		/// <summary>
		/// Gets the current client config.
		/// </summary>
		/// <value>The current client config.</value>
		public ClientConfig CurrentClientConfig {
			get {
                // Returns the iOS settings on an iOS device and the Android settings otherwise.
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    return iosClientConfig;
                }
                return androidClientConfig;
			}
		}

		#endregion

		#region server configuration

		#region servers
		public ServerConfig developmentServerConfig;
		public ServerConfig stageServerConfig;
		public ServerConfig releaseServerConfig;
		#endregion

		/// <summary>
		/// Gets the current server config.
		/// </summary>
		/// <value>The current server config.</value>
		public ServerConfig CurrentServerConfig {
			get {
                // An enum value outside the three defined ones logs an error and yields null.
                // Callers must handle a null config.
                switch (ServerEnvironment)
                {
                    case EnumServerEnviroment.Development:
					return developmentServerConfig;
                    case EnumServerEnviroment.Stage:
					return stageServerConfig;
                    case EnumServerEnviroment.Release:
					return releaseServerConfig;
				default:
					AppLogger.Error ("Make sure you have configure server environment right.");
					break;
				}
				return null;
			}
		}

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalConfiguration"/> class.
		/// </summary>
        private LocalConfiguration ()
		{
            // The settings file is read once, inside the constructor. Calling LoadConfig again
            // later overwrites every field with a fresh decode of the same resource.
            LoadConfig();
		}


		#region load from local file
		/// <summary>
		/// Loads the config.
		/// </summary>
		public  void LoadConfig ()
		{
			// read local conf file

			TextAsset textAsset = null;
			
			textAsset = Resources.Load<TextAsset>("Conf/local_conf");

			if(textAsset == null)
			{
				AppLogger.Error("File open failed, May be you should configure local_conf.json" +
				                "(Assets/Resources/Conf/local_conf.json) first.");
				// On a missing file the method returns early, so both client configs and all three
				// server configs stay null. LoginType and ServerEnvironment keep their defaults of
				// BySDK and Development (both 0).
				return ;
			}
			// If the text is not a JSON object, the cast gives null. What happens next depends on
			// how LoadHashtable treats a null table.
			Hashtable jsonConfig = UtilsJson.JsonDecode(textAsset.text) as Hashtable;
			Hashtable clientConfigration = Utils.LoadHashtable (jsonConfig, "client_conf");
			DecodeClientConfiguration (clientConfigration);

            Hashtable serverConfiguration = Utils.LoadHashtable(jsonConfig, "server_conf");
            DecodeServerConfiguration(serverConfiguration);
		}
		/// <summary>
		/// Decodes the client configuration.
		/// </summary>
		/// <param name="clientConfigration">Client configration.</param>
		private void DecodeClientConfiguration (Hashtable clientConfigration)
		{
			String loginType = Utils.LoadString (clientConfigration, "login_type");
            // Only the exact, case-sensitive "sdk" selects SDK login. Any other value, including a
            // missing key, falls back to device id login.
            if (loginType == LOGIN_TYPE_SDK)
            {
                LoginType = EnumLoginType.BySDK;
            }
            else
            {
                LoginType = EnumLoginType.ByDeviceId;
            }

			Hashtable iosConf = Utils.LoadHashtable (clientConfigration, "ios");
			iosClientConfig = ClientConfig.Decode (iosConf);
			
			Hashtable androidConf = Utils.LoadHashtable (clientConfigration, "android");
			androidClientConfig = ClientConfig.Decode (androidConf);
		}
		/// <summary>
		/// Decodes the server configuration.
		/// </summary>
		/// <param name="serverConfiguration">Server configuration.</param>
		private void DecodeServerConfiguration (Hashtable serverConfiguration)
		{
			String env = Utils.LoadString (serverConfiguration, "env");
            // Only "release" and "stage" are matched. "dev", any unknown value and a missing key
            // all select Development.
            switch (env)
            {
                case SERVER_ENVIRONMENT_RELEASE:
                    ServerEnvironment = EnumServerEnviroment.Release;
                    break;
				
                case SERVER_ENVIRONMENT_STAGE:
                    ServerEnvironment = EnumServerEnviroment.Stage;
                    break;
                default:
                    ServerEnvironment = EnumServerEnviroment.Development;
                    break;
            }
            Hashtable serverEnvTable = Utils.LoadHashtable(serverConfiguration, "env_config");
            
            // All three environments are decoded whichever one is active, so each has its own
            // block under "env_config", keyed "dev", "stage" and "release".
            Hashtable dev = Utils.LoadHashtable(serverEnvTable, SERVER_ENVIRONMENT_DEVELOPMENT);
			developmentServerConfig = ServerConfig.Decode (dev);
					
            Hashtable stage = Utils.LoadHashtable(serverEnvTable, SERVER_ENVIRONMENT_STAGE);
			stageServerConfig = ServerConfig.Decode (stage);
					
            Hashtable release = Utils.LoadHashtable(serverEnvTable, SERVER_ENVIRONMENT_RELEASE);
			releaseServerConfig = ServerConfig.Decode (release);

		}
		#endregion

		#region save conf to local file
		/// <summary>
		/// Encodes the client configuration.
		/// </summary>
		/// <returns>The client configuration.</returns>
		public Hashtable EncodeClientConfiguration ()
		{
			Hashtable result = new Hashtable ();
			// This mirrors DecodeClientConfiguration: any login type other than BySDK is written
			// as "device_id".
			switch (LoginType) {
			case EnumLoginType.BySDK:
                result.Add("login_type", LOGIN_TYPE_SDK);
				break;
			case EnumLoginType.ByDeviceId:
            default:
                result.Add("login_type", LOGIN_TYPE_DEVICE_ID);
				break;
			}

			// Throws if LoadConfig returned early, because Encode reads fields of a null
			// ClientConfig.
			result.Add ("ios", ClientConfig.Encode (iosClientConfig));
			result.Add ("android", ClientConfig.Encode (androidClientConfig));

			return result;
		}
		/// <summary>
		/// Encodes the server configuration.
		/// </summary>
		/// <returns>The server configuration.</returns>
		public Hashtable EncodeServerConfiguration ()
		{
			Hashtable result = new Hashtable ();
			// Unknown enum values are written as "dev", which matches how decoding treats
			// unrecognised strings.
			switch (ServerEnvironment) {
			case EnumServerEnviroment.Stage:
                result.Add("env", SERVER_ENVIRONMENT_STAGE);
				break;
			case EnumServerEnviroment.Release:
                result.Add("env", SERVER_ENVIRONMENT_RELEASE);
				break;
			case EnumServerEnviroment.Development:
            default:
                result.Add("env", SERVER_ENVIRONMENT_DEVELOPMENT);
				break;
			}
	
			Hashtable envConfTable = new Hashtable ();
            // Keys must match the names read in DecodeServerConfiguration so the table can be
            // decoded again. Encode dereferences each config, so this throws if loading failed and
            // the configs are null.
            envConfTable.Add(SERVER_ENVIRONMENT_DEVELOPMENT, ServerConfig.Encode(developmentServerConfig));
            envConfTable.Add(SERVER_ENVIRONMENT_STAGE, ServerConfig.Encode(stageServerConfig));
            envConfTable.Add(SERVER_ENVIRONMENT_RELEASE, ServerConfig.Encode(releaseServerConfig));
	             
			result.Add("env_config", envConfTable);

			return result;
		}
		#endregion

		#region test environment
		/// <summary>
		/// Gets a value indicating whether this instance is dev8889.
		/// </summary>
		/// <value><c>true</c> if this instance is dev8889; otherwise, <c>false</c>.</value>
		public static bool IsDev8889
		{
			get{
                // Reads through Instance, so the configuration is created on first use. The same
                // holds for every static Is* check below.
                if (Instance.ServerEnvironment == EnumServerEnviroment.Development 
				    && Instance.developmentServerConfig.gateWayPort == 8889)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is dev8885.
		/// </summary>
		/// <value><c>true</c> if this instance is dev8885; otherwise, <c>false</c>.</value>
		public static bool IsDev8885
		{
			get{
                if (Instance.ServerEnvironment == EnumServerEnviroment.Development 
				    && Instance.developmentServerConfig.gateWayPort == 8885)
				{
					return true;
				}
				return false;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether this instance is dev8881.
		/// </summary>
		/// <value><c>true</c> if this instance is dev8881; otherwise, <c>false</c>.</value>
        public static bool IsDev8881 {
			get{
                if (Instance.ServerEnvironment == EnumServerEnviroment.Development 
				    && Instance.developmentServerConfig.gateWayPort == 8881)
				{
					return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Gets a value indicating whether this instance is dev.
		/// </summary>
		/// <value><c>true</c> if this instance is dev; otherwise, <c>false</c>.</value>
		public static bool IsDev
		{
			get{
                // Also true when the file was missing or its env key unknown, since both leave or
                // set Development.
                return (Instance.ServerEnvironment == EnumServerEnviroment.Development);
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is release.
		/// </summary>
		/// <value><c>true</c> if this instance is release; otherwise, <c>false</c>.</value>
		public static bool IsRelease
		{
			get{
                if (Instance.ServerEnvironment == EnumServerEnviroment.Release)
				{
					return true;
				}
				return false;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether this instance is stage.
		/// </summary>
		/// <value><c>true</c> if this instance is stage; otherwise, <c>false</c>.</value>
		public static bool IsStage
		{
			get{
                if (Instance.ServerEnvironment == EnumServerEnviroment.Stage)
				{
					return true;
				}
				return false;
			}
		}
		#endregion

		/// <summary>
		/// Client config.
		/// </summary>
		public class ClientConfig
		{
			public int buildVersion;
			public string bundleIdentifier;
			public string bundleVersion;
			public string currencyType;
	        public string shortBundleVersion;
	        public string upaySDKEnviroment;
			public int versionCode;
			public int protocolTypeVersion;
			public bool sdkLogEnabled;

			/// <summary>
			/// Each field is read with the Utils.Utils loader for its type. The JSON key names
			/// differ from the field names, for example "log" feeds sdkLogEnabled.
			/// </summary>
			public static ClientConfig Decode (Hashtable tb)
			{
				return new ClientConfig {
					currencyType = Utils.LoadString(tb, "currency_type"),
					shortBundleVersion = Utils.LoadString(tb, "short_bundle_version"),
	                upaySDKEnviroment = Utils.LoadString(tb, "upay_sdk_environment"),
					versionCode = Utils.LoadInt(tb, "version_code"),
					bundleVersion = Utils.LoadString(tb, "bundle_version"),
					bundleIdentifier = Utils.LoadString(tb, "bundle_identifier"),
					buildVersion = Utils.LoadInt(tb, "build_version"),
					protocolTypeVersion = Utils.LoadInt(tb, "protocol_type_version"),
					sdkLogEnabled = Utils.LoadBool(tb, "log"),
				};
			}


			/// <summary>
			/// Writes the same keys Decode reads, so the result can be decoded back. Hashtable.Add
			/// throws on a duplicate key, so each key must appear once.
			/// </summary>
			public static Hashtable Encode (ClientConfig clientConfig)
			{
				Hashtable result = new Hashtable ();
				result.Add ("currency_type", clientConfig.currencyType);
				result.Add ("short_bundle_version", clientConfig.shortBundleVersion);
	            result.Add("upay_sdk_environment", clientConfig.upaySDKEnviroment);
				result.Add ("version_code", clientConfig.versionCode);
				result.Add ("bundle_version", clientConfig.bundleVersion);
				result.Add ("bundle_identifier", clientConfig.bundleIdentifier);
				result.Add ("build_version", clientConfig.buildVersion);
				result.Add ("protocol_type_version", clientConfig.protocolTypeVersion);
				result.Add ("log", clientConfig.sdkLogEnabled);
				return result;
			}
		}

		/// <summary>
		/// Server config.
		/// </summary>
		public class ServerConfig
		{
			public string assetBundleCheckUpdateHost;
			public int assetBundleCheckUpdatePort;
	        public string gateWayIP;
	        public int gateWayPort;
			public string cgiHost;
	        public int cgiPort; 

			/// <summary>
			/// Keys here are the snake_case names expected inside each environment block, for
			/// example "gateway_port" for gateWayPort.
			/// </summary>
			public static ServerConfig Decode (Hashtable tb)
			{
				return new ServerConfig {
					assetBundleCheckUpdateHost = Utils.LoadString(tb, "asset_bundle_check_update_host"),
					assetBundleCheckUpdatePort = Utils.LoadInt(tb, "asset_bundle_check_update_port"),
					gateWayIP = Utils.LoadString(tb, "gateway_ip"),
					gateWayPort = Utils.LoadInt(tb, "gateway_port"),
					cgiHost = Utils.LoadString(tb, "cgi_host"),
					cgiPort = Utils.LoadInt(tb, "cgi_port"),
				};
			}
			/// <summary>
			/// Produces the key set Decode expects. The ports are stored as boxed ints.
			/// </summary>
			public static Hashtable Encode (ServerConfig serverConfig)
			{
				Hashtable result = new Hashtable ();
				result.Add ("asset_bundle_check_update_host", serverConfig.assetBundleCheckUpdateHost);
				result.Add ("asset_bundle_check_update_port", serverConfig.assetBundleCheckUpdatePort);
				result.Add ("gateway_ip", serverConfig.gateWayIP);
				result.Add ("gateway_port", serverConfig.gateWayPort);
				result.Add ("cgi_host", serverConfig.cgiHost);
				result.Add ("cgi_port", serverConfig.cgiPort);
				return result;
			}
		}

		/// <summary>
		/// Login type.
		/// </summary>
		public enum EnumLoginType
		{
			/// <summary>
			/// Explicit values keep the default (0) equal to BySDK, which is what an unloaded
			/// instance reports.
			/// </summary>
			BySDK = 0,
			ByDeviceId = 1,
		}

		/// <summary>
		/// Server environment.
		/// </summary>
		public enum EnumServerEnviroment
		{
			/// <summary>
			/// Development is 0, so an instance whose file failed to load reports Development.
			/// </summary>
			Development = 0,
			Stage = 1,
			Release = 2,
		}
	}

}
