/*
 * Tests drive a simulated Bluetooth dispenser through the phone and check the outcome in two
 * places: the dispenser's stored memory, read through Dispenser and Day, and the server, read
 * through Week, Library and Devices. Results come from background sends, so most checks poll with
 * Until instead of asserting once. Panel, Cell, Idle and Tap give the tests their shared steps:
 * sign in and connect, touch one grid cell, wait for a send to end, and retry a tap until its
 * element exists. The last tests call the controllers and LineLoad directly. They swap the shared
 * static ModelData.EquipoSeleccionado or ModelData.LstFragancias and restore it in finally, so
 * later tests see the old value.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using Phone;
using Plugin.BluetoothLE;
using Xunit;
using ZaldaNex.com.commands.bluetooth;
using ZaldaNex.com.controller;
using ZaldaNex.com.dto;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using ZaldaNex.com.utils;
using static ZaldaNex.Tests.BluetoothTests;
using static ZaldaNex.Tests.PhoneFixture;

namespace ZaldaNex.Tests
{
    /// <summary>
    /// Schedules, refills, reorder, firmware update and alerts of a Bluetooth dispenser, driven
    /// through the phone; then the rules they rest on, through the app's own classes.
    /// </summary>
    public class ScheduleRefillFirmwareTests
    {
        /// <summary>
        /// Signs in on the phone and waits for the panel connected to the dispenser.
        /// </summary>
        static void Panel(PhoneScreen phone, string mail)
        {
            LogIn(phone, mail, "clave1", "=== Control panel ===");
            Connected(phone);
        }

        /// <summary>
        /// Day 1..7 of the dispenser's memory, first slot: Inicio, Intervalo, Fin as hex.
        /// </summary>
        static string Day(int dia)
        {
            // Each day takes 15 bytes of the Tablas memory, and the first 5 bytes of each day are
            // returned as hex. For example, Day(2) reads bytes 15 to 19, the same place the week
            // test writes its Tuesday band.
            return Convert.ToHexString(Convert.FromBase64String((string)Dispenser()["Tablas"]), (dia - 1) * 15, 5);
        }

        static Dictionary<string, List<IntervaloDto>> Week()
        {
            // The server's week for the first dispenser is keyed by grid day as a string, "0" to
            // "6", with a list of intervals for each day.
            return (Dictionary<string, List<IntervaloDto>>)ManagerController.Http.GetScheduleBluetooth(Devices()[0]).Result.data;
        }

        static List<IOT_FraganciaDto> Library()
        {
            return (List<IOT_FraganciaDto>)ManagerController.Http.GetMyFragrances(long.Parse(ModelData.UsuarioSeleccionado.Id)).Result.data;
        }

        /// <summary>
        /// A touch on the week grid's cell of grid day (0 Monday) and hour: columns Sun..Sat after
        /// the hour labels, rows after the AM and day-name rows.
        /// </summary>
        static string Cell(PhoneScreen phone, int day, int hour)
        {
            // The grid has 8 columns, the hour labels first and then Sunday to Saturday, so (day +
            // 1) % 7 moves Monday (0) to column 1 and Sunday (6) to column 0. The extra 1 skips
            // the label column and 0.5 centres the touch. The grid has 27 rows, with 2 header rows
            // before hour 0. For example, Monday at 08:00 gives x = 2.5 / 8 = 0.3125 and y = 10.5
            // / 27.
            return string.Format(CultureInfo.InvariantCulture, "touch {0} {1} {2}", Number(phone, "g\n"), ((day + 1) % 7 + 1.5) / 8, (hour + 2.5) / 27);
        }

        /// <summary>
        /// Waits until the hourglass of a send is gone and the buttons it disabled are back.
        /// </summary>
        static void Idle(PhoneScreen phone)
        {
            Until(() => !phone.Screen.Contains("IconWait"), "busy\n" + phone.Screen);
            // After the hourglass goes, half a second lets the buttons it disabled become usable
            // before the next tap.
            Thread.Sleep(500);
        }

        /// <summary>
        /// Retries the command until the element is on the screen.
        /// </summary>
        static void Tap(PhoneScreen phone, string command)
        {
            // An empty answer means the command found its element. Any other answer makes Until
            // run the command again.
            Until(() => phone.Run(command) == "", command + "\n" + phone.Screen);
        }

        [Fact]
        public void Week_view_shows_the_dispensers_week_writes_it_sets_the_default_and_refuses_four_bands()
        {
            string mail = Owner(100001);
            Ble(new string[0], phone =>
            {
                // The dispenser holds Tuesday 10:00-12:00 every 6 min; the server knows nothing of it.
                byte[] tablas = Enumerable.Repeat((byte)0xFF, 105).ToArray();
                // The dispenser's Tuesday slot is written at offset 15. The other days stay filled
                // with 0xFF.
                new byte[] { 0x46, 0x50, 6, 0x54, 0x60 }.CopyTo(tablas, 15);
                JsonNode memory = Dispenser();
                memory["Tablas"] = Convert.ToBase64String(tablas);
                File.WriteAllText(Memory(), memory.ToJsonString());
                // A new radio is started after the memory file is rewritten, so the dispenser
                // serves the edited table.
                NewRadio();
                Panel(phone, mail);
                // The server holds nothing at first, so a Tuesday interval appearing there shows
                // that the app read the week from the dispenser and uploaded it.
                Until(() => Week().All(d => d.Value.Count == (d.Key == "1" ? 1 : 0)) && Week()["1"][0].StartHour == 18000, "the dispenser's week is not on the server");
                Do(phone, "tap Advanced setup");
                Wait(phone, "=== Schedule ===\n[1] g");
                // Exactly two cells may be set, Tuesday at 10 and 11. This matches the Tuesday
                // band held in the dispenser.
                Until(() => BluetoothControlPanelController.Instance.GridData[1, 10] && BluetoothControlPanelController.Instance.GridData[1, 11]
                    && BluetoothControlPanelController.Instance.GridData.Cast<bool>().Count(c => c) == 2, "the grid is not the dispenser's week");

                // Touching Monday's 8, 9 and 10 o'clock cells makes one contiguous band, which
                // Confirm sends to the dispenser and to the server.
                Do(phone, Cell(phone, 0, 8), Cell(phone, 0, 9), Cell(phone, 0, 10), "tap Confirm");
                Until(() => Day(1) == "3840064D58", "Monday 08:00-11:00 not written");
                Until(() => Week()["0"].Count == 1 && Week()["0"][0].EndHour == 19800, "Monday not on the server");
                // Tuesday's bytes are unchanged, so Confirm wrote only the day that was edited.
                Assert.Equal("4650065460", Day(2));

                Idle(phone);
                Do(phone, "tap Default");
                // Default writes the same 08:00 to 20:00 band into all seven days.
                Until(() => Enumerable.Range(1, 7).All(d => Day(d) == "3840068CA0"), "not 08:00-20:00 every day");
                Idle(phone);

                // The cells at hours 1, 3, 5 and 7 are not adjacent, so Tuesday would have four
                // bands.
                Do(phone, Cell(phone, 1, 1), Cell(phone, 1, 3), Cell(phone, 1, 5), Cell(phone, 1, 7), "tap Confirm");
                Wait(phone, "A day can have at most three time slots.");
                Thread.Sleep(1000);
                // After the refusal, a second's wait shows that nothing was sent: every day still
                // holds the default band.
                Assert.True(Enumerable.Range(1, 7).All(d => Day(d) == "3840068CA0"));
            });
        }

        [Fact]
        public void Day_view_goes_to_a_day_and_back_confirms_and_defaults_that_day()
        {
            string mail = Owner(100001);
            Ble(new string[0], phone =>
            {
                Panel(phone, mail);
                Do(phone, "tap Advanced setup");
                Wait(phone, "=== Schedule ===\n[1] g");
                Do(phone, "tap Day view");
                Wait(phone, "[1] Image\nSunday\n[2] Image");
                // In the day view, element 2 moves to the next day and element 1 to the previous
                // one. Going forward, back and forward again ends on Monday.
                Do(phone, "tap 2");
                Wait(phone, "\nMonday\n");
                Do(phone, "tap 1");
                Wait(phone, "\nSunday\n");
                Do(phone, "tap 2");
                Wait(phone, "\nMonday\n");
                // Each day page reloads the grid as it appears and asks the dispenser again: a
                // touch before the last reload is over would be lost in it.
                Until(() => BluetoothControlPanelController.Instance.Commands.Count == 0, "still reading\n" + phone.Screen);
                Idle(phone);
                // The day grid is one column wide, so x is 0.5. A touch at 10.5 / 26 of the height
                // hits the 09:00 row.
                Do(phone, "touch " + Number(phone, "g\n") + " 0.5 " + (10.5 / 26).ToString(CultureInfo.InvariantCulture), "tap Confirm");
                Until(() => Day(1) == "3F48064650", "Monday 09:00-10:00 not written");
                Idle(phone);
                Do(phone, "tap Default");
                Until(() => Day(1) == "3840068CA0", "Monday not 08:00-20:00");
                // Sunday's slot keeps its 0xFF bytes, so Default in the day view touched only
                // Monday.
                Assert.Equal("FFFFFFFFFF", Day(7));
                Idle(phone);
                Do(phone, "tap Week view");
                // Switching back must show the week grid with the Day view button again.
                Wait(phone, "=== Schedule ===\n[1] g\n[2] Day view");
            });
        }

        [Fact]
        public void Refill_page_changes_the_refill_renames_and_deletes_the_current_one()
        {
            string mail = Owner(100001);
            // Fragrance 3 is set as the dispenser's refill on the server before the app starts, so
            // the panel opens on Citrus Fresh.
            Assert.False(ManagerController.Http.ChangeFragrance(Devices()[0], 3).Result.isError);
            Ble(new[] { "SHOTS=100" }, phone =>
            {
                Panel(phone, mail);
                Until(() => Library().Single(f => f.Id == 3).UsuarioFragancia.Disparos == 100, "the dispenser's count is not on the server");
                Do(phone, "tap Change refill");
                Wait(phone, "CITRUS FRESH\n[3] BtnDeleteCurrentFragrance");
                Wait(phone, "] LAVANDA AEROSOL 2800 PUFFS");
                Do(phone, "tap LAVANDA");
                Wait(phone, "\nLAVANDA\n[3] BtnDeleteCurrentFragrance");
                // Moving to Lavanda resets the dispenser's shot count to 0 for the new refill.
                Until(() => (int)Dispenser()["Disparos"] == 0 && Devices()[0].EstadoActual.Datos.FraganciaId == 1, "Lavanda's counters not in the dispenser");
                Tap(phone, "tap CITRUS FRESH");
                // Going back to Citrus Fresh restores its 100 shots, so each refill keeps its own
                // count.
                Until(() => (int)Dispenser()["Disparos"] == 100 && Devices()[0].EstadoActual.Datos.FraganciaId == 3, "Citrus's counters not back");

                Do(phone, "tap IconEdit");
                Wait(phone, "TxtNombre");
                Do(phone, "type " + Number(phone, "TxtNombre") + " Salon", "tap TxtNombre");
                // The name typed in lower case reaches the dispenser and the server in upper case.
                Until(() => (string)Dispenser()["Name"] == "SALON" && Devices()[0].Nombre == "SALON", "not renamed");
                // The server keeps one record of the dispenser for every test: its name back.
                Assert.False(ManagerController.Http.SetDeviceParams(Devices()[0], "Aromas ZaldaNex", null, null).Result.isError);

                Tap(phone, "tap BtnDeleteCurrentFragrance");
                Wait(phone, "Do you want to delete this fragrance?");
                Do(phone, "tap Confirm");
                Wait(phone, "No refill selected");
                Assert.Null(Devices()[0].EstadoActual.Datos.FraganciaId);
                // Deleting the current refill clears the dispenser's fragrance and removes it from
                // the user's library.
                Assert.DoesNotContain(Library(), f => f.Id == 3);
            });
        }

        [Fact]
        public void Add_fragrance_puts_it_in_the_library_and_the_dispenser_but_not_in_a_full_library()
        {
            string mail = Owner(100001);
            Ble(new[] { "SHOTS=100" }, phone =>
            {
                Panel(phone, mail);
                // The first pass opens Change refill. After Add, the app is back on that page, so
                // the second pass starts from Add new.
                for (int vez = 0; vez < 2; vez++)
                {
                    if (vez == 0)
                    {
                        Tap(phone, "tap Change refill");
                    }
                    Tap(phone, "tap Add new");
                    Tap(phone, "tap txtFragrances");
                    Tap(phone, "tap OCEAN BREEZE");
                    Wait(phone, "[1] OCEAN BREEZE\nSize");
                    Tap(phone, "tap txtSizes");
                    Tap(phone, "tap 250 ML");
                    Wait(phone, "[2] 250 ML");
                    Do(phone, "tap Add");
                    if (vez == 0)
                    {
                        Wait(phone, "=== Change refill ===");
                        Until(() => (int)Dispenser()["Disparos"] == 0 && Devices()[0].EstadoActual.Datos.FraganciaId == 4, "Ocean Breeze not in the dispenser");
                        Assert.Contains(Library(), f => f.Id == 4);
                        // The library's other ten places filled through the server.
                        while (Library().Count < 12)
                        {
                            Assert.False(ManagerController.Http.ChangeFragrance(Devices()[0], 5).Result.isError);
                        }
                    }
                }
                Wait(phone, "Your fragrance library is full.");
                // The refused add leaves the library at 12.
                Assert.Equal(12, Library().Count);
            });
        }

        [Fact]
        public void Reorder_reminder_at_5_percent_opens_the_shop_now_and_is_stored_for_later()
        {
            string mail = Owner(100001);
            // SHOTS=2700 makes the remaining refill low enough for the reorder reminder to show on
            // the panel.
            Ble(new[] { "SHOTS=2700" }, phone =>
            {
                List<string> printed = new List<string>();
                phone.Output += line => { lock (printed) printed.Add(line); };
                Panel(phone, mail);
                Wait(phone, "Time to order a new one!");
                Tap(phone, "tap Order now");
                Until(() => { lock (printed) return printed.Contains("open url: https://www.fragrance-shop.example"); }, "no shop");
                Tap(phone, "tap Remind me later");
                // Remind me later is stored on the server in the fragrance's user record.
                Until(() => Library().Single().UsuarioFragancia.RemindMeLaterTimeReorder, "later not stored");
                Thread.Sleep(2000);
                // Two seconds later the reminder must not have appeared again.
                Assert.DoesNotContain("Time to order", phone.Screen);
            });
        }

        [Fact]
        public void Firmware_update_sends_the_servers_image_and_the_dispenser_reports_its_version()
        {
            string mail = Owner(100001);
            // The dispenser reports firmware 0.9.0, which makes the panel offer an update.
            Ble(new[] { "FIRMWARE=0.9.0" }, phone =>
            {
                LogIn(phone, mail, "clave1", "=== Control panel ===");
                Wait(phone, "A new firmware version is available for your dispenser.");
                Tap(phone, "tap Update");
                Assert.True(phone.WaitFor("The firmware update is complete.", TimeSpan.FromSeconds(60)), phone.Screen);
                // The update controller's line index ends on the last line of the firmware file,
                // so every record was sent.
                Assert.Equal(BluetoothFirmwareController.Instance.FirmwareFile.Count - 1, BluetoothFirmwareController.Instance.linea);
                Assert.Equal("1.0.0", (string)Dispenser()["Firmware"]);
                Do(phone, "tap Done");
                // After Done, the new version reaches the server through the dispenser's state.
                Until(() => Devices()[0].EstadoActual.VersionFirmware == "1.0.0", "the new version is not reported");
            });
        }

        [Fact]
        public void Low_battery_and_low_refill_raise_their_notifications()
        {
            string mail = Owner(100001);
            // As in a new process: no alert sent yet.
            BluetoothControlPanelController.Instance.notificacionTension.Clear();
            BluetoothControlPanelController.Instance.notificacionPuff.Clear();
            Ble(new[] { "TENSION=2100", "POWER=0", "SHOTS=2700" }, phone =>
            {
                List<string> printed = new List<string>();
                phone.Output += line => { lock (printed) printed.Add(line); };
                LogIn(phone, mail, "clave1", "=== Control panel ===");
                // Both alerts must be printed within 60 s. On failure, every printed line goes
                // into the message.
                Assert.True(SpinWait.SpinUntil(() => { lock (printed) return printed.Any(l => l.StartsWith("notification: ") && l.Contains(" | The battery is low."))
                    && printed.Any(l => l.StartsWith("notification: ") && l.Contains(" | The refill is almost empty.")); }, 60000), string.Join("\n", printed));
            });
        }

        [Fact]
        public void LineLoad_reads_the_parts_of_an_Intel_HEX_record()
        {
            Func<string, (string, string, string, string, string)> partes = linea =>
            {
                LineLoad l = LineLoad.Get(linea);
                return (l.Length, l.Address, l.Type, l.Data, l.CRC);
            };
            // Intel HEX records are split as length, address, type, data and checksum. Type 00 is
            // data, 04 an extended linear address and 01 end of file with no data.
            Assert.Equal(("10", "2000", "00", "7EE01E1B5704C0E5EE8D933F9770689F", "DE"), partes(":102000007EE01E1B5704C0E5EE8D933F9770689FDE"));
            Assert.Equal(("02", "0000", "04", "0001", "F9"), partes(":020000040001F9"));
            Assert.Equal(("00", "0000", "01", "", "FF"), partes(":00000001FF"));
        }

        [Fact]
        public void A_record_is_written_with_0x0101_in_two_parts_of_eight_bytes()
        {
            EscribirFirmwareBluetoothCommand cmd = new EscribirFirmwareBluetoothCommand { Parte = 1, Address = "00012000", Datos = "7EE01E1B5704C0E5EE8D933F9770689F" };
            byte[] parte1 = cmd.WriteBytes();
            // Part 1 starts with 0101, the full address and a length of 8, followed by the first 8
            // data bytes. The last two bytes are left out here.
            Assert.Equal("0101" + "00012000" + "00000008" + "7EE01E1B5704C0E5", Convert.ToHexString(parte1[..^2]));
            // The last two bytes hold the CRC16 of everything before them.
            Assert.Equal(CRC16.ComputeChecksum(parte1[..^2]), Utils.ToUInt16(parte1, parte1.Length - 2));
            cmd.Parte = 2;
            // Part 2 moves the address on by 8, from 00012000 to 00012008, and carries the
            // record's last 8 bytes.
            Assert.Equal("0101" + "00012008" + "00000008" + "EE8D933F9770689F", Convert.ToHexString(cmd.WriteBytes()[..^2]));
            // A short record is padded with 0xFF.
            cmd = new EscribirFirmwareBluetoothCommand { Parte = 1, Address = "00012040", Datos = "312E302E30" };
            // A 5-byte record gets three FF bytes to fill the 8 bytes.
            Assert.Equal("0101" + "00012040" + "00000008" + "312E302E30FFFFFF", Convert.ToHexString(cmd.WriteBytes()[..^2]));
        }

        [Fact]
        public void Schedule_grid_becomes_intervals_and_intervals_the_grid_again()
        {
            bool[,] grid = new bool[7, 24];
            // Monday gets cells 8, 9 and 23, and Sunday gets cell 0.
            grid[0, 8] = grid[0, 9] = grid[0, 23] = grid[6, 0] = true;
            IOT_EquipoDto antes = ModelData.EquipoSeleccionado;
            ModelData.EquipoSeleccionado = new IOT_EquipoDto { Id = "9", EstadoActual = new IOT_Equipo_EstadoDto { Datos = new TelviLioPuffData() } };
            try
            {
                Dictionary<string, List<IntervaloDto>> semana = Enumerable.Range(0, 7).ToDictionary(d => d.ToString(), d => BluetoothControlPanelController.Instance.CreateScheduleInterval(d, grid).Intervalos);
                // The adjacent hours 8 and 9 merge into one interval, and hour 23 becomes a second
                // interval.
                Assert.Equal(new[] { (14400, 18000), (41400, 43200) }, semana["0"].Select(i => ((int)i.StartHour, (int)i.EndHour)));
                Assert.Equal((0, 1800), ((int)semana["6"][0].StartHour, (int)semana["6"][0].EndHour));
                // A day with no cells set gives an empty list.
                Assert.Empty(semana["3"]);
                ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo = semana;
                // Reading the intervals back from the cached week must rebuild the same grid cell
                // by cell.
                Assert.Equal(grid, BluetoothControlPanelController.Instance.GetScheduleGrid(false).Result);
            }
            finally
            {
                // The reads GetScheduleGrid queued go with the service.
                BluetoothControlPanelController.Instance.StopService();
                ModelData.EquipoSeleccionado = antes;
            }
        }

        [Fact]
        public void Intensity_1_to_5_sprays_every_60_30_15_10_6_minutes()
        {
            bool[,] grid = new bool[7, 24];
            grid[2, 12] = true;
            IOT_EquipoDto antes = ModelData.EquipoSeleccionado;
            ModelData.EquipoSeleccionado = new IOT_EquipoDto { Id = "9" };
            try
            {
                Assert.Equal(new byte[] { 60, 30, 15, 10, 6 }, Enumerable.Range(1, 5).Select(i =>
                {
                    ModelData.EquipoSeleccionado.Frecuency = (byte)i;
                    // The band for one cell is built for each intensity from 1 to 5. Its Frecuency
                    // byte must be 60, 30, 15, 10 and 6.
                    return BluetoothControlPanelController.Instance.CreateScheduleInterval(2, grid).Intervalos.Single().Frecuency;
                }));
            }
            finally
            {
                ModelData.EquipoSeleccionado = antes;
            }
        }

        [Fact]
        public void Schedule_grid_is_empty_when_nothing_is_cached_and_the_server_fails()
        {
            BluetoothControlPanelController panel = BluetoothControlPanelController.Instance;
            // The service is stopped first, so no reads queued by earlier tests run during this
            // one.
            panel.StopService();
            IOT_EquipoDto antes = ModelData.EquipoSeleccionado;
            // A dispenser the server does not know, with no week cached.
            ModelData.EquipoSeleccionado = new IOT_EquipoDto { IdentificacionProducto = 3, NumeroSerie = 999999, EstadoActual = new IOT_Equipo_EstadoDto { Datos = new TelviLioPuffData() } };
            try
            {
                // With no cached week and a failing server, every cell must be false.
                Assert.DoesNotContain(true, panel.GetScheduleGrid(false).Result.Cast<bool>());
            }
            finally
            {
                ModelData.EquipoSeleccionado = antes;
                panel.StopService();
            }
        }

        [Fact]
        public void Fragrance_catalogue_is_fetched_again_after_a_server_error()
        {
            List<IOT_FraganciaDto> antes = ModelData.LstFragancias;
            ModelData.LstFragancias = new List<IOT_FraganciaDto>();
            try
            {
                // Signed out, the server refuses the catalogue.
                ManagerController.Http.LogOut().Wait();
                FragranceSelectionController.Instance.GetFragrances();
                Thread.Sleep(2000);
                // After the refused fetch, the catalogue list is still there, not null.
                Assert.NotNull(ModelData.LstFragancias);
                Owner();
                FragranceSelectionController.Instance.GetFragrances();
                // Once a user is available again, a second call must fetch and fill the catalogue.
                Until(() => ModelData.LstFragancias?.Count > 0, "catalogue not fetched again");
            }
            finally
            {
                ModelData.LstFragancias = antes;
            }
        }

        [Fact]
        public void Firmware_update_reconnects_each_time_Bluetooth_goes_off_and_on()
        {
            string mail = Owner(100001);
            BluetoothFirmwareController update = BluetoothFirmwareController.Instance;
            Ble(new[] { "FIRMWARE=0.9.0" }, phone =>
            {
                LogIn(phone, mail, "clave1", "=== Control panel ===");
                Wait(phone, "A new firmware version is available for your dispenser.");
                Tap(phone, "tap Update");
                for (int i = 0; i < 2; i++)
                {
                    // Each round waits until the update is running and connected, then turns the
                    // adapter off and on.
                    Until(() => update.State == BluetoothFirmwareController.StateBluetoothUpdateFirmware.Update && BluetoothController.Instance.IsConnected, "not updating\n" + phone.Screen);
                    ((SimulatedAdapter)CrossBleAdapter.Current).SetAdapterState(false);
                    ((SimulatedAdapter)CrossBleAdapter.Current).SetAdapterState(true);
                }
                // Both drops must be recovered from, and the update must finish within 90 s.
                Assert.True(phone.WaitFor("The firmware update is complete.", TimeSpan.FromSeconds(90)), phone.Screen);
            });
        }
    }
}
