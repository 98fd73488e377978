/*
 * Holds a success flag together with an accompanying text message.
 */
namespace Sage.PL.PWF.ApplicationLayer
{
    public class InfoResult
    {
        public bool Result { get; set; }
        public string Message { get; set; }
    }
}
