/*
 * The share popup of the file browser: phone numbers and email addresses separated by ';', typed
 * or, for phone numbers, picked from the contacts through PopupContactControl. Each entry is checked
 * against RegularConfig's patterns before the lists go to the page through OnCallBack_ShareDataItem.
 * The page's application bar is hidden while the popup is open.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Jalteto
{
    public partial class PopupShareControl : UserControl
    {
        /// <summary>
        /// The page receives the raw text of both boxes, not the checked entry lists, and only
        /// after every entry in both has passed.
        /// </summary>
        public delegate void CallBack_ShareDataItem(String phoneStr, String emailStr);
        public delegate void Popup_PageControl();
        public delegate void Popup_ApplicationBarControl();

        /// <summary>
        /// The hosting page assigns these; every call site checks for null, so any of them may be
        /// left unset.
        /// </summary>
        public CallBack_ShareDataItem OnCallBack_ShareDataItem;
        public Popup_PageControl OnPopup_PageControl;
        public Popup_ApplicationBarControl OnPopup_ApplicationBarControl;

        public PopupShareControl()
        {
            InitializeComponent();
            // When the popup is loaded, HideApplicationBar asks the page to hide its application
            // bar.
            this.Loaded += PopupShareControl_Loaded;
        }

        void PopupShareControl_Loaded(object sender, RoutedEventArgs e)
        {
            HideApplicationBar();
        }

        private void HideApplicationBar()
        {
            // With no page callback set, nothing is hidden.
            if (OnPopup_PageControl != null)
            {
                OnPopup_PageControl();
            }
        }

        /// <summary>
        /// The entries that fit none of the patterns.
        /// </summary>
        private static string[] Invalid(string entries, params string[] patterns)
        {
            // Splits on ';', trims each entry and drops empty ones, so "a; ;b;" yields "a" and
            // "b". An entry is bad when no pattern matches anywhere in it, so with "a" matching
            // and "b" not, the result is {"b"}.
            return entries.Split(';').Select(entry => entry.Trim())
                .Where(entry => entry.Length > 0 && !patterns.Any(pattern => Regex.IsMatch(entry, pattern)))
                .ToArray();
        }

        private void ContactButton_Click(object sender, RoutedEventArgs e)
        {
            // The contact popup is laid over whichever page the root frame is showing now.
            PhoneApplicationPage page = ((PhoneApplicationFrame)Application.Current.RootVisual).Content as PhoneApplicationPage;
            PopupContactControl contacts = new PopupContactControl();
            contacts.OnCallBack_SelectPhoneNumber = OnSelectPhoneNumber;
            // The contact popup calls back into the same hiding method, so the bar stays hidden
            // while it is open.
            contacts.OnCallBack_ApplicationBarSetMethod = HideApplicationBar;
            new PopupCotainer(page).Show(contacts);
        }

        private void OnSelectPhoneNumber(string phoneNumberStr)
        {
            // Whitespace and trailing ';' are removed before appending, so no empty entry appears:
            // "A;" plus a picked "B" gives "A;B", and an empty box gives just "B".
            string typed = PhoneText.Text.Trim().TrimEnd(';');
            PhoneText.Text = typed.Length > 0 ? typed + ";" + phoneNumberStr : phoneNumberStr;
        }

        private void ShareButton_Click(object sender, RoutedEventArgs e)
        {
            // A phone entry passes when either phone pattern matches; an email entry needs the
            // single email pattern.
            string[] phones = Invalid(PhoneText.Text, RegularConfig.phoneRegularShare, RegularConfig.TelRegularShare);
            string[] emails = Invalid(EmailText.Text, RegularConfig.emailRegularShare);
            // Both lists are computed, but only one message is shown: phone errors win, and the
            // email errors appear only once the phones are fixed.
            if (phones.Length > 0)
            {
                MessageBox.Show("手机号码格式不正确: " + string.Join(";", phones));
                return;
            }
            if (emails.Length > 0)
            {
                MessageBox.Show("邮箱地址格式不正确: " + string.Join(";", emails));
                return;
            }
            if (OnCallBack_ShareDataItem != null)
            {
                OnCallBack_ShareDataItem(PhoneText.Text, EmailText.Text);
            }
            // CloseMeAsPopup walks up from this control through the nested Grids that
            // PopupCotainer.Show built.
            PopupManager.CloseMeAsPopup(this);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Only Cancel calls the application-bar callback before closing; a successful share
            // closes without it.
            if (OnPopup_ApplicationBarControl != null)
            {
                OnPopup_ApplicationBarControl();
            }
            PopupManager.CloseMeAsPopup(this);
        }
    }
}
