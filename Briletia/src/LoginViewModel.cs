using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Newtonsoft.Json;

namespace Briletia
{
    /// <summary>
    /// Signs the user in with a user name (organization account) or a GLOBALID, and a password.
    /// A reply holding a user row is saved under "LoginResponse", which the side menu reads, and
    /// the side menu and home are shown; anything else shows the login error.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        public LoginViewModel()
        {
            ViewTitle = "Sign In";
            LoginTypes = new List<DropDownTable>
            {
                new DropDownTable { Value = 0, Text = Constants.ORG_RADIO_STR },
                new DropDownTable { Value = 1, Text = Constants.GLOBAL_RADIO_STR }
            };
            _SelectedLoginType = LoginTypes[0];
        }

        public List<DropDownTable> LoginTypes { get; private set; }

        DropDownTable _SelectedLoginType;
        public DropDownTable SelectedLoginType
        {
            get { return _SelectedLoginType; }
            set { _SelectedLoginType = value; RaisePropertyChanged(() => SelectedLoginType); }
        }

        string _UserName;
        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; RaisePropertyChanged(() => UserName); }
        }

        string _Password;
        public string Password
        {
            get { return _Password; }
            set { _Password = value; RaisePropertyChanged(() => Password); }
        }

        public IMvxCommand LoginCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    if (HttpBase.IsConnected())
                        await LoginClick();
                });
            }
        }

        async Task LoginClick()
        {
            var postParameters = new Dictionary<string, string>();
            postParameters.Add("UserName", UserName ?? "");
            postParameters.Add("Password", Password ?? "");
            // The Global ID kind checks the name given against GLOBALID, the other against the
            // user name.
            postParameters.Add("LoginType", SelectedLoginType.Text == Constants.GLOBAL_RADIO_STR ? "GLOBALID" : "AD");

            UserDialog.ShowDialog();
            var result = await HttpBase.GetHttpResponse("NllIS_UserLogin", postParameters);
            UserDialog.HideDialog();

            if (result == Constants.ERROR_STRING)
            {
                UserDialog.ShowAlert(Constants.ERROR_STRING);
                return;
            }

            LoginResponse response = JsonConvert.DeserializeObject<LoginResponse>(result);
            if (response != null && response.Table != null && response.Table.Count > 0)
            {
                Mvx.Resolve<IUserPreferences>().SetString("LoginResponse", result);
                ShowViewModel<SideMenuViewModel>();
                ShowViewModel<HomeViewModel>();
            }
            else
            {
                UserDialog.ShowAlert(Constants.LOGINERROR);
            }
        }
    }
}
