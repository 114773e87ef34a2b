/*
 * Gives the home screen one command per tile; each command acts only when HttpBase.IsConnected()
 * is true and otherwise does nothing. The analytics commands first store a title in
 * Constants.ANALYTICS_TITLE and then open a shared view model, passing isProposal to choose
 * tension or proposal data. Because the title constants hold the same text as the side menu items,
 * both entry points write identical titles into that static field. Every command property builds a
 * new MvxCommand on each read.
 */
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;

namespace Briletia
{
	public class HomeViewModel : BaseViewModel
	{
		IUserPreferences userPreferences;
		public HomeViewModel()
		{
			// The screen title comes from Constants.HOME, the same text wherever this view model
			// is opened from.
			ViewTitle = Constants.HOME;
			userPreferences = Mvx.Resolve<IUserPreferences>();
		}

		public IMvxCommand MyPropCommand {
			get {
				return new MvxCommand(MyPropClick);
			}
		}
		void MyPropClick()
		{
			if (HttpBase.IsConnected())
			{
				ShowViewModel<MyProposalViewModel>();
			}
		}

		public IMvxCommand MyTensionCommand {
			get {
				return new MvxCommand(MyTensionClick);
			}
		}
		void MyTensionClick()
		{
			if (HttpBase.IsConnected())
			{
				ShowViewModel<MyTensionsViewModel>();
			}
		}

		public IMvxCommand TenInboxCommand {
			get {
				return new MvxCommand(TenInboxClick);
			}
		}
		void TenInboxClick()
		{
			if (HttpBase.IsConnected())
			{
				ShowViewModel<TensionInboxViewModel>();
			}
		}

		public IMvxCommand NewTenCommand {
			get {
				return new MvxCommand(NewTenClick);
			}
		}
		void NewTenClick()
		{
			if (HttpBase.IsConnected())
			{
				ShowViewModel<NewTensionViewModel>();
			}
		}

		public IMvxCommand ProposalInboxCommand {
			get {
				return new MvxCommand(ProposalInboxClick);
			}
		}
		void ProposalInboxClick()
		{
			if (HttpBase.IsConnected())
			{
				ShowViewModel<ProposalInboxViewModel>();
			}
		}


		public IMvxCommand SuggestionsCommand
		{
			get
			{
				return new MvxCommand(SuggestionsClick);
			}
		}

		void SuggestionsClick()
		{
			if (HttpBase.IsConnected())
			{
				ShowViewModel<SuggestionsViewModel>();
			}
		}


		public IMvxCommand TensionStatisticsCommand
		{
			get
			{
				return new MvxCommand(TensionStatisticsClick);
			}
		}

		void TensionStatisticsClick()
		{
			if (HttpBase.IsConnected())
			{
				// Unlike the secretary-circle and owner-wise commands, this one passes no
				// isProposal value, so the target receives no argument for it.
				Constants.ANALYTICS_TITLE = Constants.TENSION_STATISTICS;
				ShowViewModel<TensionStatisticsViewModel>();
			}
		}

		public IMvxCommand ProposalStatisticsCommand
		{
			get
			{
				return new MvxCommand(ProposalStatisticsClick);
			}
		}

		void ProposalStatisticsClick()
		{
			if (HttpBase.IsConnected())
			{
				Constants.ANALYTICS_TITLE = Constants.PROPOSAL_STATISTICS;
				// Opens the same view model as the tension analytics tile; only the title and
				// isProposal = true differ.
				ShowViewModel<TensionStatisticsViewModel>(new { isProposal = true });
			}
		}
		public IMvxCommand TensionSecretaryCircleCommand
		{
			get
			{
				return new MvxCommand(TensionSecretaryCircleClick);
			}
		}

		void TensionSecretaryCircleClick()
		{
			if (HttpBase.IsConnected())
			{
				Constants.ANALYTICS_TITLE = Constants.TENSION_SEC_CIR;
				// isProposal = false is passed explicitly here, whereas the side menu's matching
				// item passes no argument.
				ShowViewModel<TensionSecretaryCircleViewModel>(new { isProposal = false });
			}
		}

		public IMvxCommand ProposalSecretaryCircleCommand
		{
			get
			{
				return new MvxCommand(ProposalSecretaryCircleClick);
			}
		}

		void ProposalSecretaryCircleClick()
		{
			if (HttpBase.IsConnected())
			{
				Constants.ANALYTICS_TITLE = Constants.PROPOSAL_SEC_CIR;
				ShowViewModel<TensionSecretaryCircleViewModel>(new { isProposal = true });
			}
		}
		public IMvxCommand TensionOwnerwiseCommand
		{
			get
			{
				return new MvxCommand(TensionOwnerwiseClick);
			}
		}

		void TensionOwnerwiseClick()
		{
			if (HttpBase.IsConnected())
			{
				Constants.ANALYTICS_TITLE = Constants.TENSION_OWNER_WISE;
				ShowViewModel<TensionOwnerwiseViewModel>(new { isProposal = false });
			}
		}


		public IMvxCommand ProposalOwnerwiseCommand
		{
			get
			{
				return new MvxCommand(ProposalOwnerwiseClick);
			}
		}

		void ProposalOwnerwiseClick()
		{
			if (HttpBase.IsConnected())
			{
				Constants.ANALYTICS_TITLE = Constants.PROPOSAL_OWNER_WISE;
				// Opens the owner-wise view in proposal mode. The title constant's text, "Proposal
				// Resp Person", matches the side menu item of that name.
				ShowViewModel<TensionOwnerwiseViewModel>(new { isProposal = true });
			}
		}
	}
}
