/*
 * Turns one JSON row into a Fatura and adds it to a shared ConcurrentBag, so many rows can be
 * converted at once into one collection.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;

namespace eFaturaWPF
{
    partial class EFatura: NotificationProcess
    {

        public void CriaFatura(JToken linha, ConcurrentBag<Fatura> Faturas)
        {
            // Dynamic access reads each JSON property by name.
            dynamic dados = linha;
            // The entry is fully built before it is added, so a cast that throws leaves the bag
            // unchanged.
            var entry = new Fatura
            {
                idDocumento = (string)dados.idDocumento,
                nifEmitente = (string)dados.nifEmitente,
                nomeEmitente = (string)dados.nomeEmitente,
                nifAdquirente = (string)dados.nifAdquirente,
                tipoDocumento = (string)dados.tipoDocumento,
                tipoDocumentoDesc = (string)dados.tipoDocumentoDesc,
                atcud = (string)dados.atcud,
                numerodocumento = (string)dados.numerodocumento,
                dataEmissaoDocumento = (string)dados.dataEmissaoDocumento,
                valorTotal = (long)dados.valorTotal,
                valorTotalIva = (int)dados.valorTotalIva,
                estadoBeneficioEmitente = (string)dados.estadoBeneficioEmitente,
                actividadeProf = (string)dados.actividadeProf,
                actividadeEmitente = (string)dados.actividadeEmitente
            };
            // ConcurrentBag allows concurrent adds but keeps no insertion order.
            Faturas.Add(entry);
        }
    }
}
