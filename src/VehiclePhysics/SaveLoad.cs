/*
 * Stores string values by key in up to three places and reads them back in a fixed order. Outside
 * the web player values go as ASCII to a file named by GetFilePath; outside the editor also to
 * PlayerPrefs; on iPhone also through the billing plugin's saveData. ReadValue tries the file,
 * then PlayerPrefs, then the plugin, and returns null when none applies.
 */
using System;
using System.IO;
using UnityEngine;

namespace VehiclePhysics
{
	public class PersistentStore : AppConfig.SecureStorageBase
	{
		/// <summary>
		/// Removes the PlayerPrefs entry and overwrites the file with zero bytes rather than
		/// deleting it; the plugin's copy is left alone.
		/// </summary>
		public override void SerializeObject(string key)
		{
			PlayerPrefs.DeleteKey(key);
			if (App.Core.Global.CurrentPlatform() != ApplicationPlatform.WEBPLAYER)
			{
				App.Core.Global.WriteFile2(this.GetFilePath(key), new System.Text.ASCIIEncoding().GetBytes(string.Empty));
			}
		}

		public override string ReadValue(string key)
		{
			if (App.Core.Global.CurrentPlatform() != ApplicationPlatform.WEBPLAYER)
			{
				FileInfo fileInfo = new FileInfo(this.GetFilePath(key));
				byte[] array = App.Core.Global.ReadFileBytes(fileInfo);
				if (array != null)
				{
					return new System.Text.ASCIIEncoding().GetString(array);
				}
			}
			if (!UnityEngine.Application.isEditor && PlayerPrefs.HasKey(key))
			{
				return PlayerPrefs.GetString(key);
			}
			if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
			{
				IabIosPlugin plugin = State.Get<IabIosPlugin>();
				return plugin.LoadData(key);
			}
			return null;
		}

		public override void SaveObject(string key, string value)
		{
			if (App.Core.Global.CurrentPlatform() != ApplicationPlatform.WEBPLAYER)
			{
				byte[] bytes = new System.Text.ASCIIEncoding().GetBytes(value);
				App.Core.Global.WriteFile2(this.GetFilePath(key), bytes);
			}
			if (!UnityEngine.Application.isEditor)
			{
				PlayerPrefs.SetString(key, value);
			}
			if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
			{
				IabIosPlugin plugin = State.Get<IabIosPlugin>();
				plugin.SaveData(key, value);
			}
		}

		private string GetFilePath(string key)
		{
			if (UnityEngine.Application.isEditor || App.Core.Global.CurrentPlatform() == ApplicationPlatform.WEBPLAYER)
			{
				return key;
			}
			if (UnityEngine.Application.platform == RuntimePlatform.Android)
			{
				// The data path is cut just before "Android/" and rebuilt with the build's product
				// identifier and the key; e.g. "/x/Android/data/p/files/" gives "/x/" + id + "/" +
				// key.
				string text = App.Core.Global.DataPath() + "/";
				string value = "Android/";
				int length = text.IndexOf(value);
				text = text.Substring(0, length);
				text = text + Achievements.VersionInfo.GetBuildInfo().ProductIdentifier + "/" + key;
				return text;
			}
			return App.Core.Global.DataPath() + "/" + key;
		}
	}
}
