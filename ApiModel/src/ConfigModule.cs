/*
 * Device configuration fetched from the API with the get_config command and read from the "config"
 * response field; ApiCommandPut is null, so no put command is defined. Each property maps to a
 * JSON key, and the boolean keys pass through BoolConverter.
 */
using Newtonsoft.Json;

namespace ApiModel
{
	public class ConfigModule : ApiModule
	{
		public override string ApiCommandGet {
			get
			{
				return "get_config";
			}
		}


		public override string ApiCommandPut {
			get
			{
				return null;
			}
		}


		public override string ApiResponseName {
			get
			{
				return "config";
			}
		}
			

		[JsonProperty(PropertyName = "project")]
		public string ProjectName
		{
			get; set;
		}

		[JsonProperty(PropertyName = "logo")]
		public string LogoUrl
		{
			get; set;
		}

		[JsonProperty(PropertyName = "web")]
		public string ProjectUrl
		{
			get; set;
		}

		[JsonProperty(PropertyName = "update_period")]
		public int UpdatePeriod
		 {
			get; set;
		}
			
		[JsonProperty(PropertyName = "reserv_timeout")]
		public int ReservTimeout
		{
			get; set;
		}

		[JsonProperty(PropertyName = "logs_count")]
		public int LogsCount {
			get; set;
		}

		[JsonProperty(PropertyName = "user_agent")]
		public string UserAgent
		{
			get; set;
		}

		[JsonProperty(PropertyName = "providerName")]
		public string ProviderName
		{
			get; set;
		}

		[JsonProperty(PropertyName = "partnerName")]
		public string PartnerName
		{
			get; set;
		}

		[JsonProperty(PropertyName = "userEmail")]
		public string UserEmail
		{
			get; set;
		}

		[JsonProperty(PropertyName = "deviceName")]
		public string DeviceName
		{
			get; set;
		}

		[JsonProperty(PropertyName = "deviceAddress")]
		public string DeviceAddress
		{
			get; set;
		}

		[JsonProperty(PropertyName = "deviceSubscriptionType")]
		public string DeviceSubscriptionType
		{
			get; set;
		}

		[JsonProperty(PropertyName = "autoStartApp"), JsonConverter(typeof(BoolConverter))]
		public bool AutoStartApp
		{
			get; set;
		}

		[JsonProperty(PropertyName = "NotSleep"), JsonConverter(typeof(BoolConverter))]
		public bool NotSleep
		{
			get; set;
		}

		[JsonProperty(PropertyName = "timeoutRead")]
		public int TimeoutRead
		{
			get; set;
		}

		[JsonProperty(PropertyName = "timeoutConnect")]
		public int TimeoutConnect
		{
			get; set;
		}

		[JsonProperty(PropertyName = "debug_log"), JsonConverter(typeof(BoolConverter))]
		public bool DebugLog
		{
			get; set;
		}

		[JsonProperty(PropertyName = "dev_id")]
		public string DeviceId
		{
			get; set;
		}

		[JsonProperty(PropertyName = "need_admin_login"), JsonConverter(typeof(BoolConverter))]
		public bool NeedAdminLogin
		{
			get; set;
		}

		/// <summary>
		/// Fixed at 60 and excluded from JSON, so no response value can change it.
		/// </summary>
		[JsonIgnore]
		public int TracksOnChannel
		{
			get
			{				
				return 60;
			}
		}

		/// <summary>
		/// base.Default runs first, so these assignments win over anything it sets for the same
		/// members. ProviderName, PartnerName, UserEmail, DeviceName, DeviceAddress and
		/// DeviceSubscriptionType are not touched here.
		/// </summary>
		public override void Default()
		{
			base.Default();
			ProjectName = "RUSV'EX";
			LogoUrl = "";
			ProjectUrl = @"http://cyderex.example";
			UpdatePeriod = 1;
			ReservTimeout = 3;
			LogsCount = 50;
			UserAgent = "Cyderex Android Unconfigured";
			AutoStartApp = false;
			NotSleep = false;
			TimeoutRead = 3000;
			TimeoutConnect = 3000;
			DebugLog = false;
			// DeviceId defaults to an empty string rather than null.
			DeviceId = "";
			NeedAdminLogin = false;
		}
	}
}
