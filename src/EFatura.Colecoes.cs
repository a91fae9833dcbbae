/*
 * Keeps invoices, PMR records and AVerdes entries in static ConcurrentBag collections that every
 * EFatura instance and thread shares, unordered and allowing duplicates.
 */
using System.Collections.Concurrent;

namespace eFaturaWPF
{
    partial class EFatura : NotificationProcess
    {
        public static ConcurrentBag<Fatura> Faturas = new ConcurrentBag<Fatura>();
        public static ConcurrentBag<PMR> Registos = new ConcurrentBag<PMR>();
        public static ConcurrentBag<AVerdes> AVerde = new ConcurrentBag<AVerdes>();
    }
}
