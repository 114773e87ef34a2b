/*
 * Collects comment text for a proposal and posts it to the Nll_InsertProposalRemarks call,
 * together with the tension, proposal and status ids read from Constants at construction.
 * PostCommand runs PostClick only when HttpBase reports a connection. PostClick checks the text,
 * shows the progress dialog and posts the comment. On a reply that parses, it navigates with a pop
 * parameter, shows a success alert and publishes an UpdateMessenger tagged CREATE_COMMENT. Each
 * failure path hides the dialog and shows the same failure alert.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.Collections.Generic;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json;

namespace Briletia.Code.ViewModels
{
    public class AddCommentsViewModel : BaseViewModel
    {
        int tensionID, proposalID, proposalstatusID;

        public AddCommentsViewModel()
        {
            ViewTitle = Constants.CREATE_COMMENT;
            // The ids are copied once, when the view model is built, so later changes to these
            // Constants fields do not reach this instance.
            tensionID = Constants.Comments_TensionID;
            proposalID = Constants.Comments_ProposalID;
            proposalstatusID = Constants.Comments_ProposalStatusID;
        }

        string _CommentText;
        public string CommentText
        {
            get
            {
                return _CommentText;
            }
            set
            {
                _CommentText = value;
                RaisePropertyChanged(() => CommentText);
            }
        }

        public IMvxCommand PostCommand
        {
            get
            {
                // A new command is built on each get; when there is no connection the click does
                // nothing and shows no message.
                return new MvxCommand(async () =>
                {
                    if (HttpBase.IsConnected())
                    {
                        await PostClick();
                    }
                });
            }
        }

        async Task PostClick()
        {
            try
            {
                // Empty text returns before the dialog is shown, so no HideDialog call is needed
                // here; text made only of spaces passes this check and is posted.
                if (string.IsNullOrEmpty(CommentText))
                {
                    UserDialog.ShowAlert("Please enter Comment");
                    return;
                }
                var postParameters = new Dictionary<string, string>();
                postParameters.Add("TensionId", tensionID.ToString());
                postParameters.Add("ProposalId", proposalID.ToString());
                postParameters.Add("ProposalStatus", proposalstatusID.ToString());
                postParameters.Add("ProposalRemarks", CommentText);
                // Throws if no login response is held or its Table is empty; the catch below
                // shows the failure alert.
                postParameters.Add("CreatedBy", Constants.LoginResponseObj.Table[0].GLOBALID);

                UserDialog.ShowDialog();

                var httpResp = await HttpBase.GetHttpResponse("Nll_InsertProposalRemarks"
                   , postParameters);

                // HttpBase returns ERROR_STRING when the call fails, so that text counts as failure.
                if (!string.IsNullOrEmpty(httpResp) && httpResp != Constants.ERROR_STRING)
                {
                    var reply = JsonConvert.DeserializeObject<NewTenReponse>(httpResp);
                    // A body that deserializes to null, such as the JSON literal null, counts as
                    // failure; malformed JSON throws into the catch instead.
                    if (reply != null)
                    {
                        ShowViewModel<AddCommentsViewModel>(new { pop = "pop" });
                        UserDialog.ShowAlert("Comment posted successfully");
                        var updateMessenger = new UpdateMessenger(this, Constants.CREATE_COMMENT);
                        Mvx.Resolve<IMvxMessenger>().Publish(updateMessenger);
                    }
                    else
                    {
                        UserDialog.ShowAlert(Constants.FAILED_NEW_COMMENT);
                    }
                }
                else
                {
                    UserDialog.ShowAlert(Constants.FAILED_NEW_COMMENT);
                }

                // Reached on both reply paths; an exception skips this line, so the catch hides
                // the dialog as well.
                UserDialog.HideDialog();
            }
            catch (Exception)
            {
                UserDialog.HideDialog();
                UserDialog.ShowAlert(Constants.FAILED_NEW_COMMENT);
            }
        }
    }
}
