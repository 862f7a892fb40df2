/*
 * Holder that lets callers share one mutable HttpWebRequest reference.
 */
using System.Net;

namespace DortaZa
{
    public class ControlledWebRequest
    {
        public HttpWebRequest WebReq;
    }
}
