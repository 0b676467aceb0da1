using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZaldaNex.com.component
{
	/// <summary>
	/// Convertir uuid
	/// </summary>
	public class ConvertUUID : IValueConverter
	{
		/// <summary>
		/// Convert value to string
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Throws if value is null; any bound object is shown through its own ToString.
			return value.ToString();
		}

		/// <summary>
		/// Revert convert value 
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The edited value must hold a valid Guid string or this throws.
			return new Guid(value.ToString());
		}
	}

	/// <summary>
	/// Convertidor nombre número
	/// </summary>
	public class ConvertNombreNumero : IValueConverter
	{
		/// <summary>
		/// Convert value to string
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Throws if value is null.
			return value.ToString();
		}

		/// <summary>
		/// Revert convert value 
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Same as ConvertUUID: the result comes from the edited value.
			return new Guid(value.ToString());
		}
	}
}
