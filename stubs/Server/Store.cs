// Stand-in for the app's backend: its data. Classes carry the JSON names of the app's DTOs
// (com/dto, com/httpService); the store lives in memory, seeded from seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Server
{
    public class Respuesta
    {
        public string guid = Guid.NewGuid().ToString();
        public object data;
        public bool isError, isSecurity;
    }

    public class Usuario
    {
        public string Id, EmpresaId, Nombre, Apellido, NombreUsuario, EMail, Password, PasswordChequed;
        public bool RequiereContraseña;
        public List<long?> Perfiles = new List<long?>();
        public string Estado = "A";
        public DateTime? Creado, Modificado;
        public long? CreadoPor, ModificadoPor;
        public bool IsAdmin;

        /// <summary>
        /// Copy sent to the app: never the password.
        /// </summary>
        public Usuario Publico()
        {
            var u = (Usuario)MemberwiseClone();
            u.Password = u.PasswordChequed = null;
            return u;
        }
    }

    public class Perfil
    {
        public long? Id;
        public string Nombre, KeyName, Estado;
    }

    public class Intervalo
    {
        public ushort StartHour, EndHour;
        public byte Frecuency;
    }

    public class PuffData
    {
        public ushort? FraganciaId;
        public long? UsuarioFraganciaId;
        public ushort? Hora;
        public byte? Dia;
        public ushort? Tension;
        public byte? EstadoDispenser, EstadoSensorAire, EstadoSensorSwitch;
        public ushort? ContadorDisparos = 0, ContadorDisparosNoRealizados = 0;
        public byte? LecturaSwitch1, Alimentacion;
        public ushort? CalibrarSensorFlujo;
        public byte? CalibrasionSensorNTC, PresenciadeAerosol;
        public ushort[] HorasConexion;
        public ushort? TiempoSalida;
        public ushort? MaximoDisparos = 2800;
        public ushort[][] Schedule;
        public Dictionary<string, List<Intervalo>> ScheduleIntervalo;
        public uint ContraseniaBluetooth;
    }

    public class EstadoEquipo
    {
        public string Id;
        public ushort IdentificacionCliente;
        public byte IdentificacionProducto;
        public uint NumeroSerie;
        public string EmpresaId, EquipoId;
        public DateTime Fecha = DateTime.UtcNow;
        public ushort Command;
        public byte ConeccionEstado;
        public PuffData Datos = new PuffData();
        public string VersionFirmware;
    }

    public class Historial
    {
        public string UsuarioId;
        public DateTime Fecha;
    }

    public class GeoPosicion
    {
        public float Lat, Lon;
    }

    public class UsuarioEquipo
    {
        public string UsuarioId, Estado, UserName;
    }

    public class Equipo
    {
        public string Id;
        public ushort IdentificacionCliente;
        public byte IdentificacionProducto;
        public uint NumeroSerie;
        public string EmpresaId, Nombre;
        public GeoPosicion GeoPosition;
        public string LocacionId, Locacion;
        public List<UsuarioEquipo> Usuarios = new List<UsuarioEquipo>();
        public EstadoEquipo EstadoActual;
        public string UbicacionId;
        public Historial Creado, Modificado;
        public string Estado = "A";
        public byte Frecuency = 5;
    }

    public class UsuarioFragancia
    {
        public long? Id;
        public long UsuarioId, FraganciaId;
        public DateTime? Fecha, FechaHasta;
        public long Disparos, NoDisparos;
        public bool RemindMeLaterTimeReorder;
        public string Estado = "A";
    }

    public class Fragancia
    {
        public long? Id;
        public string Nombre, Codigo, Descripcion, Color, ImagenUrl, Tamano, OpcionDisparo, TipoRefill;
        public int MaximoDisparos;
        public string Estado;
        public UsuarioFragancia UsuarioFragancia;

        public Fragancia Con(UsuarioFragancia uf)
        {
            var f = (Fragancia)MemberwiseClone();
            f.UsuarioFragancia = uf;
            return f;
        }
    }

    public class Firmware
    {
        public long? Id;
        public string Version, Codigo, Descripcion, Compilacion, Estado;
        public int IdentificacionProducto;
        public List<string> Archivo;
    }

    public class Seed
    {
        public int ApiVersion, PageSize;
        public string EmpresaId;
        public List<uint> NumerosSerie;
        public List<Perfil> Roles;
        public List<Fragancia> Fragancias;
        public List<Firmware> Firmware;
    }

    /// <summary>
    /// All data of one server instance. Callers hold the lock on it.
    /// </summary>
    public class Store
    {
        public static readonly JsonSerializerOptions Opts = new JsonSerializerOptions(JsonSerializerDefaults.Web) { PropertyNamingPolicy = null, IncludeFields = true };

        public Seed S;
        public Queue<uint> Numeros;
        public List<Usuario> Usuarios = new List<Usuario>();
        public List<Equipo> Equipos = new List<Equipo>();
        public List<UsuarioFragancia> Biblioteca = new List<UsuarioFragancia>();
        public Dictionary<string, string> Sesiones = new Dictionary<string, string>();
        long siguiente = 1;

        public Store(string seedFile)
        {
            S = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedFile), Opts);
            Numeros = new Queue<uint>(S.NumerosSerie);
        }

        public long Nuevo() => siguiente++;

        public Usuario Buscar(string nombre) =>
            Usuarios.FirstOrDefault(x => string.Equals(x.NombreUsuario, nombre, StringComparison.OrdinalIgnoreCase)
                || string.Equals(x.EMail, nombre, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Next pool serial not already used by a registered device; throws when the pool is empty.
        /// </summary>
        public uint Numero()
        {
            while (Numeros.Count > 0)
            {
                uint n = Numeros.Dequeue();
                if (!Equipos.Any(x => x.NumeroSerie == n))
                {
                    return n;
                }
            }
            throw new InvalidOperationException("serial number pool is empty");
        }

        public static Dictionary<string, List<Intervalo>> SemanaVacia() =>
            Enumerable.Range(0, 7).ToDictionary(i => i.ToString(), i => new List<Intervalo>());

        /// <summary>
        /// Copies the device's refill counters into the library entry it holds.
        /// </summary>
        public void Sincronizar(Equipo e)
        {
            var d = e.EstadoActual.Datos;
            var uf = Biblioteca.FirstOrDefault(x => x.Id == d.UsuarioFraganciaId);
            if (uf != null)
            {
                uf.Disparos = d.ContadorDisparos ?? 0;
                uf.NoDisparos = d.ContadorDisparosNoRealizados ?? 0;
                uf.FechaHasta = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Puts a refill (or none) in the device: its ids, its saved counters, its capacity.
        /// </summary>
        public PuffData Poner(Equipo e, UsuarioFragancia uf)
        {
            Sincronizar(e);
            var f = uf == null ? null : S.Fragancias.First(x => x.Id == uf.FraganciaId);
            var d = e.EstadoActual.Datos;
            d.FraganciaId = (ushort?)f?.Id;
            d.UsuarioFraganciaId = uf?.Id;
            d.ContadorDisparos = (ushort)(uf?.Disparos ?? 0);
            d.ContadorDisparosNoRealizados = (ushort)(uf?.NoDisparos ?? 0);
            d.MaximoDisparos = (ushort)(f?.MaximoDisparos ?? 2800);
            e.EstadoActual.Fecha = DateTime.UtcNow;
            return d;
        }
    }
}
