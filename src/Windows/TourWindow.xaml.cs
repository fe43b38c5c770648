/*
 * Shows a guided tour in an embedded Chromium browser and drives its Forward and Back buttons from
 * JavaScript state in the page. The constructor loads the online tour when an internet check
 * succeeds, and the bundled local copy otherwise. After each finished page load and each button
 * click, the page's canGoNext and canGoPrevious values are read to enable or disable the buttons.
 * The page must therefore define those names along with goNext and goPrevious.
 */
using CefSharp;
using CefSharp.Wpf;
using MAMP.Utility;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MAMP.Windows
{
    /// <summary>
    /// Interaction logic for TourWindow.xaml
    /// </summary>
    public partial class TourWindow : WindowBase
    {
        public TourWindow() : base()
        {
            InitializeComponent();

            bool resultCheck = false;
            // Any exception from the connectivity check is swallowed and leaves resultCheck false,
            // so the local tour is loaded.
            try
            {
                resultCheck = NetworkHelper.CheckIfInternetConnectionIsOn();
            }
            catch (Exception ex)
            {
            }
            if (resultCheck)
            {
                browser.Address = Constants.TourWindowURL;
            }
            else
            {
                browser.Address = Settings.GetBaseMampPath()
                + @"bin\mptour\index.html";
            }
        }
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            browser.LoadingStateChanged += (sender, args) =>
            {
                // IsLoading turning false marks the end of a navigation. The returned task is not
                // awaited, so the event handler returns at once.
                if (!args.IsLoading)
                    DoExecuteJavaScript().ContinueWith(cont => {  });
            };

            browser.FrameLoadEnd += (sender, args) =>
            {
                var mainFrame = args.Frame.IsMain;
            };
        }
        /// <summary>
        /// Reads both navigation flags from the current page, one script evaluation after the
        /// other, then applies them to the two buttons together.
        /// </summary>
        private async Task DoExecuteJavaScript()
        {
            bool enableBack = false;
            bool enableForward= false;
            var response = await browser.EvaluateScriptAsync("canGoNext");
            // Only a result whose trimmed, upper-cased text equals YES enables the button. A null
            // response, null result or any other text leaves it disabled.
            if (response != null && response.Result != null && response.Result.ToString().Trim().ToUpper() == "YES")
            {
                enableForward = true;
            }

            response = await browser.EvaluateScriptAsync("canGoPrevious");
            if (response != null && response.Result != null && response.Result.ToString().Trim().ToUpper() == "YES")
            {
                enableBack = true;
            } 

            // The button update is marshalled to the window's dispatcher so it runs on the UI
            // thread, whatever thread resumes after the awaits.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => {
                btnForward.IsEnabled = enableForward;
                btnBack.IsEnabled = enableBack; })

              );
        }

        private void forwardBtn_Click(object sender, RoutedEventArgs e)
        {
            // Calls goNext in the page without waiting for it to finish, then re-reads the
            // navigation state.
            var taskForward = browser.EvaluateScriptAsync("goNext");
            DoExecuteJavaScript().ContinueWith(cont => { });
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            var taskBack = browser.EvaluateScriptAsync("goPrevious");
            DoExecuteJavaScript().ContinueWith(cont => { }); 
        }
    }
}
