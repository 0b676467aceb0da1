/*
 * Keeps per-device lists of serial numbers in the first secure-storage account of the service,
 * keyed by the byte ip, and hands them out one by one. ObtenerNumerosSeries fills
 * ModelData.NumbersSeries from storage, or from the HTTP API when no numbers are stored.
 * GetAndRemoveNumber takes the last stored number by lowering the stored count.
 */
using ZaldaNex.com.httpService.data;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Auth;
using Microsoft.AppCenter.Crashes;

namespace ZaldaNex.com.controller
{
    public class NumberSeriesController
    {
        /// <summary>
        /// The count and each number are stored under separate keys; entries at or above the count
        /// are left in place but no longer read.
        /// </summary>
        const string NUMBERS_SERIES_COUNT = "NumbersSeries_{0}_Count";
        const string NUMBER_SERIE = "NumberSerie_{0}_{1}";

        public static NumberSeriesController Instance { get; private set; }

        static NumberSeriesController()
        {
            Instance = new NumberSeriesController();
        }

        /// <summary>
        /// Returns false when no account exists or the HTTP call fails. A stored count of 0 falls
        /// through to a new download, and the model list is cleared first in every case.
        /// </summary>
        public async Task<bool> ObtenerNumerosSeries(byte ip)
        {
            var list = await SecureStorageAccountStore.FindAccountsForServiceAsync("com.gq.zaldanex");
            Account account = list.FirstOrDefault();
            ModelData.NumbersSeries.Clear();
            
            if (account != null)
            {
                
                if (account.Properties.ContainsKey(string.Format(NUMBERS_SERIES_COUNT, ip)))
                {
                    int count = int.Parse(account.Properties[string.Format(NUMBERS_SERIES_COUNT, ip)]);
                    if(count > 0)
                    {
                        for (int i = 0; i < count; i++)
                            ModelData.NumbersSeries.Add(int.Parse(account.Properties[string.Format(NUMBER_SERIE, ip, i)]));

                        return true;
                    }
                }

                // The downloaded list replaces the stored count and overwrites entries from index
                // 0 upward, then the account is saved.
                var resp = await ManagerController.Http.ObtenerNumeros(ip);
                if (!resp.isError)
                {
                    var numeros = (List<int>)resp.data;

                    account.Properties[string.Format(NUMBERS_SERIES_COUNT, ip)] = numeros.Count.ToString();
                    for (int i = 0; i < numeros.Count; i++)
                    {
                        account.Properties[string.Format(NUMBER_SERIE, ip, i)] = numeros[i].ToString();
                        ModelData.NumbersSeries.Add(numeros[i]);
                    }

                    await SecureStorageAccountStore.SaveAsync(account, "com.gq.zaldanex");
                    return true;
                }
            }
            

            return false;
        }

        /// <summary>
        /// Example: with a count of 3, the number at index 2 is returned and the count becomes 2.
        /// The method returns null when there is no account, no count key, or a count of 0. It
        /// clears ModelData.NumbersSeries whenever the count key exists.
        /// </summary>
        public async Task<uint?> GetAndRemoveNumber(byte ip)
        {
            uint? res = null;
            List<Account> list = await SecureStorageAccountStore.FindAccountsForServiceAsync("com.gq.zaldanex");
            Account account = list.FirstOrDefault();
            if (account != null)
            {
                if (account.Properties.ContainsKey(string.Format(NUMBERS_SERIES_COUNT, ip)))
                {
                    int count = int.Parse(account.Properties[string.Format(NUMBERS_SERIES_COUNT, ip)]);
                    if (count > 0)
                    {
                        res = uint.Parse(account.Properties[string.Format(NUMBER_SERIE, ip, count - 1)]);
                        account.Properties[string.Format(NUMBERS_SERIES_COUNT, ip)] = (count - 1).ToString();
                        await SecureStorageAccountStore.SaveAsync(account, "com.gq.zaldanex");
                    }
                    ModelData.NumbersSeries.Clear();
                }
            }

            return res;
        }
    }
}
