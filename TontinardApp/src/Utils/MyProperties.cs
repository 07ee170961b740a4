/*
 * Process-wide singleton of session state that UI bindings observe through PropertyChanged. Every
 * setter stores its value and raises PropertyChanged with the property's name, even when the value
 * is unchanged. Setting ActivUserId also drives IsLoggedIn, and ResetProperties returns the user,
 * customer and page fields to a logged-out state.
 */
using System.ComponentModel;

namespace TontinardApp.Utils
{
    public class MyProperties : INotifyPropertyChanged
    {

        #region private variables
        /// <summary>
        /// Created on the first read of Instance and reused afterwards.
        /// </summary>
        private static MyProperties _instance;
        /// <summary>
        /// Initial prompt texts; ResetProperties later sets CurrentPage and ActivCustomerName to
        /// empty strings, not back to these.
        /// </summary>
        private string _CurrentPage = "Sélectionnez un groupe ou créez-en un";

        private string _ActivCustomerName = "<Aucun comptabilté sélectionnée>";
        /// <summary>
        /// -1 marks that no customer is selected.
        /// </summary>
        private int _ActivCustomerId = -1;

        /// <summary>
        /// -1 means no user; because IsLoggedIn is set from value &gt; 0, an id of 0 also counts as
        /// logged out.
        /// </summary>
        private int _ActivUserId = -1;
        private string _ActivUserFullName = "";
        /// <summary>
        /// Null until first set; ResetProperties sets both names to empty strings.
        /// </summary>
        private string _ActivUserFirstname;
        private string _ActivUserLastname;
        private bool _isLoggedIn;
        private bool _isSuperAdmin;
        private bool _isAdmin;
        private bool _IsValidLicense;
        private bool _IsPublicCustomer;
        private string _Currency = "";
        #endregion
        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static MyProperties Instance => _instance ?? (_instance = new MyProperties());

        /// <summary>
        /// Logs the user out: assigning ActivUserId -1 also sets IsLoggedIn false. IsValidLicense
        /// and Currency are not touched, so they survive a reset. Each assignment raises its own
        /// PropertyChanged event.
        /// </summary>
        public void ResetProperties()
        {
            IsAdmin = false;
            IsSuperAdmin = false;
            ActivUserFirstname = "";
            ActivUserLastname = "";
            ActivUserId = -1;
            ActivCustomerId = -1;
            ActivCustomerName = "";
            ActivUserFullName = "";
            CurrentPage = "";
            IsPublicCustomer = false;
        }
        public bool IsValidLicense
        {
            get { return _IsValidLicense; }
            set { _IsValidLicense = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsValidLicense")); }
        }

        public bool IsSuperAdmin
        {
            get { return _isSuperAdmin; }
            set { _isSuperAdmin = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSuperAdmin")); }
        }
        public string Currency
        {
            get { return _Currency; }
            set { _Currency = value; PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs("Currency")); }
        }


        public bool IsAdmin
        {
            get { return _isAdmin; }
            set { _isAdmin = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsAdmin")); }
        }

        /// <summary>
        /// Publicly settable, yet every ActivUserId assignment overwrites it.
        /// </summary>
        public bool IsLoggedIn
        {
            get { return _isLoggedIn; }
            set { _isLoggedIn = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLoggedIn")); }
        }

        public int ActivUserId
        {
            get { return _ActivUserId; }
            // The id is stored before IsLoggedIn is set and notified, so IsLoggedIn listeners
            // already see the new id; e.g. 5 gives IsLoggedIn true, -1 gives false.
            set { _ActivUserId = value; IsLoggedIn = value > 0; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ActivUserId")); }
        }


        public string ActivUserFullName
        {
            get { return _ActivUserFullName; }
            set { _ActivUserFullName = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ActivUserFullName")); }
        }

        public string ActivUserFirstname
        {
            get { return _ActivUserFirstname; }
            set { _ActivUserFirstname = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ActivUserFirstname")); }
        }
        public string ActivUserLastname
        {
            get { return _ActivUserLastname; }
            set { _ActivUserLastname = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ActivUserLastname")); }
        }
        /// <summary>
        /// Unlike ActivUserId, changing the customer id derives no other property;
        /// ActivCustomerName and IsPublicCustomer must be set separately.
        /// </summary>
        public int ActivCustomerId
        {
            get { return _ActivCustomerId; }
            set
            {
                _ActivCustomerId = value;
                PropertyChanged?.Invoke(this,
                    new PropertyChangedEventArgs("ActivCustomerId"));
            }
        }

        public bool IsPublicCustomer
        {
            get { return _IsPublicCustomer; }
            set
            {
                _IsPublicCustomer = value;
                PropertyChanged?.Invoke(this,
                    new PropertyChangedEventArgs("IsPublicCustomer"));
            }
        }


        /// <summary>
        /// Gets or sets the current page.
        /// </summary>
        /// <value>The current page.</value>
        public string CurrentPage
        {
            get
            {
                return _CurrentPage;
            }
            set
            {
                _CurrentPage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentPage"));
            }
        }

        public string ActivCustomerName
        {
            get { return _ActivCustomerName; }
            set { _ActivCustomerName = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ActivCustomerName")); }
        }

        /// <summary>
        /// Handlers run synchronously on the setting thread; the null check skips notification when
        /// nobody has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
