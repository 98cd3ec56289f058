/*
 * Sign-in/sign-out button panel whose label follows whether main storage holds any AuthData. A
 * nested listener turns AuthData add and remove events into Setup calls on the main thread. A
 * click sets the "LorviVikEnabled" flag, then removes the first stored AuthData; if there is none,
 * it only resets the label state.
 */
using System;
using System.Linq;
using FastVSL.Core.Data;
using FastVSL.LorviVik.Models;
using FastVSL.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.AssetStore
{
    public class AssetStoreControllsPanel : MonoBehaviour
    {
        [SerializeField]
		private Text _buttonLabel;

		private const string _SIGN_IN = "Sign In";
		private const string _SIGN_OUT = "Sign Out";

		private IContainerListener _containerListener;
		private bool _isAutorized;

		private void Awake()
		{
			var storage = Configuration.MainStorage;
			_containerListener = new AuthDataListener(this);
			storage.SubscriberManager.Subscribe<AuthData>(_containerListener);

			Setup(storage.Query<string, AuthData>().Any());
		}

		private void OnDestroy()
		{
			Configuration.MainStorage.SubscriberManager.Unsubcribe<AuthData>(_containerListener);
		}
        
		private void Setup(bool autorized)
		{
			// _isAutorized starts false, so a panel that starts unauthorized skips the write and
			// keeps the label text set in the scene.
			if (_isAutorized == autorized)
			{
				return;
			}

			_isAutorized = autorized;
			_buttonLabel.text = !_isAutorized
				? _SIGN_IN
					: _SIGN_OUT;
		}

        [UsedImplicitly]
        public void Click()
        {
            // The authorization window's RequestModel reads this flag, so the next credential
            // request from storage opens that window.
            PlayerPrefs.SetInt("LorviVikEnabled", 1);

			var authKey = Configuration.MainStorage.Query<string, AuthData>()
			                                      .FirstOrDefault();
			if (authKey != null)
			{
				Configuration.MainStorage.Remove<AuthData>(authKey);
			}
			else
			{
				Setup(false);
			}
		}

		private class AuthDataListener : BasicContainerListener
		{
			private readonly AssetStoreControllsPanel _parent;

			public AuthDataListener(AssetStoreControllsPanel parent)
			{
				_parent = parent;
			}

			public override void ObjectWasAdded<TKey, TValue>(object sender, TKey key, TValue value)
			{
				TaskUtil.RunInMainThread(() =>
				                      {
					_parent.Setup(true);
				});
			}

			public override void ObjectWasRemoved<TKey>(object sender, TKey key, Type type)
			{
				TaskUtil.RunInMainThread(() =>
				                      {
					_parent.Setup(false);
				});
			}
		}

    }
}
