/*
 * Holds a latitude and longitude pair as single-precision floats.
 */
namespace ZaldaNex.com.dto
{
    public class IOT_GeoPositionDto
    {
		public virtual float Lat { get; set; }
		public virtual float Lon { get; set; }

    }
}
