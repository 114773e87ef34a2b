/*
 * Composes and posts either a comment on a proposal or a new suggestion. Constants.From_Page picks
 * the mode: the constructor reads it to set the labels, and PostClick reads it again to choose the
 * validation text, the request name and the parameters. Both paths check the text, post it through
 * HttpBase, and count a non-empty JSON response that deserializes to a non-null object as success.
 * On success they publish an UpdateMessenger with "Post Comment" or "Post Suggestion" so the list
 * screen can reload.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using System.Threading.Tasks;
namespace Briletia
{
  public class NewSuggestionViewModel : BaseViewModel
  {
    #region Constructors

    /// <summary>
    /// The backing fields are set directly, so no change notifications fire during construction.
    /// </summary>
    public NewSuggestionViewModel ()
    {
      if (Constants.From_Page == Constants.SMART_PROPOSAL) {
        IsFromComments = true;
        _KeyText = Constants.Key_comment;
        _ButtonText = Constants.CREATE_COMMENT;
        HintforComment = "Max 200 characters";
      }else{
        _KeyText = Constants.Key_suggestion;
        _ButtonText = Constants.CREATE_SUGGESTION;
        HintforComment = "Max 200 characters";
      }
      // IsFromComments is true only when From_Page was "Smart Proposal", so every other value
      // gives the suggestion title.
      ViewTitle = IsFromComments ? Constants.CREATE_COMMENT : Constants.CREATE_SUGGESTION;

    }
    #endregion

    #region Private Field

    private int TensionID, ProposalID, ProposalStatusID;
    bool IsFromComments = false;
    string _HintforComment;
    string _SuggestionText;
    string _KeyText;
    string _ButtonText;

    #endregion
    #region Binding Properties


    public string HintforComment
    {
      get
      {
        return _HintforComment;
      }
      set
      {
        _HintforComment = value;
        RaisePropertyChanged (() => HintforComment);
      }
    }

    public string SuggestionText
    {
      get
      {
        return _SuggestionText;
      }
      set
      {
        _SuggestionText = value;
        RaisePropertyChanged (() => SuggestionText);
      }
    }

    public string KeyText
    {
      get
      {
        return _KeyText;
      }
      set
      {
        _KeyText = value;
        RaisePropertyChanged (() => KeyText);
      }
    }

    public string ButtonText
    {
      get
      {
        return _ButtonText;
      }
      set
      {
        _ButtonText = value;
        RaisePropertyChanged (() => ButtonText);
      }
    }


    #endregion


    #region Commands

    /// <summary>
    /// When IsConnected returns false, PostClick is not called.
    /// </summary>
    public IMvxCommand PostCommand
    {
      get
      {
        return new MvxCommand (async () => {
          if (HttpBase.IsConnected ())
            await PostClick ();
        });
      }
    }

    async Task PostClick ()
    {
      if (Constants.From_Page == Constants.SMART_PROPOSAL) {
        if (string.IsNullOrWhiteSpace (SuggestionText)) {
          UserDialog.ShowAlert ("Please enter Comment");
          return;
        }

        // The text is trimmed before its length is measured, and the trimmed text is sent. For
        // example, 195 letters followed by 10 spaces gives a trimmed length of 195, which passes.
        if (SuggestionText.Trim ().Length > 200) {
          UserDialog.ShowAlert ("Comments cannot exceed 200 characters");
          return;
        }
        try {
          Dictionary<string, string> PostParameters = new Dictionary<string, string> ();

          // The proposal IDs are read from Constants at post time, not in the constructor, and are
          // sent as decimal strings.
          TensionID = Constants.Comments_TensionID;
          ProposalID = Constants.Comments_ProposalID;
          ProposalStatusID = Constants.Comments_ProposalStatusID;

          PostParameters.Add ("TensionId", TensionID.ToString ());
          PostParameters.Add ("ProposalId", ProposalID.ToString ());
          PostParameters.Add ("ProposalStatus", ProposalStatusID.ToString ());
          PostParameters.Add ("ProposalRemarks", SuggestionText.Trim ());
          // The author ID comes from the first row of the stored login response.
          PostParameters.Add ("CreatedBy", Constants.LoginResponseObj.Table [0].GLOBALID);
          UserDialog.ShowDialog (); 
          string result = await HttpBase.GetHttpResponse ("Nll_InsertProposalRemarks", PostParameters);

          if (!string.IsNullOrEmpty (result) && result != Constants.ERROR_STRING) {
            var rootObject = JsonConvert.DeserializeObject<NewTenReponse> (result);
            if (rootObject != null) {
              // The popup parameter travels with the navigation request; only the anonymous object
              // is visible in this code.
              ShowViewModel<NewSuggestionViewModel> (new { popup = "pop" });
              UserDialog.ShowAlert ("Comment posted successfully");

              // Publishes after the success alert; a list screen that subscribed for "Post
              // Suggestion" ignores this message.
              var updateMessenger = new UpdateMessenger (this, Constants.CREATE_COMMENT);
              Mvx.Resolve<IMvxMessenger> ().Publish (updateMessenger);


            } else {
              UserDialog.ShowAlert (Constants.FAILED_NEW_COMMENT);
            }
          } else {
            UserDialog.ShowAlert (Constants.FAILED_NEW_COMMENT);
          }
          UserDialog.HideDialog ();
        } catch (Exception) {
          UserDialog.HideDialog ();
          UserDialog.ShowAlert (Constants.FAILED_NEW_COMMENT);
        }


      }
      else {
        if (string.IsNullOrWhiteSpace (SuggestionText)) {
          UserDialog.ShowAlert ("Please enter valid Suggestion");
          return;
        }

        if (SuggestionText.Trim ().Length > 200) {
          UserDialog.ShowAlert ("Suggestions cannot exceed 200 characters");
          return;
        }
        try {
          Dictionary<string, string> PostParameters = new Dictionary<string, string> ();

          // ModuleId is sent as this fixed value for every suggestion.
          PostParameters.Add ("ModuleId", "263");
          PostParameters.Add ("Suggestion", SuggestionText.Trim ());
          PostParameters.Add ("CreatedBy", Constants.LoginResponseObj.Table [0].GLOBALID);
          UserDialog.ShowDialog (); 
          string result = await HttpBase.GetHttpResponse ("NLLIS_Insert_SuggestionsOrFeedBack", PostParameters);

          if (!string.IsNullOrEmpty (result) && result != Constants.ERROR_STRING) {
            var rootObject = JsonConvert.DeserializeObject<NewTenReponse> (result);
            if (rootObject != null) {
              ShowViewModel<NewSuggestionViewModel> (new { popup = "pop" });
              UserDialog.ShowAlert ("Suggestion posted successfully");

              // This text must match the value that SuggestionsViewModel.OnUpdateMessage compares
              // against, or the list won't reload.
              var updateMessenger = new UpdateMessenger (this, Constants.CREATE_SUGGESTION);
              Mvx.Resolve<IMvxMessenger> ().Publish (updateMessenger);

            } else {
              UserDialog.ShowAlert (Constants.FAILED_NEW_SUGGESTION);
            }
          } else {
            UserDialog.ShowAlert (Constants.FAILED_NEW_SUGGESTION);
          }
          UserDialog.HideDialog ();
        } catch (Exception) {
          UserDialog.HideDialog ();
          UserDialog.ShowAlert (Constants.FAILED_NEW_SUGGESTION);
        }
      }
     
    }
    #endregion

  }
  public static class ValidationUtility
  {

    /// <summary>
    /// Null or empty text counts as valid. Any other text must parse with decimal.TryParse under
    /// the current culture: "12.5" passes and "abc" fails.
    /// </summary>
    internal static bool IsDecimal (string text)
    {
      if (string.IsNullOrEmpty (text))
        return true;
      decimal a;
      if (decimal.TryParse (text, out a)) {

        return true;
      }
      return false;
    }


  }

}
