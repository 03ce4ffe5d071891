/*
 * Lets the user pick phone contacts in a popup page. On load it starts an asynchronous search of
 * the phone's contacts, and the result handler keeps contacts with at least one non-null number,
 * binds them to the result list and fills the search box's suggestions. Typing filters suggestions
 * by case-insensitive substring, choosing one narrows the list to exact name or number matches,
 * and clearing the text restores the full list. The add button sends the chosen numbers through
 * OnCallBack_SelectPhoneNumber; both callbacks are invoked without null checks, so they must be
 * set before the popup is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.UserData;

namespace Jalteto
{
    public partial class PopupContactControl : PhoneApplicationPage
    {

        public delegate void CallBack_SelectPhoneNumber(string phoneNumberStr);
        public delegate void CallBack_ApplicationBarSetMethod();

        private PopupContactControl _popupCotainer;

        private FilterKind contactFilterKind;
        public static Contact con;

        public string phoneNumberStr;

        public IEnumerable<Contact> ContactTable;

        public CallBack_SelectPhoneNumber OnCallBack_SelectPhoneNumber;
        public CallBack_ApplicationBarSetMethod OnCallBack_ApplicationBarSetMethod;

        public PopupContactControl()
        {
            InitializeComponent();

            this.Loaded += PopupContactControl_Loaded;

            // SearchContactMethod decides which suggestion strings the search box shows for the
            // typed text.
            SearchContact.ItemFilter = SearchContact.ItemFilter + new AutoCompleteFilterPredicate<object>(SearchContactMethod);

        }

        void PopupContactControl_Loaded(object sender, EventArgs e)
        {
            ContactResultsData.IsInChooseState = true;
            phoneNumberStr = string.Empty;

            progressOverlay.Content = "Loading........";
            // Clearing the binding first keeps earlier results from showing while the new search
            // runs.
            ContactResultsData.DataContext = null;

            Contacts contacts = new Contacts();

            contacts.SearchCompleted += Contacts_SearchCompleted;

            contacts.SearchAsync(string.Empty, contactFilterKind, "Contacts_Share");
        }

        void Contacts_SearchCompleted(object sender, ContactsSearchEventArgs e)
        {
            try
            {
                // A contact with several numbers is listed once.
                IEnumerable<Contact> dataSource = (from con in e.Results.Cast<Contact>()
                                               from phoneNumber in con.PhoneNumbers.Cast<ContactPhoneNumber>()
                                              select new { con, phoneNumber } into a
                                              where a.phoneNumber.PhoneNumber != null
                                               select a.con).Distinct();

                // ContactTable holds the deferred query, not a list: each enumeration reruns it
                // over the same search results, whether by the binding, the suggestion loop below
                // or a later search.
                ContactTable = dataSource;

                ContactResultsData.DataContext = dataSource;

                //添加部分联系人
                List<string> strList = new List<string>();
                // Suggestions are the name, nickname, every number and every email of each
                // contact, with duplicates kept.
                foreach (Contact c in dataSource)
                {
                    strList.Add(c.DisplayName);
                    strList.Add(c.CompleteName.Nickname);

                    foreach (ContactPhoneNumber cp in c.PhoneNumbers)
                    {
                        strList.Add(cp.PhoneNumber);
                    }
                    foreach (ContactEmailAddress cm in c.EmailAddresses)
                    {
                        strList.Add(cm.EmailAddress);
                    }
                }
                SearchContact.ItemsSource =strList;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // Also reached after an exception; the overlay is hidden only when the list received
            // items.
            if (ContactResultsData.Items.Count > 0)
                progressOverlay.Visibility = Visibility.Collapsed;
            else
                progressOverlay.Content = "No Contacts Results!";
        }

        private bool SearchContactMethod(string search, object value)
        {
            // Case-insensitive substring test: "ann" matches "Joanna", and an empty search matches
            // every non-null value because IndexOf of an empty string is 0.
            if (value != null && value.ToString().ToLower().IndexOf(search.ToLower()) >= 0)
                return true;
            else
                return false;
        }

        //application bar operation
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Closing happens both on the back key and on navigating away, so the popup is removed
            // however the page is left.
            PopupManager.CloseMeAsPopup(this);
            base.OnBackKeyPress(e);
        }

        public void close() {
            _popupCotainer.btnGoBack_Click(null, null);
        }

        public void btnGoBack_Click(object sender, RoutedEventArgs e)
        {
            OnCallBack_ApplicationBarSetMethod();
            PopupManager.CloseMeAsPopup(this);
        }

        private void btnAddContact_Click(object sender, RoutedEventArgs e)
        {
            // Only the first number of each selected contact is used, and an empty one skips that
            // contact. Picking two contacts gives, for example, "123;456;" with a trailing
            // separator.
            int count = ContactResultsData.SelectedItems.Count;
            ContactPhoneNumber acc = null;
            string result = string.Empty;
            if (count > 0)
            {
                foreach (Contact contact in ContactResultsData.SelectedItems)
                {
                    contact.GetType();
                    acc = contact.PhoneNumbers.ElementAt(0);

                    if (string.IsNullOrEmpty(acc.PhoneNumber)) {
                        continue;
                    }

                    result = result+acc.PhoneNumber + ";";
                }
                phoneNumberStr = result;
                OnCallBack_SelectPhoneNumber(phoneNumberStr);
                OnCallBack_ApplicationBarSetMethod();
                PopupManager.CloseMeAsPopup(this);
            }
            else 
            {
                // With nothing selected, the popup stays open and no callback runs.
                MessageBox.Show("当前选择添加联系人为空.");
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            PopupManager.CloseMeAsPopup(this);
        }

        private void SearchContact_GotFocus(object sender, RoutedEventArgs e)
        {
            SearchBtn.IsEnabled = false;
        }

        private void SearchContact_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Compares the chosen text exactly and case-sensitively against each contact's display
            // name and each of its numbers. With no match, the overlay reappears with a message
            // and the list is left unchanged.
            string search = SearchContact.Text.ToString();
            int count = 0;
            List<Contact> cons = new List<Contact>();
            foreach (Contact c in ContactTable)
            {
                foreach (ContactPhoneNumber cp in c.PhoneNumbers)
                {
                    if (c.DisplayName.Equals(search) || cp.PhoneNumber.Equals(search))
                    {
                        cons.Add(c);
                        count++;
                    }

                }
            }
            
            if (count > 0)
            {
                progressOverlay.Visibility = Visibility.Collapsed;
                ContactResultsData.DataContext = cons;
            }
            else {
                progressOverlay.Visibility = Visibility.Visible;
                progressOverlay.Content = "搜索结果为空";
            }
        }

        private void SearchBtn_GotFocus(object sender, RoutedEventArgs e)
        {
            this.SearchContact.Focus();
            if (SearchContact.Text.Trim().Equals(""))
            {
                SearchBtn.IsEnabled = false;
            }
        }

        private void SearchContact_TextChanged(object sender, RoutedEventArgs e)
        {
            // Empty or blank text restores the full contact list and re-enables the search button;
            // any other text disables it.
            if (SearchContact.Text.Trim().Equals(""))
            {
                ContactResultsData.DataContext = ContactTable;
                SearchBtn.IsEnabled = true;
            }
            else
            {
                SearchBtn.IsEnabled = false;
            }
        }

        private void SearchBtn_KeyDown(object sender, KeyEventArgs e)
        {
        }
    }
}
