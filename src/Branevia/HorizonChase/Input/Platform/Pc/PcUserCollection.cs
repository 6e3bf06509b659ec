using System;
using System.Collections.Generic;
using System.Text;
using Branevia.HorizonChase.Input.Platform;
using UnityEngine;

namespace Branevia.HorizonChase.Input.Platform.Pc
{
	[Serializable]
	public class PcUserCollection
	{
		public const string SavedUsersKey = "__@RR$InputUsers";
		private const string _savedUsersFile = "savedusers";

		public int NextUserId = 1000;
		public int DefaultUserIndex;
		public List<PcInputUser> Users;

		public static PcUserCollection Load()
		{
			var json = default(string);
			PcUserCollection collection;
#if UNITY_EDITOR && !USE_STEAM_SAVE
			// Until we test against the real System Saving system, use PlayerPrefs for Editor Testing
			json = PlayerPrefs.GetString(SavedUsersKey);
			if (string.IsNullOrEmpty(json))
			{
				collection = new PcUserCollection() { Users = new List<PcInputUser>() };
			}
			else
			{
				collection = JsonUtility.FromJson<PcUserCollection>(json);
			}
#else
			byte[] readData = PcInputPlatform.LoadDataSynchronous(null, _savedUsersFile);

			if (readData != null && readData.Length > 0)
			{
				json = Encoding.UTF8.GetString(readData);
			}

			if (!string.IsNullOrEmpty(json))
			{
				try
				{
					collection = JsonUtility.FromJson<PcUserCollection>(json);
				}
				catch (Exception)
				{
					collection = new PcUserCollection { Users = new List<PcInputUser>() };
				}
			}
			else
			{
				collection = new PcUserCollection { Users = new List<PcInputUser>() };
			}
#endif

			if (collection == null)
			{
				Debug.LogError("Result is null, not able to load users");
				return null;
			}
			
			collection.RefreshNullUsers(true);

			return collection;
		}

		private void RefreshNullUsers(bool removeNull = false)
		{
			for (int i = 0; i < Users.Count; i++)
			{
				if (Users[i] != null && string.IsNullOrEmpty(Users[i].Name))
				{
					Users[i] = null;
				}

				if (removeNull && Users[i] == null)
				{
					Users.RemoveAt(i--);
				}
				else if (Users[i] != null && Users[i].PcUserId.Value <= 0)
				{
					Users[i].PcUserId = new PcUserId(NextUserId++);
				}
			}
		}

		private static PcInputPlatform _platform => InputHandler.Instance.Platform as PcInputPlatform;

		public void Save()
		{
			RefreshNullUsers();
			var json = JsonUtility.ToJson(this);
			var data = Encoding.UTF8.GetBytes(json);

			InputHandler.Instance.Platform.SaveData(null, _savedUsersFile, data, result =>
			{
				if (result == ESaveDataResult.Success)
				{
					Debug.Log("USER COLLECTION Saved");
				}
				else
				{
					Debug.Log("Problem sabing USER COLLECTION");
				}
			});
		}

		public PcInputUser DefaultUser
		{
			get
			{
				// Create Default User if Collection is empty
				if (Users.Count == 0)
				{
					PcInputPlatform.Log("No Users, Creating Default User");
					Users.Add(CreateDefaultUser());
					Save();
				}
				
				if (DefaultUserIndex < 0 || DefaultUserIndex >= Users.Count)
				{
					DefaultUserIndex = 0;
				}

				return Users[DefaultUserIndex];
			}
		}

		public PcInputUser CreateAndAddNewUser(string name, int indexInList = -1)
		{
			if (string.IsNullOrEmpty(name))
			{
				name = GetDefaultNameForNewUser();
			}

			PcInputUser user = new PcInputUser() { Name = name };
			if (indexInList >= 0)
			{
				while (Users.Count <= indexInList)
				{
					Users.Add(null);
				}

				Users[indexInList] = user;
			}
			else
			{
				Users.Add(user);
			}

			Save();

			return user;
		}

		public void DeleteUser(PcInputUser user, bool keepNull)
		{
			int index = Users.IndexOf(user);
			if (index >= 0)
			{
				if (keepNull)
				{
					Users[index] = null;
				}
				else
				{
					Users.RemoveAt(index);
				}
			}

			Save();
		}

		public string GetDefaultNameForNewUser()
		{
			return string.Format(TextLocalization.Localize("player_name_template"), (1 + Users.Count));
		}

		private static PcInputUser CreateDefaultUser()
		{
			var user = new PcInputUser(true);
			_platform.GetDefaultUserDetailsAsync(user, user.SetDetails);
			return user;
		}
	}
}
