/*
 * Persists the auto-login setting as text in isolated storage. The getter rereads it on each
 * access and treats a missing or empty value as false. The setter stores bool.ToString(), "True"
 * or "False", which bool.Parse reads back.
 */
using Utility.IsolatedHelper;

namespace Jalteto
{
    public class SettingData
    {
        public SettingData()
        {

        }

        private bool _isAutoLogin;
        public bool isAutoLogin
        {
            get
            {
                string isAutoLogin = IsoFileHelper.GetIsolateStorageByStr("isAutoLogin");
                if (!string.IsNullOrEmpty(isAutoLogin))
                {
                    _isAutoLogin = bool.Parse(isAutoLogin);
                }
                else 
                {
                    _isAutoLogin = false;
                }
                return _isAutoLogin;
            }
            set {
                _isAutoLogin = value;
                IsoFileHelper.AddIsolateStorageObj("isAutoLogin", _isAutoLogin.ToString());
            }
        }
    }
}
