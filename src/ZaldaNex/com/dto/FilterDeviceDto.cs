/*
 * Carries optional values for filtering a device list: two nullable indexes and a name.
 */
namespace ZaldaNex.com.dto
{
    public class FilterDeviceDto
    {
        public int? DevicesIndex { get; set; }
        public int? OrderIndex { get; set; }
        public string Name { get; set; }
    }
}
