/*
 * Plain data holder for one account: a username, a string-to-string property bag and a cookie
 * container, all freely settable.
 */
using System.Collections.Generic;
using System.Net;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client
{
    public class Account : IAccount
    {
        public string Username { get; set; }
        public IDictionary<string, string> Properties { get; set; }
        public CookieContainer Cookies { get; set; }
    }
}
