/*
 * Changes the logged-in user's email or password. Each change shows the hourglass, then runs on a
 * background task that calls the server. On success it updates ModelData and the account kept in
 * SecureStorageAccountStore, so a later login uses the new credentials. Toasts report each
 * outcome.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ZaldaNex.com.component;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using ZaldaNex.com.dto;
using ZaldaNex.gq.localize;
using Microsoft.AppCenter.Crashes;
using Xamarin.Auth;
using ZaldaNex.com.httpService.data;


namespace ZaldaNex.com.controller
{
    public class ProfileController
    {
        //Auto Singleton
        public static ProfileController Instance { get; private set; }

        static ProfileController()
        {
            Instance = new ProfileController();
        }

        /// <summary>
        /// Returns at once; the check and the update run on the background task.
        /// </summary>
        public void ChangeEmail(string nombreusuario)
        {
            NavigationPageComponent.Instance.ShowHourglass();

            Task.Factory.StartNew(async () =>
            {
                try
                {
                    var result = await ManagerController.Http.ValidateUniqueMail(nombreusuario);
                    // A null reply from the uniqueness check counts as unique. A false reply shows
                    // the email-used toast without changing anything.
                    if (result.data != null ? (bool)result.data : true)
                    {
                        // The empty check runs only after the server call. An address equal to the
                        // current user name does nothing but hide the hourglass.
                        if (string.IsNullOrEmpty(nombreusuario))
                        {
                            NavigationPageComponent.Instance.ShowToast(L10n.Traslate("profile.profileview.emailnotempty"));
                        }
                        else if (nombreusuario != ModelData.UserName)
                        {
                            // The edits go into a new DTO built from the selected user; ModelData
                            // is replaced only with the user the server returns on success.
                            GQ_UsuarioDto item = new GQ_UsuarioDto(ModelData.UsuarioSeleccionado);

                            item.EMail = nombreusuario;
                            item.NombreUsuario = nombreusuario;

                            var resultChangeEmail = await ManagerController.Http.ChangeEmail(item);
                            if (!resultChangeEmail.isError)
                            {
                                ModelData.UsuarioSeleccionado = (GQ_UsuarioDto)resultChangeEmail.data;
                                //Actualizar  AccounStore
                                Account accountActual = (await SecureStorageAccountStore.FindAccountsForServiceAsync("com.gq.zaldanex")).FirstOrDefault();

                                //Repetir UserName
                                ModelData.UserName = accountActual.Username = ModelData.UsuarioSeleccionado.EMail;

                                await SecureStorageAccountStore.SaveAsync(accountActual, "com.gq.zaldanex");

                                //refresh profile
                                NavigationPageComponent.Current.RefreshData();

                                NavigationPageComponent.Instance.ShowToast(L10n.Traslate("profile.profileview.emailchanged"));
                            }
                            else
                            {
                                NavigationPageComponent.Instance.ShowToast(L10n.Traslate("profile.profileview.emailnotchanged"));
                            }
                        }
                    }
                    else
                    {
                        NavigationPageComponent.Instance.ShowToast(L10n.Traslate("login.signupview.emailused"));
                    }
                    NavigationPageComponent.Instance.HideHourglass();

                }
                catch (Exception ex)
                {
                    // An exception, for example when no stored account is found, is tracked and
                    // the hourglass hidden; the refresh below runs on both paths.
                    Crashes.TrackError(ex);
                    NavigationPageComponent.Instance.HideHourglass();
                };

                NavigationPageComponent.Current.RefreshData();
            });
        }

        /// <summary>
        /// The try/catch here only covers starting the task. Exceptions thrown inside the async
        /// lambda are tracked by its continuation, which hides the hourglass.
        /// </summary>
        public void ChangePassword(string password)
        {
            NavigationPageComponent.Instance.ShowHourglass();
            try
            {
                Task.Factory.StartNew(async () =>
                {
                    // An empty password is rejected before any server call.
                    if (string.IsNullOrEmpty(password))
                    {
                        NavigationPageComponent.Instance.ShowToast(L10n.Traslate("profile.profileview.passwordnotchanged"));
                    }
                    else
                    {
                        GQ_UsuarioDto item = new GQ_UsuarioDto(ModelData.UsuarioSeleccionado);

                        item.Password = password;
                        item.PasswordChequed = password;

                        var result = await ManagerController.Http.ChangePassword(item);
                        if (!result.isError)
                        {
                            //Actualizar  AccounStore
                            Account accountActual = (await SecureStorageAccountStore.FindAccountsForServiceAsync("com.gq.zaldanex")).FirstOrDefault();

                            //Repetir Password
                            ModelData.Password = accountActual.Properties["Password"] = password;
                            // The account's Password property and ModelData.Password both get the
                            // new value, and SplashController later logs in with
                            // ModelData.Password.
                            await SecureStorageAccountStore.SaveAsync(accountActual, "com.gq.zaldanex");

                            NavigationPageComponent.Instance.ShowToast(L10n.Traslate("profile.profileview.passwordchanged"));
                        }
                        else
                        {
                            NavigationPageComponent.Instance.ShowToast(L10n.Traslate("profile.profileview.passwordnotchanged"));
                        }
                    }

                    NavigationPageComponent.Instance.HideHourglass();

                }).Unwrap().ContinueWith(t =>
                {
                    Crashes.TrackError(t.Exception);
                    NavigationPageComponent.Instance.HideHourglass();
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                NavigationPageComponent.Instance.HideHourglass();
            }
        }
    }
}
