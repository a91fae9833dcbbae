namespace eFaturaWPF
{
    /// <summary>
    /// One export record per document, every field as text, in the order of the CSV columns.
    /// </summary>
    public class PMR
    {
        public string idDocumento { get; set; }
        public string nifEmitente { get; set; }
        public string nomeEmitente { get; set; }
        public string nifAdquirente { get; set; }
        public string tipoDocumento { get; set; }
        public string tipoDocumentoDesc { get; set; }
        public string atcud { get; set; }
        public string numerodocumento { get; set; }
        public string dataEmissaoDocumento { get; set; }
        public string valorTotal { get; set; }
        public string valorTotalIva { get; set; }
        public string estadoBeneficioEmitente { get; set; }
        public string actividadeProf { get; set; }
        public string actividadeEmitente { get; set; }
        public string ivaNorBase { get; set; }
        public string ivaNorValor { get; set; }
        public string ivaNorTotal { get; set; }
        public string ivaNorTaxa { get; set; }
        public string ivaIntBase { get; set; }
        public string ivaIntValor { get; set; }
        public string ivaIntTotal { get; set; }
        public string ivaIntTaxa { get; set; }
        public string ivaRedBase { get; set; }
        public string ivaRedValor { get; set; }
        public string ivaRedTotal { get; set; }
        public string ivaRedTaxa { get; set; }
        public string ivaIseBase { get; set; }
        public string ivaIseValor { get; set; }
        public string ivaIseTotal { get; set; }
        public string ivaIseTaxa { get; set; }
        public string motivoIse { get; set; }
        public string ivaIseTotal2 { get; set; }
        public string motivoIse2 { get; set; }
        public string ivaIseTotal3 { get; set; }
        public string motivoIse3 { get; set; }
        public string ivaIseTotal4 { get; set; }
        public string motivoIse4 { get; set; }
        public string isBase { get; set; }
        public string isValor { get; set; }
        public string isTotal { get; set; }
        public string isTaxa { get; set; }
        public string irsValor { get; set; }
        public string irsAverde { get; set; }
    }
}
