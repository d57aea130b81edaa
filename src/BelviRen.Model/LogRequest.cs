/*
 * Carries one logged request's resource, parameters, method and target URI.
 */
using System;

namespace BelviRen.Model
{
    public class LogRequest
    {
        public object Resource { get; set; }
        public object Parameters { get; set; }
        public string Method { get; set; }
        public Uri Uri { get; set; }
    }
}
