/*
 * Loads the comments for one proposal within a tension from an HTTP endpoint and reloads them
 * after a new comment is created. The constructor copies the ids from static Constants values,
 * builds the request parameters, decides whether the add button shows and starts the first load in
 * the background. The add command subscribes once to UpdateMessenger and then opens
 * NewSuggestionViewModel. A returning message from the create-comment page triggers a reload and
 * drops the subscription. Both loads share PostParameters.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Briletia
{
   public class CommentsViewModel : BaseViewModel
    {
      
        /// <summary>
        /// Filled once in the constructor and reused by every reload, so each request asks for the
        /// same tension and proposal.
        /// </summary>
        private Dictionary<string, string> PostParameters;
        /// <summary>
        /// Read from Constants once at construction, so later changes to Constants do not reach
        /// this instance.
        /// </summary>
        int tensionID, proposalID, proposalstatusid;
        string RoleID;

        private ObservableCollection<CommentsTable> _CommentListItemSource;
        /// <summary>
        /// Each successful load replaces the whole collection, so the setter's change notification
        /// is what refreshes the bound list.
        /// </summary>
        public ObservableCollection<CommentsTable> CommentListItemSource
        {
            get { return _CommentListItemSource; }
            set
            {
                _CommentListItemSource = value;
                RaisePropertyChanged(() => CommentListItemSource);
            }
        }

        MvxSubscriptionToken _token ;

        public CommentsViewModel()
        {
            PostParameters = new Dictionary<string, string>();
            ViewTitle = Constants.COMMENTS_ZONE;

            CommentListItemSource = new ObservableCollection<CommentsTable>();

            tensionID = Constants.Comments_TensionID;
            proposalID = Constants.Comments_ProposalID;
            proposalstatusid = Constants.Comments_ProposalStatusID;
            RoleID = Constants.RoleID;

         
            // The add button shows only for one of the five listed role IDs combined with proposal
            // status 1 or 2. In every other case it keeps its default of false.
            if (RoleID != null && RoleID!="")
            {
                if (RoleID == "100" || RoleID == "101" || RoleID == "103" || RoleID == "102" || RoleID == "104")
                {
                    if (proposalstatusid == 1 || proposalstatusid == 2)
                    {
                        AddBtnVisibility = true;
                        RaisePropertyChanged(() => AddBtnVisibility);
                    }
                }
            }

           // Dictionary.Add throws on a duplicate key, which is why the parameters are filled
           // exactly once, here.
           PostParameters.Add("TensionId", tensionID.ToString());
            PostParameters.Add("ProposalId", proposalID.ToString());
          

            // The load runs on a pool thread so the constructor returns without waiting. The
            // dialog covers the fetch.
            Task.Run(async () =>
            {
               
                UserDialog.ShowDialog(null);
                await GetAllProposalRemarksData("GetAllProposalRemarksByProposalIdAndTenId", PostParameters).ConfigureAwait(true);
                UserDialog.HideDialog();


            });


        }
       
        public IMvxCommand AddCommentCommand

        {

            get

            {

                // Each read returns a new command that wraps CreateClick.
                return new MvxCommand(CreateClick);

            }

        }
        //AddBtnVisibility
        bool _AddBtnVisibility;
        public bool AddBtnVisibility
        {
            get
            {
                return _AddBtnVisibility;
            }
            set
            {
                _AddBtnVisibility = value;
                RaisePropertyChanged(() => AddBtnVisibility);
            }
        }
        public void Init()
        {

        }

        private void CreateClick()
        {
            // When there is no connection, the tap does nothing.
            if (HttpBase.IsConnected())
            {

                try
                {

                    // The null check keeps a single subscription even if the button is tapped
                    // repeatedly. OnUpdateMessage clears the token, so the next tap subscribes
                    // again.
                    if (_token == null)
                    {
                        _token = Mvx.Resolve<IMvxMessenger>().Subscribe<UpdateMessenger>(async (message) => await OnUpdateMessage(message));
                    }
                    // These static values are set before ShowViewModel, so they already hold when
                    // the next view model starts.
                    Constants.From_Page = Constants.SMART_PROPOSAL;
                    Constants.ANALYTICS_TITLE = Constants.CREATE_COMMENT;
                    ShowViewModel<NewSuggestionViewModel>();
                }
                catch (Exception)
                {
                }
            }
        }

        async Task OnUpdateMessage(UpdateMessenger obj)
        {

            // Messages from other pages are ignored and the subscription stays active.
            if (obj.FromPage == Constants.CREATE_COMMENT)
            {
                UserDialog.ShowDialog(null);

                try
                {
                    await GetAllProposalRemarksData("GetAllProposalRemarksByProposalIdAndTenId", PostParameters).ConfigureAwait(true);

                }
                catch (Exception)
                {

                }
                // Unsubscribing sits outside the try, so it happens even if the reload threw.
                Mvx.Resolve<IMvxMessenger>().Unsubscribe<UpdateMessenger>(_token);
                 _token = null;
                UserDialog.HideDialog();

            }

        }


        /// <summary>
        /// An empty response or ERROR_STRING leaves the list as it is, with no alert. A null result
        /// or any exception shows the ERROR_STRING alert.
        /// </summary>
        async Task GetAllProposalRemarksData(string str, Dictionary<string, string> postParameters)
        {
            try
            {
             
                string data = await HttpBase.GetHttpResponse(str, postParameters).ConfigureAwait(true);

                if (!string.IsNullOrEmpty(data) && data != Constants.ERROR_STRING)
                {
                    try
                    {
                        var rootObject = JsonConvert.DeserializeObject<CommentsResponse>(data);
                        if (rootObject != null)
                        {
                            // If Table is null, the collection constructor throws, and the inner
                            // catch turns that into an alert.
                            CommentListItemSource = new ObservableCollection<CommentsTable>(rootObject.Table);
                           
                        }
                        else
                        {
                            UserDialog.ShowAlert(Constants.ERROR_STRING);
                        }
                    }
                    catch (Exception)
                    {
                        UserDialog.ShowAlert(Constants.ERROR_STRING);
                    }


                }

            }
            catch (Exception)
            {
                UserDialog.ShowAlert(Constants.ERROR_STRING);
            }
        

        }
    }
}
