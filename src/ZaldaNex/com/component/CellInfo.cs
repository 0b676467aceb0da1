/*
 * Carries a day and an hour as two settable integers.
 */
namespace ZaldaNex.com.component
{
	public class CellInfo
	{
		public int Day { get; set; }
		public int Hour { get; set; }
	}
}
