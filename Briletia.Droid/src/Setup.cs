/*
 * The app's start on Android: the launcher activity runs Setup, which registers the platform's
 * settings store, dialog service, presenter and value converters, then creates App, whose start
 * shows the first screen.
 */
using Android.App;
using Android.Content;
using Briletia.Code.Interfaces;
using Briletia.Utility.Converters;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;

namespace Briletia.Droid
{
    /// <summary>
    /// MvxSplashScreenActivity runs Setup. Because this activity is not a BaseActivity,
    /// ViewPresenter's first Show starts BaseActivity and finishes this one.
    /// </summary>
    [Activity(Label = "Briletia", MainLauncher = true)]
    public class SplashScreen : MvxSplashScreenActivity
    {
    }

    public class Setup : MvxAndroidSetup
    {
        public Setup(Context applicationContext) : base(applicationContext)
        {
        }

        protected override IMvxApplication CreateApp()
        {
            return new App();
        }

        /// <summary>
        /// Runs before App is created, so any view model that resolves IUserPreferences or
        /// IDialogService finds these singletons.
        /// </summary>
        protected override void InitializeFirstChance()
        {
            Mvx.RegisterSingleton<IUserPreferences>(new AndroidUserPreferences());
            Mvx.RegisterSingleton<IDialogService>(new DialogService());
            // A static field, set once here, from which every InMemoryImageConverter takes the
            // app's files folder.
            InMemoryImageConverter.FileDir = ApplicationContext.FilesDir;
        }

        protected override IMvxViewPresenter CreateViewPresenter()
        {
            // Every view model request then goes through ViewPresenter's map from view model to
            // fragment.
            return new ViewPresenter();
        }

        /// <summary>
        /// Layouts refer to converters by these names in their bindings; AddOrOverwrite replaces
        /// any converter already registered under the same name.
        /// </summary>
        protected override void FillValueConverters(IMvxValueConverterRegistry registry)
        {
            registry.AddOrOverwrite("StatusImage", new StatusImageConverter());
            registry.AddOrOverwrite("ImageName", new ImageNameValueConverter());
            registry.AddOrOverwrite("InMemoryImage", new InMemoryImageConverter());
            registry.AddOrOverwrite("InverseValue", new InverseValueConverter());
        }
    }
}
