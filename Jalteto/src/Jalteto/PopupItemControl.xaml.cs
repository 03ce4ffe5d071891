/*
 * A popup whose buttons report a choice through OnPopupItem_Click and then close the popup via
 * PopupManager; the cancel button only closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Jalteto
{
    public partial class PopupItemControl : UserControl
    {

        public delegate void PopupItem_Click(object sender, int index);
        public PopupItem_Click OnPopupItem_Click;

        public PopupItemControl()
        {
            InitializeComponent();
        }

        private void PopupItem_Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null && this.OnPopupItem_Click != null)
            {
                // The index comes from the button name: item_1 gives 1, item_2 gives 2, and any
                // other name gives 0.
                int index = 0;
                if (btn.Name.Equals("item_1"))
                {
                    index = 1;
                }
                else if (btn.Name.Equals("item_2"))
                {
                    index = 2;
                }

                this.OnPopupItem_Click(this, index);
            }

            // The popup closes even when the sender is not a Button or no callback is set.
            PopupManager.CloseMeAsPopup(this);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            PopupManager.CloseMeAsPopup(this);
        }

    }
}
