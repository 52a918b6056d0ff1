/*
 * Account record with a username, free-form string properties and a cookie container, all
 * settable.
 */
using System.Collections.Generic;
using System.Net;

namespace ElneTia.Client.Interfaces
{
    public interface IAccount
    {
        string Username { get; set; }
        IDictionary<string,string> Properties { get; set; }
        CookieContainer Cookies { get; set; }
    }
}
