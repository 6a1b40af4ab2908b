/*
 * Describes an item with a source Url and a settable local file name.
 */
namespace ApiModel
{
    public interface IDownloadble
    {
        string Url { get; }
        string LocalFileName { get; set; }
    }
}
