/*
 * Wraps one page of device results: page index and size, total page and record counts, and the
 * devices on that page.
 */
using System.Collections.Generic;
using ZaldaNex.gq.localize;

namespace ZaldaNex.com.dto
{
    public class PagingDeviceDto
    {
		public int? PageIndex { get; set; }
		public int? PageSize { get; set; }
		public long? PageCount { get; set; }
		public long? RecordCount { get; set; }
		public List<IOT_EquipoDto> Data { get; set; }


    }
}
