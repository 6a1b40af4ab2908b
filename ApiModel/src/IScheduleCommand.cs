/*
 * Schedulable command: an argument, whether it is used, and an async Execute.
 */
using System.Threading.Tasks;

namespace ApiModel
{
    public interface IScheduleCommand
    {
        object Arg { get; set; }
        bool HasArg { get; }
        Task Execute(ApplicationContext context);
    }
}
