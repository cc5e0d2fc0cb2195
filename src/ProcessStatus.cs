/*
 * Outcome levels for a processed upload; their lowercased names serve as CSS classes.
 */
using System.Web;

namespace UploadFile
{
    public enum ProcessStatus
    {
        Error = 0,
        Warning = 1,
        Sucess = 2
    }
}
