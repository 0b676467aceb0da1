/*
 * At startup, shows a transparent hourglass, waits 2 seconds, logs in with the credentials held in
 * ModelData, and then sets notification registration off. Initialize is async void, so its caller
 * does not wait for it.
 */
using System;
using System.Threading.Tasks;
using ZaldaNex.com.component;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using Xamarin.Forms;
using ZaldaNex.com.httpService.data;
using ZaldaNex.com.dto;
using Xamarin.Auth;

namespace ZaldaNex.com.controller
{
    public class SplashController
    {
        //Auto Singleton
        public static SplashController Instance { get; private set; }

        static SplashController()
        {
            Instance = new SplashController();
        }

        public async void Initialize()
        {
            NavigationPageComponent.Instance.ShowHourglass(Color.Transparent, true);
            await Task.Delay(2000);
            LoginController.Instance.Login(ModelData.UserName, ModelData.Password, true);

            NotificationsRegister(false);
        }

        public void NotificationsRegister(bool isRegister)
        {
            // Only sets the shared ManagerController flag; Initialize passes false.
            ManagerController.IsRegistrarNotificaciones = isRegister;
        }
    }
}
