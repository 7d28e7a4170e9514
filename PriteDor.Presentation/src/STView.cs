/*
 * Runs an authentication UI flow and keeps login tokens in SecureStorage for a Xamarin.Forms app.
 * Each way in (an auth request, QR data, or a granted scanner permission) builds a fresh
 * AuthenticationPage with the shared callback, theme color and logo, pushes it, and keeps it in
 * authPage. Later calls such as SaveToken, OnChallengeDecrypted and UpdateStatus report to that
 * page, so one must have been opened first. Tokens are stored in two levels: a uid maps to a token
 * id, and that token id maps to base64 certificate data.
 */
using PriteDor.Presentation.Model;
using PriteDor.Presentation.Util;
using PriteDor.Presentation.View;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PriteDor.Presentation
{
	public class STView
	{

		private readonly INavigation nav;
		private IInteractionCallback callback;
		private AuthenticationPage authPage;
		private readonly string logoSource;
		private readonly Color themeColor = Color.FromHex("1F6114");

		public STView(INavigation nav, Color themeColor = default, string logoSource = null)
		{
			// A null nav falls back to the current main page's navigation.
			this.nav = nav ?? Application.Current?.MainPage?.Navigation;
			this.logoSource = logoSource;
			// Passing default keeps the built-in green theme color.
			if (themeColor != default)
			{
				this.themeColor = themeColor;
			}
		}

		public void SetCallback(IInteractionCallback callback)
		{
			this.callback = callback;
		}

		public void Authenticate(AuthRequestItem authItem)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				// The callback field is read when this lambda runs on the main thread, so
				// SetCallback must have run by then.
				authPage = new AuthenticationPage(authItem, callback);
				authPage.ThemeColor = themeColor;
				authPage.LogoSource = logoSource;
				_ = nav.PushAsync(authPage);
			});
		}

		public void HandleQr(string qrData)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				authPage = new AuthenticationPage(qrData, callback);
				authPage.ThemeColor = themeColor;
				authPage.LogoSource = logoSource;
				_ = nav.PushAsync(authPage);
			});
		}

		public void SaveToken(string data, string uid, string key)
		{
			// Two-level layout: the uid entry holds the token id, and the token id entry holds the
			// base64 token. Both writes finish, or throw, before registration is reported complete.
			SecureStorage.SetAsync(uid, key).Wait();
			SecureStorage.SetAsync(key, data).Wait();

			// Goes to whichever page was opened most recently.
			authPage.OnRegistrationCompleted();
		}

		public void OnChallengeDecrypted(string decodedCode)
		{
			authPage.OnChallengeDecrypted(decodedCode);
		}

		public async Task<X509Certificate2> GetTokenByUid(string uid)
		{
			string tokenId = await SecureStorage.GetAsync(uid);
			// A uid with no entry gives a null token id, so the result is null.
			return await GetTokenByTokenId(tokenId);
		}

		public async Task<X509Certificate2> GetTokenByTokenId(string tokenId, string password = "")
		{
			if (!string.IsNullOrEmpty(tokenId))
			{
				string token = await SecureStorage.GetAsync(tokenId);
				if (!string.IsNullOrEmpty(token))
				{
					token = token.ReplaceLineFeedCharacters();
					//p12 token ==> cert
					X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(token), password, X509KeyStorageFlags.MachineKeySet);
					return cert;
				}
			}
			return null;
		}

		public string GetTokenId(string uid)
		{
			// Blocks the calling thread until the lookup finishes.
			return SecureStorage.GetAsync(uid).Result;
		}

		public void OpenScanner(Model.PermissionStatus permStatus)
		{
			switch (permStatus)
			{
				case Model.PermissionStatus.GRANTED:
					OpenScanner();
					break;
				case Model.PermissionStatus.DENIED:
					// Only iOS acts on a denial, by opening the app's settings page; other
					// platforms and statuses do nothing.
					if (Device.RuntimePlatform == Device.iOS)
					{
						Device.BeginInvokeOnMainThread(() => Launcher.OpenAsync(new Uri("app-settings:")));
					}
					break;
			}
		}

		public void UpdateStatus(string msg, bool isErr = false)
		{
			authPage.UpdateStatus(msg, isErr);
		}

		public bool DeleteToken(string uid)
		{
			string tid = GetTokenId(uid);
			return DeleteToken(uid, tid);
		}

		public bool DeleteToken(string uid, string tokenId)
		{
			// With &&, the uid entry is removed only if removing the token id entry returned true.
			return SecureStorage.Remove(tokenId) && SecureStorage.Remove(uid);
		}

		private void OpenScanner()
		{
			// Unlike the public entry points, this runs on the calling thread without
			// BeginInvokeOnMainThread.
			authPage = new AuthenticationPage(callback);
			authPage.ThemeColor = themeColor;
			authPage.LogoSource = logoSource;
			_ = nav.PushAsync(authPage);
		}
	}
}
