/*
 * A plain mutable data holder with no logic: string identifiers and text fields, plus integer
 * amounts grouped into sets of base, value, total and rate, and exemption totals paired with
 * reason strings.
 */
namespace eFaturaWPF
{
    public class Fatura
    {
        public string idDocumento { get; set; }
        public string nifEmitente { get; set; }
        public string nomeEmitente { get; set; }
        public string nifAdquirente { get; set; }
        public string tipoDocumento { get; set; }
        public string tipoDocumentoDesc { get; set; }
        public string atcud { get; set; }
        public string numerodocumento { get; set; }
        /// <summary>
        /// The date is kept as text, so sorting or comparing it is by characters, not by calendar
        /// order.
        /// </summary>
        public string dataEmissaoDocumento { get; set; }

        /// <summary>
        /// Only this total is long; every other amount is int.
        /// </summary>
        public long valorTotal { get; set; }

        /// <summary>
        /// Unset int fields stay zero, so a missing amount looks the same as a real zero.
        /// </summary>
        public int valorTotalIva { get; set; }
        public string estadoBeneficioEmitente { get; set; }
        public string actividadeProf { get; set; }
        public string actividadeEmitente { get; set; }

        public int ivaNorBase { get; set; }

        public int ivaNorValor { get; set; }

        public int ivaNorTotal { get; set; }

        public int ivaNorTaxa { get; set; }

        public int ivaIntBase { get; set; }

        public int ivaIntValor { get; set; }

        public int ivaIntTotal { get; set; }

        public int ivaIntTaxa { get; set; }

        public int ivaRedBase { get; set; }

        public int ivaRedValor { get; set; }

        public int ivaRedTotal { get; set; }

        public int ivaRedTaxa { get; set; }

        public int ivaIseBase { get; set; }

        public int ivaIseValor { get; set; }

        public int ivaIseTotal { get; set; }

        public int ivaIseTaxa { get; set; }

        public string motivoIse { get; set; }

        /// <summary>
        /// Slots 2 to 4 repeat the ivaIseTotal/motivoIse pair as separate properties rather than a
        /// list.
        /// </summary>
        public int ivaIseTotal2 { get; set; }

        public string motivoIse2 { get; set; }

        public int ivaIseTotal3 { get; set; }

        public string motivoIse3 { get; set; }

        public int ivaIseTotal4 { get; set; }

        public string motivoIse4 { get; set; }


        public int isBase { get; set; }

        public int isValor { get; set; }

        public int isTotal { get; set; }

        public int isTaxa { get; set; }
    }
}
