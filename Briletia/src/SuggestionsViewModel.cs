/*
 * Shows the suggestion list and reloads it after a new suggestion is posted. The constructor
 * starts a background load through GetAllSuggestionData, which replaces ListItemSource with the
 * deserialized rows. CreateClick subscribes to UpdateMessenger before opening
 * NewSuggestionViewModel. That screen publishes a message after a post succeeds, and
 * OnUpdateMessage then reloads the list and drops the subscription. The subscription token is
 * shared state: it is created once per visit to the compose screen and cleared after a "Post
 * Suggestion" message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Briletia
{
  /// <summary>
  /// Carries which compose action just finished; the list screen compares FromPage with the exact
  /// text "Post Suggestion".
  /// </summary>
  public class UpdateMessenger : MvxMessage
  {
    public UpdateMessenger (object sender, string fromPage) : base (sender)
    {
      FromPage = fromPage;
    }

    public string FromPage { get; private set; }
  }



  public class SuggestionsViewModel : BaseViewModel
  {
    #region Private Fields
    ObservableCollection<SuggestionTable> _ListItemSource;
    #endregion

    #region Public Properties

    public ObservableCollection<SuggestionTable> ListItemSource
    {
      get
      {
        return _ListItemSource;
      }
      set
      {
        _ListItemSource = value;
        RaisePropertyChanged (() => ListItemSource);
      }
    }
    #endregion

    #region Constructors
    /// <summary>
    /// Stays empty, so every read request is sent without parameters.
    /// </summary>
    Dictionary<string, string> PostParameters = new Dictionary<string, string> ();
    public SuggestionsViewModel ()
    {
      ViewTitle = Constants.SUGGESTIONS_ZONE;
      ListItemSource = new ObservableCollection<SuggestionTable> ();
      // The load runs through Task.Run, so the constructor returns before any data arrives; until
      // then the list is the empty collection set just above.
      Task.Run (async () => {
        UserDialog.ShowDialog ();
        await GetAllSuggestionData ("NLL_Read_SuggestionsOrFeedBack", PostParameters);
        UserDialog.HideDialog ();
      });



    }
    #endregion

    #region Methods


    #endregion

    #region LocalCommands
    MvxSubscriptionToken _token;
    /// <summary>
    /// Each read builds a new command around CreateClick.
    /// </summary>
    public IMvxCommand CreateCommand
    {
      get
      {
        return new MvxCommand (CreateClick);
      }
    }

    /// <summary>
    /// When HttpBase.IsConnected returns false, nothing happens: no subscription and no navigation.
    /// </summary>
    void CreateClick ()
    {
      if (HttpBase.IsConnected ()) {
        // The null check stops repeated taps from adding a second handler, which would reload the
        // list twice for one message.
        if (_token == null)
          _token = Mvx.Resolve<IMvxMessenger> ().Subscribe<UpdateMessenger> (async (message) => await OnUpdateMessage (message));
        // An empty From_Page makes NewSuggestionViewModel take its suggestion branch instead of
        // the comment branch.
        Constants.From_Page = "";
        Constants.ANALYTICS_TITLE = Constants.CREATE_SUGGESTION;
        ShowViewModel<NewSuggestionViewModel> ();
      }
    }

    /// <summary>
    /// Other FromPage values, such as "Post Comment", are ignored and leave the subscription in
    /// place.
    /// </summary>
    async Task OnUpdateMessage (UpdateMessenger obj)
    {
      if (obj.FromPage == Constants.CREATE_SUGGESTION) {
        UserDialog.ShowDialog ();
        // Any load error is swallowed so that the unsubscribe and HideDialog below still run.
        try
        {
          await GetAllSuggestionData ("NLL_Read_SuggestionsOrFeedBack", PostParameters);
        }
        catch (Exception)
        {
          // ignored
        }
        Mvx.Resolve<IMvxMessenger> ().Unsubscribe<UpdateMessenger> (_token);
        _token = null;
        UserDialog.HideDialog ();
      }
    }

    async Task GetAllSuggestionData (string str, Dictionary<string, string> postParameters)
    {
      string result = await HttpBase.GetHttpResponse (str, postParameters);

      // A null, empty or error-text response skips the update: the old list stays and no alert is
      // shown.
      if (!string.IsNullOrEmpty (result) && result != Constants.ERROR_STRING) {
        try {
          var jobj = JsonConvert.DeserializeObject<SuggestionsRespose> (result); 
          if (jobj != null) {
            // A null Table makes the ObservableCollection constructor throw, which the catch below
            // turns into the same alert.
            ListItemSource = new ObservableCollection<SuggestionTable> (jobj.Table);
          } else {
            UserDialog.ShowAlert (Constants.ERROR_STRING); 
          }
        } catch (Exception) {
          UserDialog.ShowAlert (Constants.ERROR_STRING); 
        }

      }
    }
    #endregion


  }
}
