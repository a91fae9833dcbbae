using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Resources;
using System.Security.Cryptography;
using System.Windows;
using System.Xaml;
using HtmlAgilityPack;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static System.DateTime;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;
using Cookie = System.Net.Cookie;
using File = System.IO.File;
using HttpUtility = System.Web.HttpUtility;
using Path = System.IO.Path;

namespace eFaturaWPF
{
    partial class EFatura : NotificationProcess
    {
        /// <summary>
        /// Static bag shared across threads, so downloads running in parallel can add invoices
        /// without locking. The bag is unordered and keeps duplicates, so readers must not assume
        /// any order.
        /// </summary>
        public static ConcurrentBag<Fatura> Faturas = new ConcurrentBag<Fatura>();
        /// <summary>
        /// Shares the same thread-safe, unordered, duplicate-allowing rules as Faturas.
        /// </summary>
        public static ConcurrentBag<PMR> Registos = new ConcurrentBag<PMR>();
        public static ConcurrentBag<AVerdes> AVerde = new ConcurrentBag<AVerdes>();
    }
}
