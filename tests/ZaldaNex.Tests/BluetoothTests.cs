using System.Text.Json.Nodes;
using Phone;
using Plugin.BluetoothLE;
using Xunit;
using ZaldaNex.com.commands;
using ZaldaNex.com.commands.bluetooth;
using ZaldaNex.com.component;
using ZaldaNex.com.controller;
using ZaldaNex.com.dto;
using ZaldaNex.com.httpService;
using ZaldaNex.com.layout.pair;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using static ZaldaNex.Tests.PhoneFixture;

namespace ZaldaNex.Tests
{
    /// <summary>
    /// The Bluetooth jobs, driven through the phone against the simulated dispensers and the backend
    /// stand-in.
    /// </summary>
    public class BluetoothTests
    {
        /// <summary>
        /// Runs the steps with the dispenser settings ("NAME=VALUE"), a new radio on each start of the
        /// app, and the panel's link closed at the end, as when the app's process ends.
        /// </summary>
        internal static void Ble(string[] settings, params Action<PhoneScreen>[] starts)
        {
            // Each setting must contain an '='. For example, "COUNT=2" sets ZALDANEX_BLE_COUNT to
            // 2.
            foreach (string s in settings)
            {
                Environment.SetEnvironmentVariable("ZALDANEX_BLE_" + s.Split('=')[0], s.Split('=')[1]);
            }
            try
            {
                for (int i = 0; i < starts.Length; i++)
                {
                    // The scan of a pairing page that an earlier start ended on would stop this
                    // start's scan as it ends.
                    TimeSpan wait = PairingScanEnd - DateTime.UtcNow;
                    // Thread.Sleep throws on a negative TimeSpan (other than -1 ms), so a scan
                    // that has already ended gives a wait of zero.
                    Thread.Sleep(wait > TimeSpan.Zero ? wait : TimeSpan.Zero);
                    With(phone =>
                    {
                        // The radios of the last start went with its process: a page or loop of
                        // it that outlived its StopService finds no dispenser.
                        NewRadio();
                        try
                        {
                            starts[i](phone);
                        }
                        finally
                        {
                            // This runs in finally, so a start whose assertions fail still stops
                            // the panel before the next start or test.
                            BluetoothControlPanelController.Instance.StopService();
                        }
                    }, i > 0);
                }
            }
            finally
            {
                // The variables are cleared even when a start fails, so no setting carries over
                // into later tests.
                foreach (string s in settings)
                {
                    Environment.SetEnvironmentVariable("ZALDANEX_BLE_" + s.Split('=')[0], null);
                }
            }
        }

        /// <summary>
        /// A new radio in place of the current one, which is switched off: its dispensers have the
        /// same addresses and serials as the new one's, and a scan or link of a page or loop that
        /// outlived its test would otherwise find them in place of the new ones.
        /// </summary>
        internal static SimulatedAdapter NewRadio()
        {
            (CrossBleAdapter.Current as SimulatedAdapter)?.SetAdapterState(false);
            SimulatedAdapter adapter = new SimulatedAdapter();
            CrossBleAdapter.Current = adapter;
            return adapter;
        }

        /// <summary>
        /// A user whose dispensers with these serials (100001, 100002: the simulated ones) are
        /// registered on the server, made through the app's HTTPService.
        /// </summary>
        internal static string Owner(params uint[] serials)
        {
            string mail = User("clave1");
            // The HTTP service is signed in as this user, so the registrations below belong to it.
            Assert.False(ManagerController.Http.Login(mail, "clave1").Result.isError);
            foreach (uint ns in serials)
            {
                // Serial 100001 gets the name "Aromas ZaldaNex" and any other serial gets "Aromas
                // ZaldaNex 2". The screens check these names in capitals.
                IOT_EquipoDto device = (IOT_EquipoDto)ManagerController.Http.VincularDevice(new RegistrarDevice { IdentificacionCliente = 2, IdentificacionProducto = 3, NumeroSerie = ns, TimeZone = "", Nombre = ns == 100001 ? "Aromas ZaldaNex" : "Aromas ZaldaNex 2" }).Result.data;
                // With a refill, so that the panel does not ask for one.
                Assert.False(ManagerController.Http.ChangeFragrance(device, 1).Result.isError);
            }
            return mail;
        }

        internal static List<IOT_EquipoDto> Devices()
        {
            // Only page 1 of the user's devices is returned.
            return ((PagingDeviceDto)ManagerController.Http.GetDevices(1).Result.data).Data;
        }

        /// <summary>
        /// The memory of simulated dispenser 0.
        /// </summary>
        internal static string Memory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "com.gq.zaldanex.ble", "0.json");
        }

        internal static JsonNode Dispenser()
        {
            // The file is read again on every call, so each poll in Until sees the dispenser's
            // latest saved state.
            return JsonNode.Parse(File.ReadAllText(Memory()));
        }

        internal static void Until(Func<bool> done, string what)
        {
            // done is tried before each sleep, so a condition that is already true returns at
            // once. Otherwise it is polled every 200 ms, and the assertion fails with the message
            // what once 60 s have passed.
            DateTime end = DateTime.UtcNow.AddSeconds(60);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < end, what);
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// On the pairing page: waits for its 30 s scan, then Connect, until the device list.
        /// </summary>
        static void Pair(PhoneScreen phone)
        {
            Until(() => (NavigationPageComponent.Current as Step1View)?.IsBluetooth == true, "no dispenser found\n" + phone.Screen);
            Do(phone, "tap Connect");
            // WaitFor gets its own 60 s limit here, with the screen as the failure message.
            Assert.True(phone.WaitFor("=== My dispensers ===", TimeSpan.FromSeconds(60)), phone.Screen);
            Wait(phone, "AROMAS ZALDANEX");
        }

        [Fact]
        public void Pair_registers_the_dispenser_and_the_list_shows_it()
        {
            string mail = User("clave1");
            Ble(new string[0], phone =>
            {
                LogIn(phone, mail, "clave1");
                Pair(phone);
                // The user had no devices, so pairing leaves exactly one on the server, with the
                // simulated dispenser's serial.
                Assert.Equal(100001u, Assert.Single(Devices()).NumeroSerie);
            });
        }

        [Fact]
        public void Pair_gives_a_new_dispenser_a_serial_from_the_server()
        {
            string mail = User("clave1");
            // SERIAL=0 starts the dispenser without a serial. The server's number must then be
            // nonzero and also written into the dispenser's memory.
            Ble(new[] { "SERIAL=0" }, phone =>
            {
                LogIn(phone, mail, "clave1");
                Pair(phone);
                uint ns = Assert.Single(Devices()).NumeroSerie;
                Assert.NotEqual(0u, ns);
                Assert.Equal(ns, (uint)Dispenser()["Serial"]);
            });
        }

        [Fact]
        public void Pairing_page_says_when_Bluetooth_is_off()
        {
            string mail = User("clave1");
            Ble(new[] { "ENABLED=0" }, phone =>
            {
                LogIn(phone, mail, "clave1");
                Wait(phone, "Please turn on Bluetooth");
                Do(phone, "tap Settings");
                // With Bluetooth off the page offers Settings, and after that tap the adapter is
                // on.
                Assert.Equal(AdapterStatus.PoweredOn, CrossBleAdapter.Current.Status);
            });
        }

        [Fact]
        public void Device_list_moves_with_the_arrows_deletes_and_selects()
        {
            string mail = Owner(100001, 100002);
            Ble(new[] { "COUNT=2" }, phone =>
            {
                LogIn(phone, mail, "clave1", "=== My dispensers ===");
                Wait(phone, "AROMAS ZALDANEX\n");
                // Elements 3 and 1 are the arrows: one moves to the second dispenser and the other
                // back to the first.
                Do(phone, "tap 3");
                Wait(phone, "AROMAS ZALDANEX 2");
                Do(phone, "tap 1");
                Wait(phone, "AROMAS ZALDANEX\n");
                Do(phone, "tap Delete");
                Wait(phone, "Yes");
                Do(phone, "tap Yes");
                Wait(phone, "AROMAS ZALDANEX 2");
                // Deleting the first dispenser leaves only 100002 on the server.
                Assert.Equal(100002u, Assert.Single(Devices()).NumeroSerie);
                Do(phone, "tap Select");
                Wait(phone, "=== Control panel ===\nAROMAS ZALDANEX 2");
                // The panel's scan ends with the link, so none of it runs into the next test.
                Connected(phone);
            });
        }

        /// <summary>
        /// On the panel: waits for the dispenser's status; the refill question asked before it
        /// (no level known yet) is put away with back.
        /// </summary>
        internal static void Connected(PhoneScreen phone)
        {
            // Hora is filled in only once the dispenser's status has been taken in, so this waits
            // for its first report.
            Until(() => ModelData.EquipoSeleccionado?.EstadoActual?.Datos?.Hora != null, "no status\n" + phone.Screen);
            Dismiss(phone, "Did you put in a new refill");
            Wait(phone, "\nCONNECTED");
        }

        static void Dismiss(PhoneScreen phone, string question)
        {
            // Back is pressed only when the question is on screen, so a panel that never asked is
            // left alone.
            if (phone.Screen.Contains(question))
            {
                Do(phone, "back");
            }
        }

        internal static string Number(PhoneScreen phone, string name)
        {
            // Returns the digits in front of the name. For example, "[7] BtnIntensity" gives "7",
            // and an empty string comes back when the name is missing.
            return System.Text.RegularExpressions.Regex.Match(phone.Screen, @"\[(\d+)\] " + name).Groups[1].Value;
        }

        /// <summary>
        /// The minutes between sprays the dispenser holds for every day; 0 while they differ.
        /// </summary>
        static int Interval()
        {
            byte[] tablas = Convert.FromBase64String((string)Dispenser()["Tablas"]);
            // Each day takes 15 bytes, and byte 2 of each is compared. With the table this file's
            // panel test writes, every day's byte 2 is 15, so the result is 15.
            return Enumerable.Range(0, 7).Select(d => (int)tablas[d * 15 + 2]).Distinct().Count() == 1 ? tablas[2] : 0;
        }

        [Fact]
        public void Control_panel_shows_the_state_and_sprays_pauses_sets_intensity_airflow_and_name()
        {
            string mail = Owner(100001);
            Ble(new[] { "SWITCH=1" }, phone =>
            {
                // The dispenser holds 08:00-20:00 every 15 min on every day.
                byte[] dia = { 0x38, 0x40, 15, 0x8C, 0xA0, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255 };
                JsonNode memory = Dispenser();
                // The same 15-byte day is repeated seven times, giving 105 bytes, and saved as
                // base64 under Tablas.
                memory["Tablas"] = Convert.ToBase64String(Enumerable.Repeat(dia, 7).SelectMany(d => d).ToArray());
                File.WriteAllText(Memory(), memory.ToJsonString());
                // The radio is made after the file is written, so that its dispenser starts from
                // the edited memory.
                NewRadio();
                LogIn(phone, mail, "clave1", "=== Control panel ===");
                Connected(phone);
                Wait(phone, "Activate the airflow sensor?");
                Assert.Contains("\nCONNECTED\nLast sync: ", phone.Screen);
                // The sync date is shown in local time, written like "MMM dd yyyy" and
                // upper-cased.
                Assert.Contains(DateTime.Now.ToString("MMM dd yyyy").ToUpper() + "\n", phone.Screen);
                Assert.DoesNotContain("IconLowBat", phone.Screen);
                // Activate asks once more (the sensor is off) before it switches the sensor on.
                Do(phone, "tap Activate", "wait 1", "tap Activate");
                Until(() => (int)Dispenser()["SensorAire"] == 1, "air-flow sensor off");
                // A refresh before the dispenser's answer may have asked again.
                Do(phone, "wait 1");
                Dismiss(phone, "Activate the airflow sensor?");

                // The first Test spray shows the eye warning. "Don't show again" both sprays and
                // saves NotWarningEyes as "True" on the stored account, so the second tap sprays
                // without the warning.
                Do(phone, "tap Test spray");
                Wait(phone, "Keep the dispenser away from your eyes");
                Do(phone, "tap Don't show again");
                Until(() => (int)Dispenser()["Disparos"] == 1, "no spray");
                Assert.Equal("True", SecureStorageAccountStore.FindAccountsForServiceAsync("com.gq.zaldanex").Result.Single().Properties["NotWarningEyes"]);
                Wait(phone, "] Test spray");
                Do(phone, "tap Test spray");
                Until(() => (int)Dispenser()["Disparos"] == 2, "no second spray");
                Assert.DoesNotContain("away from your eyes", phone.Screen);

                Do(phone, "tap Pause");
                // Pause flips the dispenser's Dispenser field, first to 0 and then back to 1.
                Until(() => (int)Dispenser()["Dispenser"] == 0, "not paused");
                Do(phone, "tap Pause");
                Until(() => (int)Dispenser()["Dispenser"] == 1, "not resumed");

                // Test spray has no number while it sprays: the numbers are read once it is back.
                Wait(phone, "] Test spray");
                string intensity = Number(phone, "BtnIntensity");
                // The touches at 0.1 and at 0.9 across the intensity control are expected to give
                // intensity 1 (60 min) and intensity 5 (6 min).
                Do(phone, "touch " + intensity + " 0.1 0.5");
                Until(() => Interval() == 60, "intensity 1 is not 60 min");
                // The hourglass must be gone before the second touch, so the first change has
                // finished sending.
                Until(() => !phone.Screen.Contains("IconWait"), "still sending");
                Do(phone, "touch " + intensity + " 0.9 0.5");
                Until(() => Interval() == 6, "intensity 5 is not 6 min");

                Do(phone, "tap IconEdit");
                Wait(phone, "TxtNombre");
                // The typed name "Salon" ends up as "SALON" on the dispenser, on the screen and on
                // the server.
                Do(phone, "type " + Number(phone, "TxtNombre") + " Salon", "tap TxtNombre");
                Until(() => (string)Dispenser()["Name"] == "SALON", "not renamed on the dispenser");
                Wait(phone, "\nSALON\n");
                Assert.Equal("SALON", Devices().Single().Nombre);
            });
        }

        [Fact]
        public void The_next_start_opens_the_panel_of_the_one_dispenser_and_connects()
        {
            string mail = Owner(100001);
            Ble(new string[0], phone =>
            {
                // Linked, so that no scan or link of this start's panel runs into the next one.
                LogIn(phone, mail, "clave1", "=== Control panel ===");
                Connected(phone);
            }, phone =>
            {
                // The second start has no sign-in step, yet it must open the panel of the user's
                // one dispenser and connect.
                Wait(phone, "=== Control panel ===\nAROMAS ZALDANEX");
                Connected(phone);
            });
        }

        [Fact]
        public void LeerStatusGeneral_reply_is_read_with_or_without_its_last_two_bytes()
        {
            // The parsed values show two-byte fields read high byte first: 0x38, 0x40 gives 14400,
            // 0x0B, 0x54 gives 2900, and 0x01, 0x02 gives 258.
            byte[] trama = { 0x11, 0x00, 0x38, 0x40, 3, 0x0B, 0x54, 1, 0, 1, 0x01, 0x02, 0x00, 0x05, 0, 1, 7, 9 };
            var s = Assert.IsType<LeerStatusGeneralComando>(BluetoothMessageManager.GetCommand(trama));
            Assert.Equal(new object[] { (ushort)14400, (byte)3, (ushort)2900, (byte)1, (byte)0, (byte)1, (ushort)258, (ushort)5, (byte)0, (byte)1, (byte)7, (byte)9 },
                new object[] { s.Hora, s.Dia, s.Tension, s.EstadoDispenser, s.EstadoSensorAire, s.EstadoSensorSwitch, s.ContadorDisparos, s.ContadorDisparosNoRealizados, s.LecturaSwitch1, s.Alimentacion, s.CalibrasionSensorNTC, s.PresenciadeAerosol });
            // Without the last two bytes (7 and 9) the frame still parses. Those two fields come
            // out as 0.
            s = (LeerStatusGeneralComando)BluetoothMessageManager.GetCommand(trama[..16]);
            Assert.Equal((ushort)258, s.ContadorDisparos);
            Assert.Equal(0, s.CalibrasionSensorNTC + s.PresenciadeAerosol);
        }

        /// <summary>
        /// An advertisement as a scan gives it.
        /// </summary>
        class Advertisement : IScanResult, IAdvertisementData
        {
            public Advertisement(string name, params byte[] data)
            {
                LocalName = name;
                ManufacturerData = data;
            }

            public int Rssi => -60;
            /// <summary>
            /// Device is null, so these advertisements only suit code that reads the advertisement
            /// and never reaches the device.
            /// </summary>
            public IDevice Device => null;
            public IAdvertisementData AdvertisementData => this;
            public string LocalName { get; }
            public bool IsConnectable => true;
            public IReadOnlyList<byte[]> ServiceData => null;
            public byte[] ManufacturerData { get; }
            public Guid[] ServiceUuids => null;
            public int TxPower => 0;
        }

        [Fact]
        public void Pairing_takes_advertisements_with_the_type_number_or_aromas_in_the_name()
        {
            Advertisement type = new Advertisement(null, 0xDA, 0x23, 1, 0, 0, 0), name = new Advertisement("My AROMAS 2");
            var scan = BluetoothController.Instance.ScanCollectionResult;
            // ScanCollectionResult belongs to the shared controller instance, so it is cleared
            // before and after the test.
            scan.Clear();
            foreach (Advertisement a in new[] { type, new Advertisement(null, 0x12, 0x34), name, new Advertisement("Speaker") })
            {
                scan.Add(a);
            }
            try
            {
                // Only the first advertisement (by its manufacturer data) and the third (by
                // "AROMAS" in its name) are kept, in scan order. The other manufacturer data and
                // "Speaker" are left out.
                Assert.Equal(new IScanResult[] { type, name }, BluetoothPairController.Instance.Devices);
            }
            finally
            {
                scan.Clear();
            }
        }

        [Fact]
        public void Panel_queue_holds_the_next_command_until_the_one_sent_is_answered_or_5_s_old()
        {
            BluetoothControlPanelController panel = BluetoothControlPanelController.Instance;
            // The queue is stopped before and after the test. The exact contents asserted here and
            // in the other queue tests depend on it starting empty.
            panel.StopService();
            try
            {
                panel.BluetoothSendLeerTablasIntervalos(new byte[] { 0 });
                BaseBluetoothCommand first = panel.Commands[0];
                // Its frame is made as it goes on the air; no answer comes.
                first.WriteBytes();
                Thread.Sleep(4000);
                panel.BluetoothSendLeerTablasIntervalos(new byte[] { 1 });
                // After 4 s with no answer, the first command still holds the head of the queue.
                Assert.Same(first, panel.Commands[0]);
                Thread.Sleep(1100);
                panel.BluetoothSendLeerTablasIntervalos(new byte[] { 2 });
                // At 5.1 s the unanswered first command no longer holds the head. The queue then
                // holds days 2 and 3, with neither 0 nor 1 left.
                Assert.Equal(new byte[] { 2, 3 }, panel.Commands.Select(c => ((LeerTablaIntervalosCommand)c).Dia));
            }
            finally
            {
                panel.StopService();
            }
        }

        [Fact]
        public void Cancel_while_pairing_goes_back_to_step_1_once()
        {
            string mail = User("clave1");
            Ble(new string[0], phone =>
            {
                LogIn(phone, mail, "clave1");
                Until(() => (NavigationPageComponent.Current as Step1View)?.IsBluetooth == true, "no dispenser found\n" + phone.Screen);
                // The dispenser goes out of reach: the pairing keeps trying until Cancel.
                ((SimulatedAdapter)CrossBleAdapter.Current).SetAdapterState(false);
                Do(phone, "tap Connect");
                Wait(phone, "Connecting...");
                Do(phone, "tap Cancel");
                Until(() => NavigationPageComponent.Current is Step1View, "not back at step 1\n" + phone.Screen);
                ContentPageBase step1 = NavigationPageComponent.Current;
                Thread.Sleep(3000);
                // Three seconds later the same step-1 page must still be current, so Cancel did
                // not cause a second navigation.
                Assert.Same(step1, NavigationPageComponent.Current);
            });
        }

        [Fact]
        public void Panel_with_a_full_refill_asks_no_refill_question_before_the_dispenser_reports()
        {
            string mail = Owner(100001);
            Ble(new string[0], phone =>
            {
                string screens = "";
                // Every screen the phone prints is gathered, so the question fails the test even
                // if it was shown only for a moment.
                phone.Output += screen => screens += screen;
                LogIn(phone, mail, "clave1", "=== Control panel ===");
                Connected(phone);
                Assert.DoesNotContain("Did you put in a new refill", screens);
            });
        }

        [Fact]
        public void Panel_queue_keeps_every_command_queued_from_many_threads()
        {
            BluetoothControlPanelController panel = BluetoothControlPanelController.Instance;
            panel.StopService();
            try
            {
                Parallel.For(0, 8, i =>
                {
                    for (int n = 0; n < 2000; n++)
                    {
                        panel.BluetoothSendLeerTablasIntervalos(new byte[] { 0 });
                    }
                });
                // 8 threads each queue 2000 commands. A lost addition would leave fewer than
                // 16000.
                Assert.Equal(16000, panel.Commands.Count);
            }
            finally
            {
                panel.StopService();
            }
        }

        [Fact]
        public void Rename_with_the_link_down_is_refused_at_once_and_without_Bluetooth_goes_to_the_server_only()
        {
            // A dispenser of its own, as the name is the server's for every owner.
            Owner(100123);
            // Owner made a new user, so this is its only device.
            IOT_EquipoDto device = Devices().Single();
            BluetoothControlPanelController panel = BluetoothControlPanelController.Instance;
            panel.StopService();
            try
            {
                Task<bool> rename = panel.SetNameDeviceBT("SALON");
                // With the link down, the rename must finish within 5 s and give false instead of
                // waiting in the queue.
                Assert.True(rename.Wait(5000), "still waiting for the queue");
                Assert.False(rename.Result);
                // With false as the last argument, the new name goes to the server, and nothing is
                // queued for the dispenser.
                Assert.Equal("SALON", panel.SetDeviceParams(device, "SALON", device.LocacionId, device.UbicacionId, false).Result.Nombre);
                Assert.Empty(panel.Commands);
            }
            finally
            {
                panel.StopService();
            }
        }

        /// <summary>
        /// Two simulated dispensers on a new radio, and one advertisement of each.
        /// </summary>
        static IList<IScanResult> TwoDispensers(out SimulatedAdapter adapter)
        {
            // XDG_DATA_HOME, which .NET on Linux uses for LocalApplicationData, is pointed at a
            // new temporary folder before the radio is made.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            Environment.SetEnvironmentVariable("ZALDANEX_BLE_COUNT", "2");
            try
            {
                adapter = NewRadio();
            }
            finally
            {
                // COUNT=2 is set only while the adapter is built, and is cleared in finally.
                Environment.SetEnvironmentVariable("ZALDANEX_BLE_COUNT", null);
            }
            // Observable.Wait blocks until Take has two results, and it has no time limit of its
            // own.
            return System.Reactive.Linq.Observable.Wait(System.Reactive.Linq.Observable.ToList(System.Reactive.Linq.Observable.Take(adapter.Scan(), 2)));
        }

        [Fact]
        public void Connecting_another_dispenser_drops_the_link_to_the_first()
        {
            IList<IScanResult> found = TwoDispensers(out SimulatedAdapter adapter);
            BluetoothController ble = BluetoothController.Instance;
            try
            {
                ble.Connect(found[0]);
                Until(() => ble.IsConnected, "first dispenser not connected");
                ble.Connect(found[1]);
                Until(() => ble.IsConnected, "second dispenser not connected");
                // After the link moves to the second dispenser, the first one's device reports
                // Disconnected.
                Assert.Equal(ConnectionStatus.Disconnected, found[0].Device.Status);
            }
            finally
            {
                ble.Disconnect(false);
                // The link is dropped and the radio switched off even on failure, so its
                // dispensers do not reach later tests.
                adapter.SetAdapterState(false);
            }
        }

        [Fact]
        public void A_link_lost_after_set_up_is_no_longer_connected_and_listeners_are_told()
        {
            IList<IScanResult> found = TwoDispensers(out SimulatedAdapter adapter);
            BluetoothController ble = BluetoothController.Instance;
            List<bool> told = new List<bool>();
            // The existing handlers are removed first, so told records only this test's events.
            ble.RemoveEvents();
            ble.OnConeccionState += (s, up) => told.Add(up);
            try
            {
                ble.Connect(found[0]);
                Until(() => ble.IsConnected, "dispenser not connected");
                adapter.SetAdapterState(false);
                // This is checked without Until, so the link must already read as down once
                // SetAdapterState returns.
                Assert.False(ble.IsConnected);
                Assert.Equal(new[] { true, false }, told);
            }
            finally
            {
                ble.RemoveEvents();
                ble.Disconnect(false);
            }
        }

        [Fact]
        public void New_serial_requests_the_server_refuses_end_with_the_pairing()
        {
            // Signed out, the server refuses every request; the pairing is cancelled.
            ManagerController.Http.LogOut().Wait();
            BluetoothPairController.Instance.CancelPair();
            Task<uint> serial = (Task<uint>)typeof(BluetoothPairController).GetMethod("GetNewSerialNumber", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(BluetoothPairController.Instance, null);
            // The wait handle waits without throwing. Task.Wait would throw on a cancelled task,
            // and this test expects cancellation.
            Assert.True(((IAsyncResult)serial).AsyncWaitHandle.WaitOne(10000), "still asking");
            Assert.True(serial.IsCanceled);
        }
    }
}
