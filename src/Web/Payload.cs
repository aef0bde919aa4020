/*
 * Holds an HTTP response's body, content type, status line and extra headers, with helpers for
 * common statuses.
 */
using System.Collections.Generic;

namespace DNA.Web
{
    public class Payload
    {
        public object Content;
        public string ContentType;
        public List<string> ExtraHeaders = null;
        public string ResponseCode = "200 OK";
        public Payload(object content, string contentType = "application/json; charset=UTF-8")
        {
            Content = content;
            ContentType = contentType;
        }

        /// <summary>
        /// A byte[] argument binds here, so its default content type is empty rather than JSON.
        /// </summary>
        public Payload(byte[] content, string contentType="")
        {
            Content = content;
            ContentType = contentType;
        }


        /// <summary>
        /// Lets a string convert straight into a text/html payload with the default 200 OK code.
        /// </summary>
        public static implicit operator Payload(string content)
        {
            return new Payload(content, "text/html");
        }
        public static Payload Redirect(string location)
        {
            // Content is nulled after construction. The location string alone goes into
            // ExtraHeaders, whereas Unauthorized passes a full header line.
            return new Payload("", "application/json; charset=UTF-8") { ResponseCode = "302 FOUND", ExtraHeaders=DNA.Utils.ObjectExtensions.Solo(location), Content= null  };
        }
        public static Payload NotFound()
        {
            return new Payload("", "application/json; charset=UTF-8") { ResponseCode = "404 Not Found",  Content = null };
        }
        public static Payload Unauthorized()
        {
            return new Payload("", "application/json; charset=UTF-8") { ResponseCode = "401 Unauthorized", ExtraHeaders = DNA.Utils.ObjectExtensions.Solo("WWW-Authenticate: Basic realm=\"User Visible Realm\""), Content = null };
        }
    }
}
