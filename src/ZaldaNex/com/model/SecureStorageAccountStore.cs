/*
 * Each public method takes one lock, reads the whole file into a dictionary of service id to
 * account list, and works on that copy; saves and deletes then write the whole dictionary back, so
 * two calls in this process never mix a read and a write. The work runs on the calling thread and
 * the returned tasks are already finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Auth;

namespace ZaldaNex.com.model
{
    /// <summary>
    /// Accounts per service id, kept in a JSON file in the app's private files
    /// (LocalApplicationData/com.gq.zaldanex/accounts.json). Saving replaces the account with the
    /// same Username and puts it first, so FirstOrDefault gives the one saved last.
    /// </summary>
    public static class SecureStorageAccountStore
    {
        class Cuenta
        {
            public string Username { get; set; }
            public Dictionary<string, string> Properties { get; set; }
        }

        static readonly object Bloqueo = new object();

        /// <summary>
        /// DoNotVerify gives the folder path without making sure it exists; Guardar creates the
        /// folder before each write.
        /// </summary>
        static string Archivo => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "com.gq.zaldanex", "accounts.json");

        static Dictionary<string, List<Cuenta>> Leer()
        {
            // With no file yet an empty dictionary is used, so the first find or save works.
            return File.Exists(Archivo) ? JsonConvert.DeserializeObject<Dictionary<string, List<Cuenta>>>(File.ReadAllText(Archivo)) : new Dictionary<string, List<Cuenta>>();
        }

        static List<Cuenta> Cuentas(Dictionary<string, List<Cuenta>> servicios, string serviceId)
        {
            List<Cuenta> cuentas;
            if (!servicios.TryGetValue(serviceId, out cuentas))
            {
                // An unknown service id gets an empty list added to the dictionary; find never
                // writes that out, but save and delete do.
                cuentas = servicios[serviceId] = new List<Cuenta>();
            }
            return cuentas;
        }

        static void Guardar(Dictionary<string, List<Cuenta>> servicios)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Archivo));
            File.WriteAllText(Archivo, JsonConvert.SerializeObject(servicios));
        }

        public static Task<List<Account>> FindAccountsForServiceAsync(string serviceId)
        {
            List<Account> accounts = new List<Account>();
            lock (Bloqueo)
            {
                foreach (Cuenta cuenta in Cuentas(Leer(), serviceId))
                {
                    Account account = new Account { Username = cuenta.Username };
                    foreach (var propiedad in cuenta.Properties)
                    {
                        account.Properties.Add(propiedad.Key, propiedad.Value);
                    }
                    accounts.Add(account);
                }
            }
            return Task.FromResult(accounts);
        }

        public static Task SaveAsync(Account account, string serviceId)
        {
            lock (Bloqueo)
            {
                var servicios = Leer();
                List<Cuenta> cuentas = Cuentas(servicios, serviceId);
                // For example, saving ana to [ana, bob] removes the old ana and gives [ana (new),
                // bob]; saving carl then gives [carl, ana, bob].
                cuentas.RemoveAll(c => c.Username == account.Username);
                // The properties are copied, so changes made to the Account after saving reach the
                // file only through another save.
                cuentas.Insert(0, new Cuenta { Username = account.Username, Properties = new Dictionary<string, string>(account.Properties) });
                Guardar(servicios);
            }
            return Task.CompletedTask;
        }

        public static Task DeleteAsync(Account account, string serviceId)
        {
            lock (Bloqueo)
            {
                var servicios = Leer();
                // Matching is by Username alone; with no match the file is still rewritten,
                // unchanged.
                Cuentas(servicios, serviceId).RemoveAll(c => c.Username == account.Username);
                Guardar(servicios);
            }
            return Task.CompletedTask;
        }
    }
}
