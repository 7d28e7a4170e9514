/*
 * Settings page that shows the app version and a list of setting items; tapping an item clears the
 * row selection, then opens the app store through a platform service or opens a policy page with
 * the system launcher.
 */
using PriteDor.Model;
using PriteDor.Service;
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteDor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Settings : ContentPage
	{
		ObservableCollection<SettingItem> settingItems;
		public Settings()
		{
			InitializeComponent();

			// The version text comes from the platform implementation that DependencyService
			// resolves for IAppVersionHelper.
			lbVersion.Text = DependencyService.Get<IAppVersionHelper>().GetDisplayVersion();

			settingItems = SettingItem.GetSettings();
			lstSettings.ItemsSource = settingItems;
		}

		void OnSettingTapped(object sender, ItemTappedEventArgs e)
		{
			// don't do anything if we just de-selected the row
			if (e.Item == null) return;
			if (sender is ListView listView)
				listView.SelectedItem = null; // de-select the row
			var item = e.Item as SettingItem;
			// Feedback and rating both lead to the store page; any other type does nothing.
			switch (item.type)
            {
				case SettingType.PROVIDE_FEEDBACK:
					OpenAppStore();
					break;
				case SettingType.RATE_APP:
					OpenAppStore();
					break;
				case SettingType.PRIVACY_POLICY:
					Launcher.OpenAsync(new Uri("https://tokenvendor.example/privacy-policy/"));
					break;
				case SettingType.TERMS_OF_SERVICE:
					Launcher.OpenAsync(new Uri("https://tokenvendor.example/terms-of-service/"));
					break;
            }
		}

		void OpenAppStore()
        {
			// The store is opened by whichever platform implementation is registered for
			// IRatingHelper.
			var ratingHelper = DependencyService.Get<IRatingHelper>();
			ratingHelper.OpenAppStore();
		}
	}
}
