/*
 * Shows a control in a popup over a page. Show puts the content inside three nested Grids (the
 * shade over the page, the frame, the body), the nesting that PopupManager.CloseMeAsPopup climbs
 * from the content back to this container; Close takes the popup away.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Microsoft.Phone.Controls;

namespace Jalteto
{
    public class PopupCotainer : UserControl
    {
        private readonly PhoneApplicationPage page;
        private readonly Popup popup = new Popup();

        public PopupCotainer(PhoneApplicationPage page)
        {
            this.page = page;
        }

        public void Show(FrameworkElement content)
        {
            Grid body = new Grid() { Margin = new Thickness(12) };
            body.Children.Add(content);
            Grid frame = new Grid()
            {
                VerticalAlignment = VerticalAlignment.Center,
                Background = (Brush)Application.Current.Resources["PhoneChromeBrush"]
            };
            frame.Children.Add(body);
            Grid shade = new Grid()
            {
                Width = page.ActualWidth,
                Height = page.ActualHeight,
                Background = new SolidColorBrush(Color.FromArgb(0xCC, 0, 0, 0))
            };
            shade.Children.Add(frame);
            Content = shade;
            popup.Child = this;
            popup.IsOpen = true;
        }

        public void Close()
        {
            popup.IsOpen = false;
            popup.Child = null;
        }
    }
}
