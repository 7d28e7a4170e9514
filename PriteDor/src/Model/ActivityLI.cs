/*
 * Holds one activity for data binding. Each settable property stores its value and then raises a
 * change notification under its own name through BaseViewModel. BarColor is not stored: it is
 * worked out from Approved on every read by looking up one of two color resources.
 * Extensions.GroupActivities later sorts these items into ActivityGroup lists by ActDateTime.
 */
using System;
using Xamarin.Forms;
using PriteDor.Utils;

namespace PriteDor.Model
{
    public class ActivityLI : BaseViewModel
    {
        /// <summary>
        /// Id is a plain field rather than a property, so changing it raises no change
        /// notification.
        /// </summary>
        public int Id;
        private string _title;
        private string _subTitle;
        private bool _showExtra;
        private string _extra;
        private bool _approved;
        private DateTime _actDt;

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                // The string passed must match the property name exactly, or bound views will not
                // refresh.
                OnPropertyChanged("Title");
            }
        }

        public string SubTitle
        {
            get { return _subTitle; }
            set
            {
                _subTitle = value;
                OnPropertyChanged("SubTitle");
            }
        }

        public bool ShowExtra
        {
            get { return _showExtra; }
            set
            {
                _showExtra = value;
                OnPropertyChanged("ShowExtra");
            }
        }

        public string Extra
        {
            get { return _extra; }
            set
            {
                _extra = value;
                OnPropertyChanged("Extra");
            }
        }

        public bool Approved
        {
            get
            {
                return _approved;
            }
            set
            {
                _approved = value;
                OnPropertyChanged("Approved");
            }
        }

        public DateTime ActDateTime
        {
            get
            {
                return _actDt;
            }
            set
            {
                _actDt = value;
                OnPropertyChanged("ActDateTime");
            }
        }

        /// <summary>
        /// Each read looks up the "RequestDenied" or "RequestApproved" color key through ToColor. A
        /// missing key throws there, because a null cannot be unboxed to Color.
        /// </summary>
        public Color BarColor
        {
            get
            {
                if (!Approved)
                    return "RequestDenied".ToColor();
                return "RequestApproved".ToColor();
            }
        }
    }
}
