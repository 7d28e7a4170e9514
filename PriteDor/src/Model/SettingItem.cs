/*
 * Builds the settings menu entries. Each entry pairs an icon resource name with its resolved icon
 * value, a localized title and a SettingType. GetSettings creates the four entries, and
 * RefreshIcon later re-resolves the icon from the stored name through the IconSrc setter, so bound
 * views get a change notification.
 */
using System.Collections.ObjectModel;
using PriteDor.Droid;
using PriteDor.Utils;

namespace PriteDor.Model
{
    public class SettingItem : BaseViewModel
    {
        public string iconSrcName { get; private set; }
        
        /// <summary>
        /// Backing value for IconSrc; writing it directly, as GetSettings does, raises no change
        /// notification.
        /// </summary>
        public string iconSrc { get; private set; }
        public string title { get; private set; }
        public SettingType type { get; private set; }

        public string IconSrc
        {
            get
            {
                return iconSrc;
            }
            set
            {
                iconSrc = value;
                OnPropertyChanged(nameof(IconSrc));
            }
        }
        

        public void RefreshIcon()
        {
            // Resolves from iconSrcName rather than reusing iconSrc, so each call repeats the
            // Extensions lookup.
            IconSrc = Extensions.ToResourceValue(iconSrcName);
        }

        public static ObservableCollection<SettingItem> GetSettings()
        {
            // Entries are added in menu order: feedback, rate, privacy, terms of service.
            var list = new ObservableCollection<SettingItem>();
            
            list.Add(new SettingItem()
            {
                iconSrcName = "IcFeedback",
                iconSrc = Extensions.ToResourceValue("IcFeedback"),
                title = SixResources.TitleFeedback,
                type = SettingType.PROVIDE_FEEDBACK
            });
            
            list.Add(new SettingItem()
            {
                iconSrcName = "IcRate",
                iconSrc = Extensions.ToResourceValue("IcRate"),
                title = SixResources.TitleRate,
                type = SettingType.RATE_APP
            });
            
            list.Add(new SettingItem()
            {
                iconSrcName = "IcPrivacy",
                iconSrc = Extensions.ToResourceValue("IcPrivacy"),
                title = SixResources.TitlePrivacy,
                type = SettingType.PRIVACY_POLICY
            });
            
            list.Add(new SettingItem()
            {
                iconSrcName = "IcTos",
                iconSrc = Extensions.ToResourceValue("IcTos"),
                title = SixResources.TitleTos,
                type = SettingType.TERMS_OF_SERVICE
            });
            
            return list;
        }
    }
}
