using PriteDor.Data.Manager;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PriteDor.Data.Model;
using PriteDor.Utils;
using PriteDor.Model;

namespace PriteDor.Views.Partials
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActivityInfo : ContentView
	{
        ObservableCollection<ActivityGroup> activityGroups = new ObservableCollection<ActivityGroup>();

        /// <summary>
        /// Builds the panel and loads at once; countDel may be null, and is invoked exactly once
        /// with (approved, denied) counts, (0, 0) when empty.
        /// </summary>
        public ActivityInfo(int id, TokenDetails.CountHandler countDel)
        {
            InitializeComponent();
            // Bound before loading so groups added later appear through collection change
            // notifications.
            lvActivities.ItemsSource = activityGroups;
            LoadActivities(id, countDel);
        }

        void LoadActivities(int id, TokenDetails.CountHandler countDel)
        {
            var activities = ActivityManager.Instance.GetActivitiesForToken(id);
            if (activities.IsNullOrEmpty())
            {
                lblEmptyMsg.IsVisible = true;
                lvActivities.IsVisible = false;
                countDel?.Invoke(0, 0);
                return;
            }

            // Every activity not approved counts as denied, so the two counts always sum to
            // activities.Count; e.g. 5 activities with 3 approved give 3 and 2.
            var approvedCount = activities.FindAll(a => a.approved).Count;
            var deniedCount = activities.Count - approvedCount;
            countDel?.Invoke(approvedCount, deniedCount);
            var actList = activities.ToActivityLI().GroupActivities();
            actList.ForEach(a =>
            {
                activityGroups.Add(a);
            });
        }
    }
}
