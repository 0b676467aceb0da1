/*
 * Describes an error returned by the service: exception type, message, source, stack trace, extra
 * data, inner exception text and an isLogin flag that defaults to false.
 */
using System.Collections;


namespace ZaldaNex.com.httpService.data
{
	public class GenericError   
	{
		public virtual string ExceptionType { get; set; }
		public virtual string Message { get; set; }
		public virtual string Source { get; set; }
		public virtual string StackTrace { get; set; }
		public virtual IDictionary Data { get; set; }
		public virtual string InnerException { get; set; }
		public virtual bool isLogin { get; set; } = false;
	}
}
