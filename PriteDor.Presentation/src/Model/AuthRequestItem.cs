/*
 * Holds one authentication request for display: plain public fields carry the request payload,
 * while Uid, Description, Date and Time raise change notifications through the base view model so
 * bound views update. Date and Time are set once at construction from ReqTime, and Domain is
 * worked out lazily from Uid.
 */
using System;
using System.Net.Mail;
using Xamarin.Forms;

namespace PriteDor.Presentation.Model
{
    public class AuthRequestItem : BaseViewModel
    {
        public string Password;
        public string Title;
        public string Challenge;
        public string EncryptedDenyUrl;
        public string Value;
        public string ResponseHost;
        public bool IsOfflineAuth;
        public ExtraPayload ExtraInfo;

        private string _uid;
        private string _description;
        private string _date;
        private string _time;
        private string _domain;

        public string Uid
        {
            get => _uid;
            set
            {
                _uid = value;
                OnPropertyChanged(nameof(Uid));
            }
        }
        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
        public string Date
        {
            get => _date;
            set
            {
                _date = value;
                OnPropertyChanged(nameof(Date));
            }
        }
        public string Time
        {
            get => _time;
            set
            {
                _time = value;
                OnPropertyChanged(nameof(Time));
            }
        }

        /// <summary>
        /// Parses Uid as a mail address and caches its host part. If Uid is null or not a valid
        /// address, the parse throws and "" is cached instead. Because "" is not null, the parse is
        /// never retried, and later changes to Uid do not change Domain.
        /// </summary>
        public string Domain
        {
            get
            {
                if (_domain == null)
                {
                    try
                    {
                        _domain = new MailAddress(_uid).Host;
                    }
                    catch (Exception)
                    {
                        _domain = "";
                    }
                }
                return _domain;
            }
        }

        /// <summary>
        /// This field initializer runs before the constructor body, so ParseDateTime formats the
        /// moment the item was created.
        /// </summary>
        public DateTime ReqTime = DateTime.Now;

        public AuthRequestItem()
        {
            ParseDateTime();
        }

        private void ParseDateTime()
        {
            Date = ReqTime.ToString("dd MMM yyyy");
            Time = ReqTime.ToString("hh:mm tt");

        }
    }

    public class ExtraPayload
    {
        public string payee;
        public string amount;
        public string time;
    }
}
