/*
 * Shows a row of image buttons on a Canvas, one OverlayButton per Item in ItemsSource, placed left
 * to right. Assigning a new ItemsSource runs ApplyRaw through the property callback. When the
 * count differs, the buttons are rebuilt; when it matches, the existing buttons stay and only get
 * new DataContexts. Changes inside the same list object do not trigger a refresh, because only
 * replacing the property value reaches the callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using FTControl;
using FTControl.OverlayButton;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.IO;

namespace Jalteto.GridListController
{
    public class GridRowPanel : Canvas
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IList<Item>), typeof(GridRowPanel),
            new PropertyMetadata(null, OnItemsSourceChanged));


        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            //添加新数据，并显示
            (d as GridRowPanel).ApplyRaw();
        }

        private void ApplyRaw()
        {
            // A null source or a count mismatch rebuilds, and a null source just leaves the panel
            // empty. Example: going from 3 items to 4 clears all 3 buttons and creates 4 new ones.
            if (ItemsSource == null || ItemsSource.Count() != this.Children.Count)
            {
                this.Children.Clear();
                if (ItemsSource != null)
                {
                   
                    Uri resourceUri = new Uri("/Jalteto;component/Resource/image/background/icon_photo_overlay.png", UriKind.Relative);
                    StreamResourceInfo resourceInfo = Application.GetResourceStream(resourceUri);
                    // One image read from the stream once, shared by every button.
                    BitmapImage img = new BitmapImage();
                    img.SetSource(resourceInfo.Stream);

                    for (int i = 0; i < ItemsSource.Count(); i++)
                    {
                        Item item = ItemsSource[i];

                        OverlayButton overlayButton = new OverlayButton();
                        overlayButton.DataContext = item;
                        overlayButton.OverlayImageSource = img;
                        overlayButton.SetBinding(OverlayButton.ImageSourceProperty,  new Binding("BImage") { FallbackValue = null });

                        this.Children.Add(overlayButton);
                        // Spacing is fixed at 114 per index, so items 0, 1 and 2 sit at Left 0,
                        // 114 and 228; Top is never set.
                        SetLeft(overlayButton, i * 114);
                    }
                }
            }
            else
            {
                // The same number of items: the buttons stay and show the new ones.
                for (int i = 0; i < ItemsSource.Count(); i++)
                {
                    ((FrameworkElement)this.Children[i]).DataContext = ItemsSource[i];
                }
            }
        }

        public IList<Item> ItemsSource
        {
            get { return (IList<Item>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
    }
}
