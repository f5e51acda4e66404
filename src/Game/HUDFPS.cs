/*
 * Shows a debug overlay along the bottom of the screen with a frame rate averaged over a fixed
 * interval, plus language, server, memory, device, graphics quality, protocol and logging details.
 * Update collects frame samples, and OnGUI formats and draws them on each GUI pass. Only the first
 * instance registers, and any later one removes its own component.
 */
using System;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Utils;
using UnityEngine;

namespace Telnenex.SailCraft.Game
{
	public class HUDFPS : MonoBehaviour
	{
		private static HUDFPS mInstance = null;
		public static HUDFPS Instance
		{
			get
			{
				return mInstance;
			}
		}
		
		public float updateInterval = 0.5f;
		private float accum = 0; // FPS accumulated over the interval
		private int frames = 0; // Frames drawn over the interval
		private float timeleft; // Left time for current interval
		public float _fps;
		/// <summary>
		/// Computed once from the screen size when the component is created, so it does not follow
		/// later resolution changes.
		/// </summary>
		private Rect rt = new Rect(0,Screen.height-40,Screen.width,40);

		private void Awake()
		{
			if (mInstance != null) {
				AppLogger.Warn("There is already a HUDFPS Component in the scene. So destroy this new one.");
				Destroy(this);
				return;
			}
			mInstance = this;
		}
		
		void Start()
		{    
			timeleft = updateInterval;	
		}
		
		void Update() 
		{    
			timeleft -= Time.deltaTime;
			// Each frame adds its instantaneous rate scaled by timeScale; e.g. 30 frames of 1/60 s
			// at timeScale 1 add 1800, so _fps becomes 60 when the 0.5 s interval ends.
			accum +=  Time.timeScale/ Time.deltaTime;
			++frames;
			
			// Interval ended - update FPS and start new interval
			if( timeleft <= 0.0 )
			{
				_fps = accum/frames;
				
				timeleft = updateInterval;
				accum = 0.0F;
				frames = 0;
			}
		}
		
		private void OnGUI()
		{
			var fmt = "FPS:{0:F2}, Lang:{1}, Server:{2}, GraphicMemory:{3}, ShaderLevel:{4}, Memory:{5} CurrentQuality:{6}, ProtocolType:{7}, DeviceModel:{8},GraphicModel:{9}, Log:{10}";
			var fmt2 = "FPS:{0:F2}, Lang:{1}, Server:{2}, GraphicMemory:{3}, ShaderLevel:{4}, Memory:{5} \nCurrentQuality:{6}, ProtocolType:{7}, DeviceModel:{8},GraphicModel:{9}, Log:{10}";
			// Screens wider than 1200 pixels get one line; narrower ones break the text before
			// CurrentQuality.
			var text = string.Format((Screen.width > 1200) ? fmt : fmt2, 
			                         _fps , 
			                         MyLocalization.Language,
			                         GetServerTypeString(LocalConfiguration.Instance.ServerEnvironment),
			                         SystemInfo.graphicsMemorySize,
			                         SystemInfo.graphicsShaderLevel,
			                         SystemInfo.systemMemorySize,
			                         GraphicQualityManager.GetInstance().currentQuality,
			                         LocalConfiguration.Instance.CurrentClientConfig.protocolTypeVersion,
			                         SystemInfo.deviceModel+"-"+SystemInfo.deviceName,
			                         SystemInfo.graphicsDeviceName + "," + SystemInfo.graphicsDeviceVendor,
			                         GetEnabledLoggingLevel());
			GUI.Label(rt, text);
		}
		/// <summary>
		/// Maps the logging config value to a label, and any value not listed is shown as All.
		/// </summary>
		private string GetEnabledLoggingLevel(){
			switch(Logging.Config.Disabled){
			case 0: return "All";
			case 20: return "Debug";
			case 10: return "Warn";
			case 30: return "Error";
			case 40: return "Critical";
			case 50: return "None";
			default: return "All";
			}
		}
		
		/// <summary>
		/// Development shows the gateway host text after its last dot plus the port; with no dot,
		/// LastIndexOf gives -1, so the whole host text is shown.
		/// </summary>
		private string GetServerTypeString( LocalConfiguration.EnumServerEnviroment serverEnv){
			switch(serverEnv){
			case LocalConfiguration.EnumServerEnviroment.Development:
				return  "dev:"+LocalConfiguration.Instance.developmentServerConfig.gateWayIP.Substring(LocalConfiguration.Instance.developmentServerConfig.gateWayIP.LastIndexOf(".")+1)+ ":" + LocalConfiguration.Instance.developmentServerConfig.gateWayPort;
			case LocalConfiguration.EnumServerEnviroment.Stage:
				return "stage";
			case LocalConfiguration.EnumServerEnviroment.Release:
				return "release";
			default:
				return "unknown";
			}
		}
		
	}
}
