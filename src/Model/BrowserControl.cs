/*
 * Holds a browser view's navigation state as bindable values: two navigation flags and the current
 * URL. Each setter stores the value and then raises PropertyChanged, even when the value is
 * unchanged. Assigning the public backing fields directly changes state without any notification.
 */
namespace MAMP.Model
{
    using System.ComponentModel;

    public class BrowserControl : INotifyPropertyChanged
    {
        public bool _GoForward;

        public bool _GoBack;

        public string _Url;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool GoForward
        {
            get
            {
                return _GoForward;
            }

            set
            {
                _GoForward = value;
                OnPropertyChanged("GoForward");
            }
        }

        public bool GoBack
        {
            get
            {
                return _GoBack;
            }

            set
            {
                _GoBack = value;
                OnPropertyChanged("GoBack");
            }
        }

        public string Url
        {
            get
            {
                return _Url;
            }

            set
            {
                _Url = value;
                OnPropertyChanged("Url");
            }
        }

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler is not null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
