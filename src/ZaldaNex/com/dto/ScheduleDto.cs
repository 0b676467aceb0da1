/*
 * Carries a device schedule: an equipment id, a byte array of days and a list of intervals.
 */
using System.Collections.Generic;

namespace ZaldaNex.com.dto
{
    public class ScheduleDto
    {
        public string EquipoId { get; set; }
        public byte[] Days { get; set; }
        /// <summary>
        /// The list starts empty, so it is never null unless a caller sets it to null.
        /// </summary>
        public List<IntervaloDto> Intervalos { get; set; } = new List<IntervaloDto>();
    }

    public class IntervaloDto
    {
        public ushort StartHour { get; set; }
        public ushort EndHour { get; set; }
        public byte Frecuency { get; set; }
    }
}
