/*
 * Wraps two web translation services in a MonoBehaviour singleton that persists across scenes and
 * whose methods are coroutines. GetInstance finds or creates the TranslateUtil object and picks
 * the request key by runtime platform. Translate sends a GET to the Google endpoint and parses its
 * JSON reply. TranslateMS first fetches an access token through AzureAuthToken, then calls the
 * Microsoft endpoint and reads its reply as XML. Results go to the callback as a TranslateData
 * rather than being returned.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Telnenex.SailCraft.Utils
{
	/// <summary>
	/// 翻译工具类
	/// </summary>
	public class TranslateUtils : MonoBehaviour
	{

		private static TranslateUtils _instance;
		private const string GoogleTranslateApiUrl = "https://translation.googleapis.com/language/translate/v2?";

		//ms微软翻译参考:https://msdn.microsoft.com/en-us/library/ff512421.aspx
		private const string MSTranslateApiUrl = "https://api.microsofttranslator.com/v2/Http.svc/Translate?";
		private const string MSDetectApiUrl = "https://api.microsofttranslator.com/v2/Http.svc/Detect?";

		/// <summary>
		/// Set while the first instance is being resolved, then appended to every Google request.
		/// </summary>
		private static string key = string.Empty;
		private const string GoogleAndroidkey = "YOUR_GOOGLE_ANDROID_API_KEY";	//谷歌安卓的key
		private const string GoogleIOSkey = "YOUR_GOOGLE_IOS_API_KEY";	//谷歌IOS 的key
		private const string GoogleBrowserkey = "YOUR_GOOGLE_BROWSER_API_KEY";//谷歌浏览器的key

		public TranslateUtils ()
		{
		}

		public static TranslateUtils GetInstance ()
		{
			if (_instance == null) 
			{
				// Reuses an object already named TranslateUtil; a newly created one is kept across
				// scene loads.
				GameObject obj = GameObject.Find ("TranslateUtil");

				if (obj == null) 
				{
					obj = new GameObject ("TranslateUtil");
					obj.AddComponent<TranslateUtils> ();
					DontDestroyOnLoad (obj);
				}
				if (Application.platform == RuntimePlatform.Android) 
				{
					key = GoogleAndroidkey;
				}
				else if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					key = GoogleIOSkey;
				}
				else
				{
					key = GoogleBrowserkey;
				}
				_instance = obj.GetComponent<TranslateUtils> ();
			}
			return _instance;
		}

		public void Awake ()
		{
			// Re-enters GetInstance, which does nothing once _instance is set.
			GetInstance ();
			DontDestroyOnLoad (this);
		}

		public IEnumerator Translate (string targetLang, string sourceText, Action<TranslateData> callBack)
		{
			yield return StartCoroutine (Translate (targetLang, null, sourceText, callBack));
		}

		public IEnumerator Translate (string targetLang, string sourceLang, string sourceText, Action<TranslateData> callBack)
		{
			// The source text is URL-escaped; language codes and key are appended as they are.
			string url = GoogleTranslateApiUrl + "target=" + targetLang + "&q=" + WWW.EscapeURL (sourceText) + "&key=" + key;

			if (sourceLang != null) 
			{
				url = url + "&sourceLang=" + sourceLang;
			}

			WWW www = new WWW (url);

			yield return www;
			TranslateData translateData = new TranslateData ();

			if (www.isDone)		//请求完成
			{	
				LoggerSingleton<AppLogger>.Debug ("GoogleTranslate response data:" + www.text);
				if (string.IsNullOrEmpty (www.error)) 
				{
					// Only the first entry of data.translations is read; a reply with no data
					// field counts as failure.
					var result = UtilsJson.JsonDecode (www.text) as Hashtable;
					if (result.ContainsKey ("data")) 
					{
						var data = Utils.LoadArrayList (Utils.LoadHashtable (result, "data"), "translations");
						string translatedText = Utils.LoadString ((Hashtable)data [0], "translatedText");
						string detectedSourceLanguage = Utils.LoadString ((Hashtable)data [0], "detectedSourceLanguage");
						translateData.DetectedSourceLanguage = detectedSourceLanguage;
						translateData.TranslatedText = translatedText;
						translateData.IsSuccess = true;
					} 
					else
					{
						translateData.IsSuccess = false;
					}
				}
			}
			else
			{
				LoggerSingleton<AppLogger>.Debug ("GoogleTranslate response data:" + www.error);
				translateData.IsSuccess = false;
			}
			if(callBack != null)
			{
				callBack (translateData);
			}
		}

		public IEnumerator TranslateMS (string targetLang, string sourceText, Action<TranslateData> callBack)
		{
			TranslateData translateData = new TranslateData ();

			AzureAuthToken authToken = new AzureAuthToken ("YOUR_AZURE_TRANSLATOR_KEY");

			string token = null;
			// The token arrives through the callback; if none is supplied, token stays null and
			// the request is skipped.
			yield return StartCoroutine (authToken.GetAccessToken ((string s) => 
			                       {
						token = s;
					}
				));

			if (token != null) 
			{
				string sourceResuesrUrl = MSTranslateApiUrl + 
					"text=" + WWW.EscapeURL (sourceText) + 
					"&to=" + targetLang;
				var trans_request = WebRequest.Create (sourceResuesrUrl);

				trans_request.Headers.Add ("Authorization", token);

				WebResponse response = null; 
				// GetResponse blocks, so the coroutine does not yield while this request is in
				// flight.
				response = trans_request.GetResponse ();

				Stream stream = response.GetResponseStream ();
				Encoding encode = System.Text.Encoding.GetEncoding ("utf-8"); 
				StreamReader reader = new StreamReader (stream, encode);
				XmlDocument xmlDoc = new XmlDocument ();
				// With no resolver, LoadXml does not fetch external resources the document refers
				// to.
				xmlDoc.XmlResolver = null;
				string text = reader.ReadToEnd ();
				reader.Close ();
				response.Close ();
				xmlDoc.LoadXml (text);
				LoggerSingleton<AppLogger>.Debug ("MSTranslate response data:" + text);
				// InnerText joins all text in the reply, and that whole string is taken as the
				// translation.
				string resultOutput = xmlDoc.InnerText;
			
				translateData.TranslatedText = resultOutput;
				translateData.IsSuccess = true;
				if (callBack != null) 
				{
					callBack (translateData);
				}
			} 
			else
			{
				translateData.IsSuccess = false;
				if (callBack != null) 
				{
					callBack (translateData);
				}
			}
		}
	}
}
