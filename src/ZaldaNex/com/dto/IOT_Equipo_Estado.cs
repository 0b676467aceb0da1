using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using ZaldaNex.gq.localize;

namespace ZaldaNex.com.dto
{
    public class IOT_Equipo_EstadoDto
    {
		public string Id { get; set; }
		public virtual ushort IdentificacionCliente { get; set; }  // es el identificador del cliente.
		public virtual byte IdentificacionProducto { get; set; } // 1: TelviLio Classic OLD, 2: TelviLio Wifi, 3: TelviLio Bluetooth
		public virtual uint NumeroSerie { get; set; }
		public virtual string EmpresaId { get; set; }
		public virtual string EquipoId { get; set; }
		/// <summary>
		/// Non-nullable, so an unset value reads as DateTime.MinValue.
		/// </summary>
		public virtual DateTime Fecha { get; set; }  // fecha que se genera si o si. Tiene que responder a una tabla, la fecha sistema al cual pertenece. es la que vale
		public virtual ushort Command { get; set; } // que comando que le llego, por si quiero hacer trancisiones.
		/// <summary>
		/// IOT_EquipoDto shows the connected icon only for 1.
		/// </summary>
		public virtual byte ConeccionEstado { get; set; } // 0=disconected, 1=connected, 2=renew_connection, 3=new_connection
		public virtual TelviLioPuffData Datos { get; set; }
		public virtual string VersionFirmware { get; set; }
    }

	public class TelviLioPuffData
	{
		public TelviLioPuffData()
		{
		}

		// este campo es pertinente siempre a la fragancia actual. Normalmente siempre lo voy a tomar de la fragancia actual, aqui sirve par cuando se
		// le dice al AROMA que se prepare para una transicion gradual o algo asi. Y al final de esa transicion en la 1ra medida tengo que tomar eso como lo que tengo que persistir
		// siempre cuando de como resultado que la FraganciaId sea != 0
		public ushort? FraganciaId { get; set; }
		// calculado desde el servidor
		public virtual long? UsuarioFraganciaId { get; set; }

		public virtual ushort? Hora { get; set; }
		public virtual Byte? Dia { get; set; } 
		/// <summary>
		/// Read by IOT_EquipoDto.BatteryPercent, which maps it to a percentage in steps of 5.
		/// </summary>
		public virtual ushort? Tension { get; set; }

		public virtual byte? EstadoDispenser { get; set; } // me dice que cantidad de liquido tiene. 0=sin liquido, 1=con liquido, 2=dispenser ausente
		public virtual byte? EstadoSensorAire { get; set; } // ------------------------EstadoPIR---------------------- Me deta cuando recibo un PIR de movimiento, este campo es estado de sensor PIR. 0* = ningun movimiento recibido, 1* = ha recibido el movimiento, 2* = activado en el proceso de disparo. EstadoPIR
		public virtual byte? EstadoSensorSwitch { get; set; } // 0*=cerrado, 1*=abierto(por movimiento de la tapa), 2*=pulsado, 3* = error
		public virtual ushort? ContadorDisparos { get; set; } // la cantidad de disparos por cada fragancia
		public virtual ushort? ContadorDisparosNoRealizados { get; set; }
		public virtual byte? LecturaSwitch1 { get; set; }//***********************************InicioCiclo
		/// <summary>
		/// IOT_EquipoDto treats only 1 as external power; null counts as 0.
		/// </summary>
		public virtual byte? Alimentacion { get; set; } // nota: Esto me deberia proveer suficiente informacion para saber que puedo disparar,
		public virtual ushort? CalibrarSensorFlujo { get; set; } // nota: va a cada dispenser para pedir la medida, solo en momentos de calibracion.
		public virtual byte? CalibrasionSensorNTC { get; set; } // nota: va a cada dispenser para pedir la de ler la temperatura solo en el momento de calibracion
		public virtual byte? PresenciadeAerosol { get; set; } // nota: este campo no se ha formado aun, pero va a cada dispenser y pregunta si la lampara detecta aerosol esto nos puede servir para calibar una cosa por stio y detectar el tiempo del proximo disparo
		public virtual ushort[] HorasConexion { get; set; } // son hasta 4 campos que me indican las horas en que comenzo una sesion de conexion.
		public virtual ushort? TiempoSalida { get; set; } // nota: establece la cantidad de segundos que tendre para salir de la iluminacion del auto. Este campo no se ha implementado.
		/// <summary>
		/// Starts at 2800 on a new instance; an assigned null replaces it.
		/// </summary>
		public virtual ushort?  MaximoDisparos { get; set; } = 2800;
		public virtual ushort[][] Schedule { get; set; }
		public virtual Dictionary<string, List<IntervaloDto>> ScheduleIntervalo { get; set; }

		/// <summary>
		/// Settable only inside this assembly; other code can read but not assign it.
		/// </summary>
		public uint ContraseniaBluetooth { get;internal set; }

		public TimeSpan GetHora(double OffSetTime = 0)
		{

			// Each unit of Hora is two seconds: 1800 gives 3600 s, one hour, before the offset is
			// added. A null Hora throws InvalidOperationException. 65535 gives 131070 s, over 36
			// hours.
			return TimeSpan.FromSeconds(Hora.Value * 2 + OffSetTime);

		}

    }
}
