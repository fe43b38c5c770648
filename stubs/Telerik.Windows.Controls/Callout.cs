// Stand-in for the Telerik callout control: a plain content control that CalloutPopupService shows in a WPF popup.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls
{
    public enum CalloutType
    {
        RoundedRectangle
    }

    public enum CalloutArrowType
    {
        Curved
    }

    public enum CalloutAnimation
    {
        None
    }

    /// <summary>
    /// The shape and arrow properties are only stored and nothing is drawn from them; Telerik's
    /// control renders its outline and arrow from these values.
    /// </summary>
    public class RadCallout : ContentControl
    {
        public CalloutType CalloutType { get; set; }
        public CalloutArrowType ArrowType { get; set; }
        public Point ArrowAnchorPoint { get; set; }
        public Point ArrowBasePoint1 { get; set; }
        public Point ArrowBasePoint2 { get; set; }
    }

    public class CalloutPopupSettings
    {
        public PlacementMode Placement { get; set; }
        public bool AutoClose { get; set; }
        public CalloutAnimation ShowAnimationType { get; set; }
        public CalloutAnimation CloseAnimationType { get; set; }
    }

    public static class CalloutPopupService
    {
        private static readonly List<Popup> openPopups = new List<Popup>();

        /// <summary>
        /// The animation settings are ignored here.
        /// </summary>
        public static void Show(RadCallout callout, UIElement placementTarget, CalloutPopupSettings settings)
        {
            var popup = new Popup
            {
                Child = callout,
                PlacementTarget = placementTarget,
                Placement = settings.Placement,
                StaysOpen = !settings.AutoClose,
                AllowsTransparency = true
            };
            // A callout shown again must first leave the popup that held it.
            popup.Closed += (sender, args) =>
            {
                popup.Child = null;
                openPopups.Remove(popup);
            };
            openPopups.Add(popup);
            popup.IsOpen = true;
        }

        public static void CloseAll()
        {
            foreach (var popup in openPopups.ToArray())
            {
                popup.IsOpen = false;
            }
        }
    }
}
