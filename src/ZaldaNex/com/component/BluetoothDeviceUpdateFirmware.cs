/*
 * Builds a firmware-update panel for the Bluetooth device selected at creation, driven by the
 * state held in BluetoothFirmwareController. The constructor copies the device Uuid, stops the
 * control-panel service, lays out a warning icon, two labels, a PuffStatus progress view and two
 * buttons, then calls RefreshData once. The update button awaits the controller's UpdateFirmware
 * and refreshes, and starts a new Bluetooth search when the result is not UpdateComplete.
 * RefreshData reads the controller state and shows or hides each part to match, and the finish
 * button restarts the service and removes all dialogs.
 */
using ZaldaNex.com.controller;
using ZaldaNex.com.dto;
using ZaldaNex.com.layout;
using ZaldaNex.com.style;
using ZaldaNex.gq.localize;
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Forms;
using static ZaldaNex.com.controller.BluetoothFirmwareController;

namespace ZaldaNex.com.component
{
	public class BluetoothDeviceUpdateFirmware : StackLayout, IBluetoothFirmwareRefresh
	{
		/// <summary>
		/// Formulario
		/// </summary>
#pragma warning disable CA2213 // Disposable fields should be disposed
		private readonly Label LblMessage;
		private readonly Label LblStatus;
#pragma warning restore CA2213 // Disposable fields should be disposed
		/// <summary>
		/// Propiedades
		/// </summary>
		public static readonly BindableProperty FirmwareProperty = BindableProperty.Create(nameof(Firmware), typeof(IOT_FirmwareDto), typeof(BluetoothDeviceUpdateFirmware), default(IOT_FirmwareDto), BindingMode.TwoWay);
		public IOT_FirmwareDto Firmware
		{
			get { return ((IOT_FirmwareDto)GetValue(FirmwareProperty)); }
			// Only direct assignment reaches this setter and its RefreshData call; Xamarin
			// bindings write through SetValue and skip it.
			set { SetValue(FirmwareProperty, value); RefreshData(); }
		}

		public static readonly BindableProperty StateProperty = BindableProperty.Create(nameof(State), typeof(BluetoothFirmwareController.StateBluetoothUpdateFirmware), typeof(BluetoothDeviceUpdateFirmware), BluetoothFirmwareController.StateBluetoothUpdateFirmware.WaitingForUpdate, BindingMode.TwoWay);
		public BluetoothFirmwareController.StateBluetoothUpdateFirmware State;
		private readonly PuffStatus status;
		private readonly ButtonRound btnActualizar;
		private readonly ButtonRound btnFinActualizar;
		private Guid Uuid;
		public BluetoothDeviceUpdateFirmware() : base()
		{

			// Requires BluetoothController to already hold a selected device; this Guid is copied
			// once and reused by every update click.
			Uuid = BluetoothController.Instance.DeviceSelected.Device.Uuid;

#pragma warning disable CA1416
			// The service stays stopped while the panel is open and is started again only in the
			// finish button's handler.
			BluetoothControlPanelController.Instance.StopService();
#pragma warning restore CA1416


			Orientation = StackOrientation.Vertical;
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;
			BackgroundColor = StyleApp.DialogBackgroundColor;
			Margin = new Thickness(0);
			Opacity = 0.9;


			var IconWArning = new Image
			{
				Margin = new Thickness(0, 30, 0, 10),
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = App.Screen.ScreenWidthCol_6,
				MinimumWidthRequest = App.Screen.ScreenWidthCol_6,
				MinimumHeightRequest = App.Screen.ScreenWidthCol_6,
				HeightRequest = App.Screen.ScreenWidthCol_6,
				Aspect = Aspect.AspectFit,
				Source = MediaApp.Images.Icon_Warning.Get()
			};

			var hRule = new HRule { HorizontalOptions = LayoutOptions.Center, WidthRequest = App.Screen.ScreenWidthCol_8, Margin = new Thickness(0, 10) };
			LblMessage = new Label { IsVisible = false, Text = "", Style = StyleApp.NormalTextStyle, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
			LblStatus = new Label { IsVisible = false, Text = "", Style = StyleApp.NormalLabelStyleDark, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
			status = new PuffStatus
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = App.Screen.ScreenWidthCol_4,
				HeightRequest = App.Screen.ScreenWidthCol_4,
				IsVisible = false
			};

			btnActualizar = new ButtonRound
			{
				Style = StyleApp.ButtonRoundStyle,
				WidthRequest = App.Screen.ScreenWidthCol_6,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 10),
				Text = L10n.Traslate("show_dialog_boton_31_update_firmware_update"),
				IsVisible = true
			};

			btnActualizar.OnClick += async (a, b) =>
			{
				// The same handler serves retries: after Error the button is shown again with the
				// confirm text, and another click calls UpdateFirmware again.
				if (await BluetoothFirmwareController.Instance.UpdateFirmware(Uuid) == StateBluetoothUpdateFirmware.UpdateComplete)
				{
					RefreshData();
				}
				else
				{
					RefreshData();
					// Any result other than UpdateComplete leads to a fresh Bluetooth search right
					// after the panel is refreshed.
					BluetoothFirmwareController.Instance.BuscarBluetooth();
				}
			};


#pragma warning disable CA1416
			btnFinActualizar = new ButtonRound
			{
				Style = StyleApp.ButtonRoundStyle,
				WidthRequest = App.Screen.ScreenWidthCol_6,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 10),
				Text = L10n.Traslate("show_dialog_boton_31_update_firmware_ok"),
				IsVisible = false
			};

			btnFinActualizar.OnClick += (a, b) =>
			{

				BluetoothControlPanelController.Instance.StartService();
				NavigationPageComponent.Instance.RemoveAllDialog();
			};
#pragma warning restore CA1416


			Children.Add(new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = -5,
				Children = {
					new ScrollView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, Content=

						new StackLayout {
							Orientation = StackOrientation.Vertical,
							Padding = new Thickness(10),
							Margin= new Thickness(0),
							Spacing=2,
							HorizontalOptions= LayoutOptions.FillAndExpand,
							VerticalOptions=LayoutOptions.FillAndExpand,
							Children={
							IconWArning,
							hRule,
							LblStatus,
							LblMessage,
							status,
							btnActualizar,
							btnFinActualizar
							}
						}

					}
				}
			});

			RefreshData();
		}

		/// <summary>
		/// Counts the dots appended to the status text while the state is Update; the cycle is
		/// traced in RefreshData.
		/// </summary>
		private int IndexUpdating;
		/// <summary>
		/// Refrescar datos
		/// </summary>
		public void RefreshData()
		{
			// This local copy shadows the State field and is read before the main-thread hop, so
			// the UI shows the state at call time.
			var State = BluetoothFirmwareController.Instance.State;
			Device.BeginInvokeOnMainThread(() =>
			{
				// The localization key comes from the lower-cased enum name, for example
				// StartUpdate gives firmware_state_startupdate.
				LblStatus.Text = L10n.Traslate("firmware_state_" + State.ToString().ToLower());
				LblMessage.IsVisible = true;
				switch (State)
				{
					case StateBluetoothUpdateFirmware.SearchDevice:
					case StateBluetoothUpdateFirmware.StartUpdate:
					case StateBluetoothUpdateFirmware.Update:
					case StateBluetoothUpdateFirmware.ConnectDevice:
					case StateBluetoothUpdateFirmware.ModeBootloaderDevice:
						LblMessage.Text = L10n.Traslate("dialog_message_31b_update_firmware");
						if (State == StateBluetoothUpdateFirmware.Update)
						{
							status.IsImageVisible = true;
							// Starting from 0, successive calls append 0, 1, 2, 3, then 1, 2, 3
							// dots, because the counter is reset to 0 after reaching 3 and
							// incremented at once.
							for (int i = 0; i < IndexUpdating; i++)
							{
								LblStatus.Text = LblStatus.Text + ".";
							}
							if (IndexUpdating > 2)
							{
								IndexUpdating = 0;
							}
							IndexUpdating++;
						}
						else
						{
							// The other busy states flip the image on each refresh, so repeated
							// calls make it blink.
							status.IsImageVisible = !status.IsImageVisible;
						}
						LblStatus.IsVisible = true;
						// Progress fraction from the controller's counters, for example linea 50
						// of total 200 gives 0.25.
						var porc = (float)(Convert.ToDouble(BluetoothFirmwareController.Instance.linea) / Convert.ToDouble(BluetoothFirmwareController.Instance.total));
						if (!status.IsVisible)
						{
							status.IsVisible = true;
						}

						status.SetPorcentaje(porc);
						btnActualizar.IsVisible = false;
						break;
					case StateBluetoothUpdateFirmware.CheckFirmware:
						// This state only asks the controller to check the firmware; no control on
						// the panel is changed.
						BluetoothFirmwareController.Instance.CheckFirmware();
						break;
					case StateBluetoothUpdateFirmware.WaitingForUpdate:
					case StateBluetoothUpdateFirmware.Stop:
						LblMessage.Text = L10n.Traslate("dialog_message_31_update_firmware");
						LblStatus.IsVisible = false;
						// Resets the text in case the Error branch had switched it to the confirm
						// label.
						btnActualizar.Text = L10n.Traslate("show_dialog_boton_31_update_firmware_update");
						btnActualizar.IsVisible = true;
						break;
					case StateBluetoothUpdateFirmware.UpdateComplete:
						LblMessage.Text = L10n.Traslate("dialog_message_31d_update_firmware");
						LblStatus.IsVisible = false;
						status.IsVisible = false;
						btnActualizar.IsVisible = false;
						// Only this state shows the finish button, whose handler is the one place
						// here that restarts the service.
						btnFinActualizar.IsVisible = true;
						break;
					case StateBluetoothUpdateFirmware.Error:
						LblMessage.Text = L10n.Traslate("dialog_message_31c_update_firmware");
						LblStatus.IsVisible = false;
						status.IsVisible = false;
						btnActualizar.Text = L10n.Traslate("show_dialog_boton_31_update_firmware_confirm");
						btnActualizar.IsVisible = true;
						btnFinActualizar.IsVisible = false;
						break;
				}

			});

		}
	}
}
