/*
 * Runs the login, password-recovery, sign-up and logout flows against ManagerController.Http,
 * through one shared instance created by the static constructor. The public flows show the
 * hourglass, do their requests on a background task and return at once. Results reach the user
 * only through navigation, toasts, or ModelData.MensajeError followed by RefreshData on the
 * current page. A successful login goes through Inicializar, which stores the user, saves the
 * credentials, loads devices and picks the next page from how many there are. SaveCredentials
 * works on the first account stored under one service id in SecureStorageAccountStore, and blank
 * credentials clear it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZaldaNex.com.component;
using ZaldaNex.com.constantes;
using ZaldaNex.com.dto;
using ZaldaNex.com.httpService.data;
using ZaldaNex.com.layout.device;
using ZaldaNex.com.layout.device.bluetooth;
using ZaldaNex.com.layout.device.wifi;
using ZaldaNex.com.layout.login;
using ZaldaNex.com.layout.pair;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using ZaldaNex.com.style;
using ZaldaNex.gq.localize;
using Xamarin.Auth;

namespace ZaldaNex.com.controller
{
    public class LoginController
    {
        public static LoginController Instance { get; private set; }

        static LoginController()
        {
            Instance = new LoginController();
        }

        public void RecoverPassword(string userName)
        {
            NavigationPageComponent.Instance.ShowHourglass();
            // The request runs on a background task, and the hourglass shown above is hidden at
            // the end of this lambda on both the success and the error paths.
            Task.Factory.StartNew(async () => {
                ReturnData data = await ManagerController.Http.RecoverPassword(userName);

                if (!data.isError)
                {
                    // data.data is a boolean here. True means the mail was sent, so a toast shows
                    // for 5 and the recovery page is left; false keeps the user on the page with
                    // an error.
                    if ((bool)data.data)
                    {
                        NavigationPageComponent.Instance.ShowToast(L10n.Traslate("dialog_message_3_emailsended"), 5);
                        NavigationPageComponent.Instance.GoBack();
                    }
                    else
                    {
                        ModelData.MensajeError = L10n.Traslate("error_recoverpassword");
                        NavigationPageComponent.Current.RefreshData();
                    }
                }
                else
                {
                    ModelData.MensajeError = L10n.Traslate("error_server");
                    NavigationPageComponent.Current.RefreshData();
                }

                NavigationPageComponent.Instance.HideHourglass();
            });

        }

        /// <summary>
        /// sinMensajes marks a silent login: each failure sends the user to SignUpView instead of
        /// setting an error on the current page.
        /// </summary>
        public void Login(string userName, string password, bool sinMensajes = false)
        {
            NavigationPageComponent.Instance.ShowHourglass();
            Task.Factory.StartNew(async () => {
                // Connectivity is checked first. Without it no login request is made, and the
                // connection error is either shown on the page or, when silent, toasted before
                // SignUpView opens.
                bool isConnect = (bool)(await ManagerController.Http.GetIsConnect()).data;

                if (isConnect)
                {
                    if (String.IsNullOrEmpty(userName) || String.IsNullOrEmpty(password))
                    {
                        if (sinMensajes)
                        {
                            NavigationPageComponent.Instance.GotoNextPage(new SignUpView(), false, true);
                        }
                        else
                        {
                            ModelData.MensajeError = L10n.Traslate("error_login");
                            NavigationPageComponent.Current.RefreshData();
                        }
                    }
                    else
                    {
                        // The login is attempted up to three times in a row with no delay. The
                        // first success goes to Inicializar, and any remaining attempts are
                        // skipped.
                        ReturnData data = await ManagerController.Http.Login(userName, password);
                        if (!data.isError)
                        {
                            Inicializar(data, sinMensajes);
                        }
                        else
                        {
                            data = await ManagerController.Http.Login(userName, password);
                            if (!data.isError)
                            {
                                Inicializar(data, sinMensajes);
                            }
                            else
                            {
                                data = await ManagerController.Http.Login(userName, password);
                                if (!data.isError)
                                {
                                    Inicializar(data, sinMensajes);
                                }
                                else
                                {
                                    if (sinMensajes)
                                    {
                                        NavigationPageComponent.Instance.GotoNextPage(new SignUpView(), false, true);
                                    }
                                    else
                                    {
                                        // After the third failure the stored credentials are
                                        // cleared: SaveCredentials with blanks deletes a stored
                                        // account whose username is not empty, and saves nothing.
                                        SaveCredentials("", "");

                                        ModelData.MensajeError = L10n.Traslate("error_login");
                                        NavigationPageComponent.Current.RefreshData();
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (sinMensajes)
                    {
                        NavigationPageComponent.Instance.ShowToast(L10n.Traslate("error_connection"), 5);
                        NavigationPageComponent.Instance.GotoNextPage(new SignUpView(), false, true);
                    }
                    else
                    {
                        ModelData.MensajeError = L10n.Traslate("error_connection");
                        NavigationPageComponent.Current.RefreshData();
                    }
                }

                // Inicializar is async void and not awaited, so the hourglass is hidden once
                // Inicializar reaches its first await, while its device lookup and navigation
                // carry on.
                NavigationPageComponent.Instance.HideHourglass();
            });
        }

        /// <summary>
        /// On success this sets only the selected user. Failures change nothing and show no
        /// message, and no credentials are saved and no page is opened.
        /// </summary>
        public void OnlyLogin(string userName, string password)
        {
            NavigationPageComponent.Instance.ShowHourglass();
            Task.Factory.StartNew(async () => {
                ReturnData data = await ManagerController.Http.Login(userName, password);
                if (!data.isError)
                {
                    ModelData.UsuarioSeleccionado = (GQ_UsuarioDto)data.data;
                }

                NavigationPageComponent.Instance.HideHourglass();
            });
        }

        /// <summary>
        /// Called only after a successful login, so data.data must hold the GQ_UsuarioDto. A failed
        /// device request is handled here, using sinMensajes the same way Login does.
        /// </summary>
        private async void Inicializar(ReturnData data, bool sinMensajes)
        {
            ModelData.UsuarioSeleccionado = (GQ_UsuarioDto)data.data;

            await ModelData.ObtenerRolWatcherOnly();

            // The credentials saved are the ones held in ModelData.UserName and
            // ModelData.Password, not the values passed to Login.
            SaveCredentials(ModelData.UserName, ModelData.Password);

            data = await ManagerController.Http.GetDevices(1);

            if (!data.isError)
            {
                PagingDeviceDto devices = (PagingDeviceDto)data.data;
                // A null page is taken as an empty one, whose null record count opens no page.
                ModelData.pgnEquipos = devices = devices == null ? new PagingDeviceDto() : devices;
                ModelData.lstEquipos = devices.Data == null ? new List<IOT_EquipoDto>() : devices.Data;

                // A single device is selected directly and its control panel opened by product
                // type; a product matching neither constant opens no page. Several devices open
                // the selection list, and none opens Step1View.
                if (devices.RecordCount == 1)
                {
                    ModelData.EquipoSeleccionado = devices.Data[0];
                    if (ModelData.EquipoSeleccionado.IdentificacionProducto == Constantes.PRODUCTO_WIFI)
                    {
                        NavigationPageComponent.Instance.GotoNextPage(new layout.device.wifi.DeviceControlPanelView(), false, true);
                    }
                    else if (ModelData.EquipoSeleccionado.IdentificacionProducto == Constantes.PRODUCTO_BLUETOOTH)
                    {
                        NavigationPageComponent.Instance.GotoNextPage(new layout.device.bluetooth.DeviceControlPanelView(), false, true);
                    }
                }
                else if (devices.RecordCount > 1)
                {
                    NavigationPageComponent.Instance.GotoNextPage(new DeviceSelectionView(-1), false, true);
                }
                else if (devices.RecordCount == 0)
                {
                    NavigationPageComponent.Instance.GotoNextPage(new Step1View(), false, true);
                }
            }
            else
            {
                if (sinMensajes)
                {
                    NavigationPageComponent.Instance.GotoNextPage(new SignUpView(), false, true);
                }
                else
                {
                    ModelData.MensajeError = L10n.Traslate("error_login");
                    NavigationPageComponent.Current.RefreshData();
                }
            }
        }

        public void SignUp(GQ_UsuarioDto user)
        {
            NavigationPageComponent.Instance.ShowHourglass();
            Task.Factory.StartNew(async () => {
                ReturnData data = await ManagerController.Http.ValidateUniqueMail(user.EMail);
                // A null result from the uniqueness check is treated like an available address, so
                // sign-up goes ahead; only an explicit false shows the address-in-use message.
                if ((data.data != null && (bool)data.data) || data.data == null)
                {
                    ReturnData returnData = await ManagerController.Http.CreateUser(user);
                    if (returnData != null && !returnData.isError)
                    {
                        // On success the new credentials go to ModelData and Login runs with
                        // messages on; the early return leaves hiding the hourglass to Login.
                        ModelData.UserName = user.EMail;
                        ModelData.Password = user.Password;
                        Login(ModelData.UserName, ModelData.Password);
                        return;
                    }
                    else
                    {
                        ModelData.MensajeError = L10n.Traslate("error_server");
                        NavigationPageComponent.Current.RefreshData();
                    }
                }
                else
                {
                    ModelData.MensajeError = L10n.Traslate("login.signupview.emailused");
                    NavigationPageComponent.Current.RefreshData();
                }

                NavigationPageComponent.Instance.HideHourglass();
            });
        }

        public async void SaveCredentials(string userName, string password)
        {
            // Only the first account stored under the service id is considered.
            var account = (await SecureStorageAccountStore.FindAccountsForServiceAsync("com.gq.zaldanex")).FirstOrDefault();

            // A stored account for a different user is deleted first, which is how calling with
            // blank names clears the store.
            if (account != null && account.Username != userName)
            {
                await SecureStorageAccountStore.DeleteAsync(account, "com.gq.zaldanex");
                account = null;
            }

            if (!string.IsNullOrWhiteSpace(userName) && !string.IsNullOrWhiteSpace(password))
            {
                if (account == null)
                {
                    account = new Account
                    {
                        Username = userName
                    };
                }

                // The write is skipped when a Password key exists and some property already holds
                // this password. For the same user and password nothing is saved again, while a
                // changed password overwrites the entry and is saved.
                if (account.Properties.Where(x => x.Key.Equals("Password")).Count() <= 0 ||
                    account.Properties.Where(x => x.Value.Equals(password)).Count() <= 0)
                {
                    if (account.Properties.ContainsKey("Password"))
                    {
                        account.Properties["Password"] = password;
                    }
                    else
                    {
                        account.Properties.Add("Password", password);
                    }

                    await SecureStorageAccountStore.SaveAsync(account, "com.gq.zaldanex");
                }
            }
        }

        /// <summary>
        /// Clears the session fields in ModelData before stopping the Bluetooth service and
        /// disconnecting. SaveCredentials is async void, so the stored account may still be being
        /// deleted while the Bluetooth and HTTP logout calls run.
        /// </summary>
        public void Desconectar()
        {
            ModelData.UsuarioSeleccionado = null;
            ModelData.EquipoSeleccionado = null;
            ModelData.pgnEquipos = null;
            ModelData.lstEquipos = null;
            SaveCredentials("", "");
            BluetoothControlPanelController.Instance.StopService();
            BluetoothController.Instance.Disconnect(true);
            ManagerController.Http.LogOut();
        }
    }
}
