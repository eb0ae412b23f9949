// Stand-in for the data-services host framework: the exception that it reports to its callers.
using System;

namespace Milerel.DataServices.Common.Exceptions
{
    public class DataServiceException : Exception
    {
        public DataServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public static class ExceptionManager
    {
        public static DataServiceException CreateDataServiceException(string message)
        {
            return new DataServiceException(message, null);
        }

        public static DataServiceException CreateDataServiceException(string message, Exception innerException)
        {
            return new DataServiceException(message, innerException);
        }
    }
}
