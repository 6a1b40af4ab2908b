/*
 * Describes an object exposing only a settable local file name.
 */
namespace ApiModel
{
    public interface IRol
    {
        string LocalFileName { get; set; }
    }
}
