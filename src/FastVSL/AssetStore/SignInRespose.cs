/*
 * Serializable shape of a sign-in response: a user record with an auth token, email, login, name
 * and picture URL, its pack relationships, and a self link.
 */
using System;

namespace FastVSL.AssetStore
{
	[Serializable]
	public class SignInRespose
	{
		public SignInData data;
		public SignInLinks links;

		[Serializable]
		public class SignInData
		{
			public SignInAttributes attributes;
			public string id;
			public SignInRelationships relationships;
			public string type;

			[Serializable]
			public class SignInAttributes
			{
				public string auth_token;
				public string email;
				public string login;
				public string name;
				public string profile_picture_url;
			}

			[Serializable]
			public class SignInRelationships
			{
				public PacksData packs;

				[Serializable]
				public class PacksData
				{
					/// <summary>
					/// Declared as object[], so these entries carry no typed fields.
					/// </summary>
					public object[] data;
				}
			}
		}

		[Serializable]
		public class SignInLinks
		{
			public SelfLink self;
            
			[Serializable]
			public class SelfLink
			{
				public string href;
			}
		}
	}
}
