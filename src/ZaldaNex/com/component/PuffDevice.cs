/*
 * Shows a device tile made of a type label, a PuffStatus view and an upper-cased name label,
 * stacked in that order. Changes to the bindable Equipo or State values, by binding or by
 * assignment, call RefreshData through their propertyChanged callbacks. RefreshData fills the
 * labels on the main thread and passes State on to the PuffStatus. Swipe and click events from the
 * PuffStatus are re-raised unchanged to this tile's subscribers.
 */
using System;
using ZaldaNex.com.controller;
using ZaldaNex.com.dto;
using ZaldaNex.com.layout;
using ZaldaNex.com.style;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace ZaldaNex.com.component
{
	public class PuffDevice : StackLayout
	{
		public static readonly BindableProperty EquipoProperty = BindableProperty.Create(nameof(Equipo), typeof(IOT_EquipoDto), typeof(PuffDevice), default(IOT_EquipoDto), BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((PuffDevice)bindable).RefreshData());
		public IOT_EquipoDto Equipo
		{
			get { return ((IOT_EquipoDto)GetValue(EquipoProperty)); }
			set
			{
				SetValue(EquipoProperty, value);

			}
		}

		public static readonly BindableProperty StateProperty = BindableProperty.Create(nameof(State), typeof(string), typeof(PuffDevice), "", BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((PuffDevice)bindable).RefreshData());
		public string State
		{
			get { return GetValue(StateProperty).ToString(); }
			set
			{
				SetValue(StateProperty, value);

			}
		}

		public event EventHandler OnSwapLeft;
		public event EventHandler OnSwapRight;
		public event EventHandler OnClick;

		private readonly Label LblTipoDevice;
		private readonly Label LblNombre;
		private readonly PuffStatus status;

		public PuffDevice() : base()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;
			Spacing = -5;
			LblTipoDevice = new Label() { IsVisible = false, Text = "", Style = StyleApp.NormalTextStyleMini, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
			LblNombre = new Label() { IsVisible = false, Text = "", Style = StyleApp.NormalBoldTextStyle, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
			status = new PuffStatus
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			status.OnSwapLeft += Status_OnSwapLeft;
			status.OnSwapRight += Status_OnSwapRight;
			status.OnClick += Status_OnClick;

			Children.Add(LblTipoDevice);
			Children.Add(status);
			Children.Add(LblNombre);
		}

		/// <summary>
		/// The sender passed on is the inner PuffStatus, not this PuffDevice, and the event is
		/// skipped when nobody has subscribed.
		/// </summary>
		private void Status_OnSwapRight(object sender, EventArgs e)
		{
			OnSwapRight?.Invoke(sender, e);
		}

		private void Status_OnSwapLeft(object sender, EventArgs e)
		{
			OnSwapLeft?.Invoke(sender, e);
		}

		private void Status_OnClick(object sender, EventArgs e)
		{
			OnClick?.Invoke(sender, e);
		}

		private void RefreshData()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				try
				{
					// A null device or a blank name hides both labels, while the status view below
					// is still updated.
					if (Equipo != null && !string.IsNullOrWhiteSpace(Equipo.Nombre))
					{
						if (Equipo.IdentificacionProducto == constantes.Constantes.PRODUCTO_BLUETOOTH)
						{
							this.LblTipoDevice.Text = gq.localize.L10n.Traslate("type_device_bt");
						}
						else if (Equipo.IdentificacionProducto == constantes.Constantes.PRODUCTO_WIFI)
						{
							this.LblTipoDevice.Text = gq.localize.L10n.Traslate("type_device_wifi");
						}
						this.LblTipoDevice.IsVisible = true;
						this.LblNombre.Text = Equipo.Nombre.ToUpper();
						this.LblNombre.IsVisible = true;
					}
					else
					{
						this.LblTipoDevice.IsVisible = false;
						this.LblNombre.IsVisible = false;
					}
					// Runs in both branches, so the status view follows State even when no device
					// is set.
					status.State = State;
				}
				catch (Exception e)
				{
					// Errors inside the main-thread callback are reported to App Center instead of
					// being thrown.
					Crashes.TrackError(e);
				}
			});
		}
	}
}
