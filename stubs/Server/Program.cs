// Stand-in for the app's backend (the mobile gateway HTTPService calls): an ASP.NET Core minimal
// API, loopback only, answering every "Login/" and "Mobile/" path an offered job uses with the
// ReturnData envelope {guid, data, isError, isSecurity}. The login lives in a "jwt" session cookie.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    public static class Program
    {
        /// <summary>
        /// dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
        /// </summary>
        public static void Main(string[] args)
        {
            int i = Array.IndexOf(args, "--urls");
            var app = Backend.Start(i >= 0 && i + 1 < args.Length ? args[i + 1] : "http://127.0.0.1:5080");
            Console.WriteLine("ZaldaNex backend stand-in: ZALDANEX_API_URL=" + Backend.Address(app));
            app.WaitForShutdown();
        }
    }

    public static class Backend
    {
        /// <summary>
        /// Builds and starts (without blocking) a server with fresh data on url, which must be a
        /// loopback IP (port 0 picks a free port). Stop it with StopAsync or DisposeAsync.
        /// </summary>
        public static WebApplication Start(string url)
        {
            var uri = new Uri(url);
            if (!IPAddress.TryParse(uri.Host.Trim('[', ']'), out var ip) || !IPAddress.IsLoopback(ip))
            {
                throw new ArgumentException("loopback only: " + url);
            }
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IHostLifetime, SinCiclo>();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            new Api(new Store(Path.Combine(Path.GetDirectoryName(typeof(Backend).Assembly.Location), "seed.json"))).Map(app);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>
        /// The bound address as the app's base URL, e.g. "http://127.0.0.1:5080/".
        /// </summary>
        public static string Address(WebApplication app) => app.Urls.First().TrimEnd('/') + "/";

        /// <summary>
        /// No console lifetime: Ctrl+C is left to the hosting process.
        /// </summary>
        class SinCiclo : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
            public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }
    }

    /// <summary>
    /// One request: the signed-in user, the route values and the JSON body.
    /// </summary>
    public class Call
    {
        public HttpContext Http;
        public Usuario U;
        public string Body;

        public string S(string k) => Uri.UnescapeDataString(Http.Request.RouteValues[k]?.ToString() ?? "");
        public long N(string k) => long.Parse(S(k));
        public T Json<T>() => System.Text.Json.JsonSerializer.Deserialize<T>(Body, Store.Opts) ?? throw new ArgumentException("body required");
    }

    public class RegistrarDevice
    {
        public ushort IdentificacionCliente;
        public byte IdentificacionProducto;
        public uint NumeroSerie;
        public double? Lat, Lon;
        public string TimeZone, Nombre;
    }

    public class DeviceParams
    {
        public string Id, Nombre, LocacionId, UbicacionId;
        public ushort ic;
        public byte ip;
        public uint ns;
    }

    public class Api
    {
        readonly Store st;

        public Api(Store store)
        {
            st = store;
        }

        /// <summary>
        /// Both verbs on every route: the app sends GET without body and POST with one.
        /// </summary>
        void On(WebApplication app, string path, bool login, Func<Call, object> f)
        {
            app.MapMethods(path, new[] { "GET", "POST" }, async (HttpContext c) =>
            {
                var call = new Call { Http = c, Body = await new StreamReader(c.Request.Body).ReadToEndAsync() };
                var r = new Respuesta();
                lock (st)
                {
                    try
                    {
                        call.U = c.Request.Cookies.TryGetValue("jwt", out var t) && st.Sesiones.TryGetValue(t, out var id)
                            ? st.Usuarios.FirstOrDefault(x => x.Id == id) : null;
                        if (login && call.U == null)
                        {
                            c.Response.StatusCode = 401;
                            r.isError = r.isSecurity = true;
                            r.data = new { ExceptionType = "Security", Message = "not signed in", isLogin = false };
                        }
                        else
                        {
                            r.data = f(call);
                        }
                    }
                    catch (Exception e)
                    {
                        r.isError = true;
                        r.data = new { ExceptionType = e.GetType().Name, e.Message, isLogin = call.U != null };
                    }
                }
                await c.Response.WriteAsJsonAsync(r, Store.Opts);
            });
        }

        static Exception Falla(string mensaje) => new InvalidOperationException(mensaje);

        Equipo Dev(Call c, string ip = "ip", string ns = "ns") => Dev(c.U, byte.Parse(c.S(ip)), uint.Parse(c.S(ns)));

        Equipo Dev(Usuario u, byte ip, uint ns) =>
            st.Equipos.FirstOrDefault(x => x.IdentificacionProducto == ip && x.NumeroSerie == ns && x.Usuarios.Any(y => y.UsuarioId == u.Id))
            ?? throw Falla("device not found: " + ip + "/" + ns);

        Equipo DevId(Usuario u, string id) =>
            st.Equipos.FirstOrDefault(x => x.Id == id && x.Usuarios.Any(y => y.UsuarioId == u.Id)) ?? throw Falla("device not found: " + id);

        UsuarioFragancia Uf(Call c, string k = "ufId") =>
            st.Biblioteca.FirstOrDefault(x => x.Id == c.N(k) && x.UsuarioId.ToString() == c.U.Id) ?? throw Falla("refill not in library: " + c.S(k));

        Fragancia Frag(long id) => st.S.Fragancias.FirstOrDefault(x => x.Id == id) ?? throw Falla("fragrance not found: " + id);

        Firmware Firm(Call c) => st.S.Firmware.FirstOrDefault(x => x.IdentificacionProducto == int.Parse(c.S("ip"))) ?? throw Falla("no firmware for product " + c.S("ip"));

        bool MailLibre(string mail, Usuario salvo = null) => st.Usuarios.All(x => x == salvo
            || !(string.Equals(x.EMail, mail, StringComparison.OrdinalIgnoreCase) || string.Equals(x.NombreUsuario, mail, StringComparison.OrdinalIgnoreCase)));

        public void Map(WebApplication app)
        {
            // Session and users
            On(app, "Mobile/GetVersion/{n}", false, c => st.S.ApiVersion);
            On(app, "Mobile/GetRole/{role}", false, c => st.S.Roles.FirstOrDefault(x => x.KeyName == c.S("role")) ?? throw Falla("role not found"));
            On(app, "Login/Login", false, c =>
            {
                var pedido = c.Json<Usuario>();
                var u = st.Buscar(pedido.NombreUsuario);
                if (u == null || u.Estado != "A" || u.Password != pedido.Password)
                {
                    throw Falla("wrong user or password");
                }
                string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
                st.Sesiones[token] = u.Id;
                c.Http.Response.Cookies.Append("jwt", token, new CookieOptions { Path = "/", HttpOnly = true });
                return u.Publico();
            });
            On(app, "Login/Logout", false, c =>
            {
                if (c.Http.Request.Cookies.TryGetValue("jwt", out var t))
                {
                    st.Sesiones.Remove(t);
                }
                c.Http.Response.Cookies.Delete("jwt");
                return true;
            });
            On(app, "Mobile/CreateUser", false, c =>
            {
                var u = c.Json<Usuario>();
                if (string.IsNullOrWhiteSpace(u.EMail) || string.IsNullOrEmpty(u.Password) || (u.PasswordChequed != null && u.PasswordChequed != u.Password))
                {
                    throw Falla("e-mail and matching password required");
                }
                if (!MailLibre(u.EMail) || !MailLibre(u.NombreUsuario ?? u.EMail))
                {
                    throw Falla("e-mail already used");
                }
                u.Id = st.Nuevo().ToString();
                u.EmpresaId = st.S.EmpresaId;
                u.NombreUsuario = string.IsNullOrWhiteSpace(u.NombreUsuario) ? u.EMail : u.NombreUsuario;
                u.Perfiles ??= new List<long?>();
                u.Estado = "A";
                u.Creado = DateTime.UtcNow;
                st.Usuarios.Add(u);
                return u.Publico();
            });
            On(app, "Mobile/ValidateUniqueMail/{mail}", false, c => MailLibre(c.S("mail")));
            On(app, "Mobile/RecoverPassword/{user}", false, c => st.Buscar(c.S("user")) != null);
            On(app, "Mobile/ChangeEmail", true, c =>
            {
                var n = c.Json<Usuario>();
                if (string.IsNullOrWhiteSpace(n.EMail) || !MailLibre(n.EMail, c.U))
                {
                    throw Falla("e-mail empty or already used");
                }
                c.U.EMail = n.EMail;
                c.U.NombreUsuario = string.IsNullOrWhiteSpace(n.NombreUsuario) ? n.EMail : n.NombreUsuario;
                c.U.Modificado = DateTime.UtcNow;
                return c.U.Publico();
            });
            On(app, "Mobile/ChangePassword", true, c =>
            {
                var n = c.Json<Usuario>();
                if (string.IsNullOrEmpty(n.Password) || (n.PasswordChequed != null && n.PasswordChequed != n.Password))
                {
                    throw Falla("password empty or not confirmed");
                }
                c.U.Password = n.Password;
                c.U.Modificado = DateTime.UtcNow;
                return c.U.Publico();
            });

            // Devices
            On(app, "Mobile/GetDevices/{page}", true, c =>
            {
                int page = Math.Max(1, (int)c.N("page")), size = st.S.PageSize;
                var mios = st.Equipos.Where(x => x.Usuarios.Any(y => y.UsuarioId == c.U.Id)).ToList();
                return new
                {
                    PageIndex = page,
                    PageSize = size,
                    PageCount = (mios.Count + size - 1) / size,
                    RecordCount = mios.Count,
                    Data = mios.Skip((page - 1) * size).Take(size).ToList()
                };
            });
            On(app, "Mobile/GetDevice/{ip}/{ns}", true, c => Dev(c));
            On(app, "Mobile/VincularDevice", true, c =>
            {
                var r = c.Json<RegistrarDevice>();
                if (r.NumeroSerie == 0 || r.NumeroSerie == uint.MaxValue)
                {
                    throw Falla("serial number required");
                }
                var e = st.Equipos.FirstOrDefault(x => x.IdentificacionProducto == r.IdentificacionProducto && x.NumeroSerie == r.NumeroSerie);
                if (e == null)
                {
                    string id = st.Nuevo().ToString();
                    e = new Equipo
                    {
                        Id = id,
                        IdentificacionCliente = r.IdentificacionCliente,
                        IdentificacionProducto = r.IdentificacionProducto,
                        NumeroSerie = r.NumeroSerie,
                        EmpresaId = c.U.EmpresaId,
                        Nombre = r.Nombre,
                        GeoPosition = r.Lat.HasValue && r.Lon.HasValue ? new GeoPosicion { Lat = (float)r.Lat, Lon = (float)r.Lon } : null,
                        Creado = new Historial { UsuarioId = c.U.Id, Fecha = DateTime.UtcNow },
                        EstadoActual = new EstadoEquipo
                        {
                            Id = st.Nuevo().ToString(),
                            IdentificacionCliente = r.IdentificacionCliente,
                            IdentificacionProducto = r.IdentificacionProducto,
                            NumeroSerie = r.NumeroSerie,
                            EmpresaId = c.U.EmpresaId,
                            EquipoId = id,
                            ConeccionEstado = 3,
                            Datos = new PuffData { ScheduleIntervalo = Store.SemanaVacia() }
                        }
                    };
                    st.Equipos.Add(e);
                }
                if (!e.Usuarios.Any(x => x.UsuarioId == c.U.Id))
                {
                    e.Usuarios.Add(new UsuarioEquipo { UsuarioId = c.U.Id, Estado = "A", UserName = c.U.NombreUsuario });
                }
                return e;
            });
            On(app, "Mobile/DeleteDeviceOf/{deviceId}/{userId}", true, c =>
            {
                if (c.S("userId") != c.U.Id)
                {
                    throw Falla("not your user");
                }
                var e = DevId(c.U, c.S("deviceId"));
                e.Usuarios.RemoveAll(x => x.UsuarioId == c.U.Id);
                if (e.Usuarios.Count == 0)
                {
                    st.Equipos.Remove(e);
                }
                return true;
            });
            On(app, "Mobile/SetDeviceParams", true, c =>
            {
                var p = c.Json<DeviceParams>();
                var e = string.IsNullOrEmpty(p.Id) ? Dev(c.U, p.ip, p.ns) : DevId(c.U, p.Id);
                e.Nombre = p.Nombre;
                e.LocacionId = p.LocacionId;
                e.UbicacionId = p.UbicacionId;
                e.Modificado = new Historial { UsuarioId = c.U.Id, Fecha = DateTime.UtcNow };
                return e;
            });
            On(app, "Mobile/GetNewSerialNumber/{ip}", true, c => st.Numero());

            // Device state and schedule
            On(app, "Mobile/DeviceDataUpdate", true, c =>
            {
                var n = c.Json<EstadoEquipo>();
                var e = string.IsNullOrEmpty(n.EquipoId) ? Dev(c.U, n.IdentificacionProducto, n.NumeroSerie) : DevId(c.U, n.EquipoId);
                var s = e.EstadoActual;
                s.Fecha = DateTime.UtcNow;
                s.Command = n.Command;
                s.ConeccionEstado = n.ConeccionEstado;
                s.VersionFirmware = n.VersionFirmware ?? s.VersionFirmware;
                if (n.Datos != null)
                {
                    // The refill and the week are the server's; the rest is what the device reported.
                    n.Datos.FraganciaId = s.Datos.FraganciaId;
                    n.Datos.UsuarioFraganciaId = s.Datos.UsuarioFraganciaId;
                    n.Datos.MaximoDisparos = s.Datos.MaximoDisparos;
                    n.Datos.ScheduleIntervalo = s.Datos.ScheduleIntervalo;
                    s.Datos = n.Datos;
                    st.Sincronizar(e);
                }
                return true;
            });
            On(app, "Mobile/DeviceDataUpdate/{deviceId}/{day}", true, c =>
            {
                int dia = (int)c.N("day");
                if (dia < 0 || dia > 6)
                {
                    throw Falla("day must be 0..6");
                }
                DevId(c.U, c.S("deviceId")).EstadoActual.Datos.ScheduleIntervalo[dia.ToString()] = c.Json<List<Intervalo>>();
                return true;
            });
            On(app, "Mobile/GetScheduleBluetooth/{ip}/{ns}", true, c => Dev(c).EstadoActual.Datos.ScheduleIntervalo);

            // Fragrances
            On(app, "Mobile/GetFragrances", true, c => st.S.Fragancias.Where(x => x.Estado == "A").ToList());
            On(app, "Mobile/GetFragrance/{fragId}", true, c => Frag(c.N("fragId")));
            On(app, "Mobile/GetMyFragrances/{userId}", true, c =>
            {
                if (c.S("userId") != c.U.Id)
                {
                    throw Falla("not your user");
                }
                return st.Biblioteca.Where(x => x.UsuarioId.ToString() == c.U.Id).Select(x => Frag(x.FraganciaId).Con(x)).ToList();
            });
            On(app, "Mobile/GetFragranceByUsuarioFraganciaId/{ufId}", true, c =>
            {
                var uf = Uf(c);
                return Frag(uf.FraganciaId).Con(uf);
            });
            On(app, "Mobile/ChangeFragrance/{ip}/{ns}/{fragId}", true, c =>
            {
                var e = Dev(c);
                var uf = new UsuarioFragancia { Id = st.Nuevo(), UsuarioId = long.Parse(c.U.Id), FraganciaId = Frag(c.N("fragId")).Id.Value, Fecha = DateTime.UtcNow };
                st.Biblioteca.Add(uf);
                return st.Poner(e, uf);
            });
            On(app, "Mobile/ChangeFragrance/{ip}/{ns}/{fragId}/{ufId}", true, c =>
            {
                var e = Dev(c);
                var uf = Uf(c);
                if (uf.FraganciaId != c.N("fragId"))
                {
                    throw Falla("refill is another fragrance");
                }
                return st.Poner(e, uf);
            });
            On(app, "Mobile/RemoveFragrance/{ip}/{ns}", true, c => st.Poner(Dev(c), null));
            On(app, "Mobile/DeleteFragrance/{ip}/{ns}/{fragId}/{ufId}", true, c =>
            {
                var e = Dev(c);
                var uf = Uf(c);
                if (uf.FraganciaId != c.N("fragId"))
                {
                    throw Falla("refill is another fragrance");
                }
                foreach (var x in st.Equipos.Where(x => x.EstadoActual.Datos.UsuarioFraganciaId == uf.Id))
                {
                    st.Poner(x, null);
                }
                st.Biblioteca.Remove(uf);
                return e.EstadoActual.Datos;
            });
            On(app, "Mobile/SetRemindMeLaterTimeReorder/{ufId}", true, c => Uf(c).RemindMeLaterTimeReorder = true);

            // Firmware
            On(app, "Mobile/GetFirmwareVersion/{ip}", true, c =>
            {
                var f = Firm(c);
                return new { f.Id, f.Version, f.Codigo, f.Descripcion, f.IdentificacionProducto, f.Compilacion, f.Estado };
            });
            On(app, "Mobile/GetFirmwareFile/{ip}", true, c => Firm(c).Archivo);
        }
    }
}
