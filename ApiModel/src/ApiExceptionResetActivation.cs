namespace ApiModel
{
    /* Исключение : сервер не знает устройство, активацию нужно сбросить */
    public class ApiExceptionResetActivation : ApiException
    {
        public ApiExceptionResetActivation() : base("Device not found")
        {
        }
    }
}
