using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using Shiny;
using RALLAREX.OBRORO.Core.BLL.Repositories;
using RALLAREX.OBRORO.Core.Services;
using RALLAREX.OBRORO.Forms.Views;
using RALLAREX.OBRORO.Forms.Views.Messages;
using Xamarin.Forms.Xaml;
using RALLAREX.OBRORO.Core.Support;
using RALLAREX.OBRORO.Core.Utility;

namespace RALLAREX.OBRORO.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            AppContext.RegisterService<UserDialogsService>();
            AppContext.RegisterService<NotificationsService>();

            InitializeComponent();

            VersionTracking.Track();

            MainPage = new MainPage();
        }

        protected override async void OnStart()
        {
            try
            {
                bool shouldForceUpdate = await MasterService.UpdateMasterData(AppVersion.GetVersion());
                if(shouldForceUpdate)
                { 
                    // Show force update page
                    MainPage = new MainPage(new UpdateApplicationResponse());
                }
            }
            catch (Exception ex)
            {
                Helpers.Error(ex);
            } 
        }
 

        protected override void OnResume()
        {
        }
    }
}
