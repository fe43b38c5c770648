// Stand-in for the CefSharp browser control: it shows its Address in WPF's own WebBrowser and runs scripts there.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp
{
    public interface IFrame
    {
        bool IsMain { get; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public bool IsLoading { get; set; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public IFrame Frame { get; set; }
    }

    public class JavascriptResponse
    {
        public object Result { get; set; }
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl
    {
        private class MainFrame : IFrame
        {
            public bool IsMain { get { return true; } }
        }

        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register(
            nameof(Address), typeof(string), typeof(ChromiumWebBrowser),
            new PropertyMetadata(null, (d, e) => ((ChromiumWebBrowser)d).Navigate((string)e.NewValue)));

        private readonly WebBrowser browser = new WebBrowser();

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public ChromiumWebBrowser()
        {
            Content = browser;
            // Here both events are raised on the WPF thread, once per load and for a main frame
            // only; CefSharp raises them on its own threads, and FrameLoadEnd for every frame.
            browser.LoadCompleted += (sender, args) =>
            {
                if (LoadingStateChanged != null)
                {
                    LoadingStateChanged(this, new LoadingStateChangedEventArgs { IsLoading = false });
                }
                if (FrameLoadEnd != null)
                {
                    FrameLoadEnd(this, new FrameLoadEndEventArgs { Frame = new MainFrame() });
                }
            };
        }

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        private void Navigate(string address)
        {
            if (!String.IsNullOrEmpty(address))
            {
                if (LoadingStateChanged != null)
                {
                    LoadingStateChanged(this, new LoadingStateChangedEventArgs { IsLoading = true });
                }
                browser.Navigate(new Uri(address, UriKind.RelativeOrAbsolute));
            }
        }

        public Task<JavascriptResponse> EvaluateScriptAsync(string script)
        {
            return Dispatcher.InvokeAsync(() => new JavascriptResponse { Result = browser.InvokeScript("eval", script) }).Task;
        }
    }
}
