/*
 * Contract for restarting or exiting the application, with two methods.
 */
namespace ApiModel
{
    public interface IApplicationManager
    {
        void restart();
        void exit();
    }
}
