/*
 * Holds an error message that a server reply can be parsed into.
 */
using System.Web;

namespace Api
{
    public class Error
    {
        public string Message;

        public Error(string msg)
        {
            Message = msg;
        }
    }
}
