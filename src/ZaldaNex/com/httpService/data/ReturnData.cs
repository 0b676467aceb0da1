/*
 * Wraps a service response: a guid, an untyped data payload, and error and security flags.
 * ReturnData<T> uses the same storage but exposes data as T.
 */
namespace ZaldaNex.com.httpService.data
{
    public class ReturnData
    {
        public ReturnData()
        {
            this.guid = "";
            this.data = null;
            this.isError = false;
        }

        public string guid { get; set; }
        public object data { get; set; }
        public bool isError { get; set; }
        public bool isSecurity { get; set; }
    }


    public class ReturnData<T> : ReturnData
    {

        public ReturnData()
        {
        }

        /// <summary>
        /// Hides the base property behind a cast. A payload of another type throws
        /// InvalidCastException, and a null payload throws when T is a non-nullable value type.
        /// </summary>
        public new T data
        {
            get { return (T)base.data; }
            set { base.data = value; }
        }
    }


}
