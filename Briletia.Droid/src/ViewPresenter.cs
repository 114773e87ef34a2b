/*
 * Shows each requested view model in its fragment: the side menu in the drawer, home and sign-in
 * as root screens, every other screen over the current one. A request carrying the value "pop"
 * under any name closes the current screen instead. The fragments' names do not follow the view
 * models', so the map below pairs them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briletia;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platform;

namespace Briletia.Droid
{
    public class ViewPresenter : IMvxViewPresenter
    {
        private static readonly Dictionary<Type, Type> fragmentTypes = new Dictionary<Type, Type>
        {
            { typeof(LoginViewModel), typeof(LoginView) },
            { typeof(HomeViewModel), typeof(HomeView) },
            { typeof(SideMenuViewModel), typeof(SideMenuView) },
            { typeof(NewTensionViewModel), typeof(NewTensionView) },
            { typeof(MyTensionsViewModel), typeof(MyTensionView) },
            { typeof(TensionInboxViewModel), typeof(TensionInboxView) },
            { typeof(TensionDetailsViewModel), typeof(TensionDetailsFragment) },
            { typeof(MyProposalViewModel), typeof(MyProposalView) },
            { typeof(ProposalInboxViewModel), typeof(ProposalInboxView) },
            { typeof(CommentsViewModel), typeof(CommentsView) },
            { typeof(TensionSecretaryCircleViewModel), typeof(TensionSecretaryCircleFragment) },
            { typeof(TensionOwnerwiseViewModel), typeof(TensionOwnerwiseFragment) },
            { typeof(TensionStatisticsViewModel), typeof(TensionStatisticsView) },
            { typeof(SuggestionsViewModel), typeof(SuggestionsView) },
            { typeof(NewSuggestionViewModel), typeof(NewSuggestionView) },
            { typeof(NewProposalViewModel), typeof(NewProposalView) },
            { typeof(ProposalDetailsViewModel), typeof(ProposalDetailsView) },
        };

        public void Show(MvxViewModelRequest request)
        {
            var activity = CurrentActivity();
            if (request.ParameterValues.Values.Contains("pop"))
            {
                activity.CloseScreen();
                return;
            }

            var fragment = (MvxFragment)Activator.CreateInstance(fragmentTypes[request.ViewModelType]);
            fragment.ViewModel = Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request);
            if (request.ViewModelType == typeof(SideMenuViewModel))
            {
                activity.ShowMenu(fragment);
                return;
            }
            if (request.ViewModelType == typeof(LoginViewModel))
            {
                activity.ShowMenu(null);
            }
            activity.ShowFragment(fragment, request.ViewModelType == typeof(LoginViewModel) || request.ViewModelType == typeof(HomeViewModel));
        }

        /// <summary>
        /// The activity on top, started in place of the launcher the first time.
        /// </summary>
        private BaseActivity CurrentActivity()
        {
            var top = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (!(top is BaseActivity))
            {
                top.StartActivity(typeof(BaseActivity));
                top.Finish();
            }
            return (BaseActivity)Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
        }
    }
}
