/*
 * Builds the side menu's state from the saved sign-in result and turns menu taps into navigation.
 * The constructor marks the user as logged in and deserializes the JSON stored under
 * "LoginResponse". It publishes the result to Constants.LoginResponseObj and fills the name, the
 * department/location line and the photo address from the first user row. Any failure there is
 * swallowed, so the fixed list of menu items is still built. Taps arrive through
 * SelectMenuItemCommand, which matches the item's Title to a target view model and opens it only
 * when HttpBase.IsConnected() is true. Sign-out goes through a confirmation sheet before it clears
 * the logged-in flag and returns to the login screen.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;
using System.Windows.Input;
using MvvmCross.Platform;
using Newtonsoft.Json;

namespace Briletia
{
	public class SideMenuViewModel : BaseViewModel
	{
		IUserPreferences userPreferences;

		LoginResponse loginResponse;

		/// <summary>
		/// Removes every line break form (CRLF, LF, CR, U+2028, U+2029), then pairs of spaces, then
		/// the space before '[' or a quote. For "a [\n  1]" the steps give "a [  1]", then "a [1]",
		/// then "a[1]". A run of three spaces keeps one space, because each Replace pass removes
		/// only non-overlapping pairs. Null or empty input is returned unchanged.
		/// </summary>
		public string RemoveLineEndings(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}
			string lineSeparator = '\u2028'.ToString();
			string paragraphSeparator = '\u2029'.ToString();

			return value.Replace("\r\n", string.Empty)
				.Replace("\n", string.Empty)
				.Replace("\r", string.Empty)
				.Replace(lineSeparator, string.Empty)
				.Replace(paragraphSeparator, string.Empty)
				.Replace("  ", string.Empty)
				.Replace(" [", "[")
				.Replace(" \"", "\"");
		}

		public SideMenuViewModel()
		{
			userPreferences = Mvx.Resolve<IUserPreferences>();

			// The flag is set before the saved response is read, so it stays true even when the
			// parsing below fails.
			userPreferences.SetBool(Constants.USER_PREFS_USER_LOGGED_IN, true);

			// A missing or malformed stored value, or a null Table list, ends in an exception that
			// the empty catch swallows. The user fields then stay null, and the menu items below
			// are built either way.
			try
			{
			string strLoginResponse =userPreferences.GetString("LoginResponse");
				loginResponse = JsonConvert.DeserializeObject<LoginResponse>(strLoginResponse);

				if(loginResponse != null)
				{
                    if (loginResponse.Table.Count > 0)
                    {
                        // Shared as static state so other view models can read the signed-in user
                        // without parsing preferences again. It is replaced only when the response
                        // has at least one user row.
                        Constants.LoginResponseObj = loginResponse;
                        
                        // UserName and Designation raise no change notification, so they must be
                        // set here in the constructor for bindings to see them.
                        UserName = loginResponse.Table[0].USER_NAME;

                        // For DEPARTMENT "Finance" and LOCATION_TEXT "Pune" this yields "Dept:
                        // Finance, Location: Pune"; null parts become empty text.
                        Designation = "Dept: " + loginResponse.Table[0].DEPARTMENT + ", Location: " + loginResponse.Table[0].LOCATION_TEXT;

                        // The photo address is the first row's GLOBALID inserted into a fixed
                        // query string; a null GLOBALID leaves the parameter empty.
                        UserImageUrl = string.Format(@"https://portal.example/basecamp/UserAdministration/getImageFromDB.ashx?GlobalID={0}", loginResponse.Table[0].GLOBALID);
                    }
				}
			}
			catch(Exception){}
			
			// Each Title is also the key matched in ExecuteSelectMenuItemCommand, so renaming one
			// here without changing the switch makes that item do nothing.
			homeScreenMenuItems = new List<MenuViewItem>
			{
				new MenuViewItem { Title = "Home", DefaultImage = "home", SelectedImage = "home" },
				new MenuViewItem { Title = Constants.NEW_TENSION, DefaultImage = "new_tension", SelectedImage = "new_tension" },
				new MenuViewItem { Title = Constants.MY_TENSIONS, DefaultImage = "my_tensions", SelectedImage = "my_tensions" },
				new MenuViewItem { Title = Constants.TENSION_INBOX, DefaultImage = "tension_inbox", SelectedImage = "tension_inbox" },
                new MenuViewItem { Title = Constants.MY_PROPOSALS, DefaultImage = "my_proposals", SelectedImage = "my_proposals" },
				new MenuViewItem { Title = Constants.PROPOSAL_INBOX, DefaultImage = "proposal_inbox", SelectedImage = "proposal_inbox" },
				new MenuViewItem { Title = Constants.SUGGESTIONS_ZONE, DefaultImage = "suggestions_zone", SelectedImage = "suggestions_zone" },

				new MenuViewItem { Title = Constants.TENSION_STATISTICS, DefaultImage = "Tensions", SelectedImage = "Tensions" },
				new MenuViewItem { Title = Constants.TENSION_SEC_CIR, DefaultImage = "Proposals", SelectedImage = "Proposals" },
				new MenuViewItem { Title = Constants.TENSION_OWNER_WISE, DefaultImage = "Proposals", SelectedImage = "Proposals" },

				new MenuViewItem { Title = Constants.PROPOSAL_STATISTICS, DefaultImage = "Proposals", SelectedImage = "Proposals" },
				new MenuViewItem { Title = Constants.PROPOSAL_SEC_CIR, DefaultImage = "Proposals", SelectedImage = "Proposals" },
				new MenuViewItem { Title = Constants.PROPOSAL_OWNER_WISE, DefaultImage = "Proposals", SelectedImage = "Proposals" }
				
			};
		}

		string _UserNameImageName;
		public string UserNameImageName
		{
			get { return _UserNameImageName; }
			set { _UserNameImageName = value; RaisePropertyChanged(() => UserNameImageName); }
		}

		string _UserImageUrl;
		public string UserImageUrl
		{
			get { return _UserImageUrl; }
			set { _UserImageUrl = value; RaisePropertyChanged(() => UserImageUrl); }
		}

		byte[] _pictureBytes;
		public byte[] PictureBytes
		{
			get { return _pictureBytes; }
			set { _pictureBytes = value; RaisePropertyChanged(() => PictureBytes); }
		}

		public string UserName { get; set; }
		public string Designation { get; set; }
		bool _logoutClicked;
		public bool LogoutClicked
		{
			get { return _logoutClicked; }
			set { _logoutClicked = value; RaisePropertyChanged(() => LogoutClicked); }
		}


		List<MenuViewItem> homeScreenMenuItems;

		public List<MenuViewItem> HomeScreenMenuItems
		{
			get
			{
				return homeScreenMenuItems;
			}
		}

		MvxCommand<MenuViewItem> m_SelectMenuItemCommand;
		public System.Windows.Input.ICommand SelectMenuItemCommand
		{
			get
			{
				// Created on first read and reused afterwards.
				return m_SelectMenuItemCommand ?? (m_SelectMenuItemCommand = new MvxCommand<MenuViewItem>(ExecuteSelectMenuItemCommand));
			}
		}
		void ExecuteSelectMenuItemCommand(MenuViewItem item)
		{
			// A null item throws here. A title with no case does nothing, and every case except
			// Home does nothing when offline.
			switch (item.Title)
			{
				case "Home":
					ShowViewModel<HomeViewModel>();
					break;
				case Constants.TENSION_INBOX:
					if (HttpBase.IsConnected())
					{
						ShowViewModel<TensionInboxViewModel>();
					}
                    break;
				case Constants.PROPOSAL_INBOX:
					if (HttpBase.IsConnected())
					{
						ShowViewModel<ProposalInboxViewModel>();
					}
					break;
				case Constants.MY_PROPOSALS:
					if (HttpBase.IsConnected())
					{
						ShowViewModel<MyProposalViewModel>();
					}
					break;
				case Constants.MY_TENSIONS:
					if (HttpBase.IsConnected())
					{
						ShowViewModel<MyTensionsViewModel>();
					}
					break;
				case Constants.NEW_TENSION:
					if (HttpBase.IsConnected())
					{
						ShowViewModel<NewTensionViewModel>();
					}
					break;
				case Constants.SUGGESTIONS_ZONE:
					if (HttpBase.IsConnected())
					{
						ShowViewModel<SuggestionsViewModel>();
					}
					break;
				case Constants.TENSION_STATISTICS:
					if (HttpBase.IsConnected())
					{
						// The analytics title is written to shared static state before navigating.
						// The proposal variants below reuse the tension view models with
						// isProposal = true.
						Constants.ANALYTICS_TITLE = Constants.TENSION_STATISTICS;
						ShowViewModel<TensionStatisticsViewModel>();
					}
					break;
				case Constants.TENSION_SEC_CIR:
					if (HttpBase.IsConnected())
					{
						Constants.ANALYTICS_TITLE = Constants.TENSION_SEC_CIR;
						ShowViewModel<TensionSecretaryCircleViewModel>();
					}
					break;
				case Constants.TENSION_OWNER_WISE:
					if (HttpBase.IsConnected())
					{
						Constants.ANALYTICS_TITLE = Constants.TENSION_OWNER_WISE;
						ShowViewModel<TensionOwnerwiseViewModel>();
					}
					break;
				case Constants.PROPOSAL_STATISTICS:
					if (HttpBase.IsConnected())
					{
						Constants.ANALYTICS_TITLE = Constants.PROPOSAL_STATISTICS;
						ShowViewModel<TensionStatisticsViewModel>(new { isProposal = true });
					}
					break;
				case Constants.PROPOSAL_SEC_CIR:
					if (HttpBase.IsConnected())
					{
						Constants.ANALYTICS_TITLE = Constants.PROPOSAL_SEC_CIR;
						ShowViewModel<TensionSecretaryCircleViewModel>(new { isProposal = true });
					}
					break;
				case Constants.PROPOSAL_OWNER_WISE:
					if (HttpBase.IsConnected())
					{
						Constants.ANALYTICS_TITLE = Constants.PROPOSAL_OWNER_WISE;
						ShowViewModel<TensionOwnerwiseViewModel>(new { isProposal = true });
					}
					break;
			}

		}

		public IMvxCommand LogoutBtnClicked {
			get {
				// A new command is built on every read, so two reads of this property return
				// different instances.
				return new MvxCommand(OnLogoutBtnClicked);
			}
		}

		void OnLogoutBtnClicked()
		{
			// Sign-out happens only inside the OnLogoutClick callback handed to this sheet, so
			// nothing changes until the sheet invokes it.
			UserDialog.ShowActionSheetAlert("SIGN OUT", "CANCEL", "SIGN OUT", "", () => OnLogoutClick (), null);
		}


		void OnLogoutClick()
		{
			// Clears the same USERLOGGEDIN key the constructor set to true, before the view is
			// notified and the login screen is shown.
			Mvx.Resolve<IUserPreferences>().SetBool(Constants.USER_PREFS_USER_LOGGED_IN, false);
			LogoutClicked = true;
			// The login screen receives showTermsAccepted as the string "Yes", not as a bool.
			ShowViewModel<LoginViewModel>(new { showTermsAccepted = "Yes" });
		}
	}
}
